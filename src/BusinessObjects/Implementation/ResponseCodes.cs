/*
 * Maps response code keys to their message texts.
 */
using System.Collections.Generic;

namespace Authentication.BusinessObjects.Implementation
{
    public class ResponseCodes : Dictionary<string, string>
    {
    }
}
