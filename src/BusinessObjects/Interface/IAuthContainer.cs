/*
 * Token settings contract that AuthContainer implements, with every value kept as a string.
 */
namespace Authentication.BusinessObjects.Interface
{
    public interface IAuthContainer
    {
        string SecretKey { get; set; }
        string SecurityAlgorithm { get; set; }
        string ValidIssuer { get; set; }
        string ValidAudience { get; set; }
        string ExpireMinutes { get; set; }
    }
}
