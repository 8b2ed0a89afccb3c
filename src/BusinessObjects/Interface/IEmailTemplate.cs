/*
 * Mail content contract of body, subject and format.
 */
namespace Authentication.BusinessObjects.Interface
{
    public interface IEmailTemplate
    {
        string Body { get; set; }
        string Subject { get; set; }
        string Format { get; set; }
    }
}
