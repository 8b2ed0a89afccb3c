/*
 * Plain settings holder for token signing: the key, the algorithm, issuer, audience and lifetime.
 * The lifetime is kept as text, for example "30".
 */
using Authentication.BusinessObjects.Interface;

namespace Authentication.BusinessObjects.Implementation
{
    public class AuthContainer : IAuthContainer
    {
        public string SecretKey { get; set; }
        public string SecurityAlgorithm { get; set; }
        public string ValidIssuer { get; set; }
        public string ValidAudience { get; set; }
        public string ExpireMinutes { get; set; }
    }
}
