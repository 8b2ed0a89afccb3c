/*
 * Mail content holder: body, subject, format and a list of text arguments, all freely settable.
 */
using System.Collections.Generic;
using Authentication.BusinessObjects.Interface;

namespace Authentication.BusinessObjects.Implementation
{
    public class EmailTemplate : IEmailTemplate
    {
        public string Body { get; set; }
        public List<string> EmailArguments { get; set; }
        public string Subject { get; set; }
        public string Format { get; set; }
    }
}
