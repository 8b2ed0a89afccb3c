/*
 * Issues and checks JWTs signed with a symmetric key built from the container's secret.
 * GenerateToken wraps the given claims with issuer, audience, algorithm and an expiry taken from
 * the container settings. IsTokenValid and GetTokenClaims both validate against parameters built
 * the same way, so the issuer, audience and secret must match those used at issue time.
 * IsTokenValid reduces any failure to false, while GetTokenClaims lets the failure reach the
 * caller.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Authentication.BusinessObjects.Interface;
using Authentication.BusinessService.Interface;
namespace Authentication.BusinessService.Implementation
{
    [ExcludeFromCodeCoverage]
    public class JWTService : IAuthService
    {
        /// <summary>
        /// Supplies the secret, algorithm, issuer, audience and expiry minutes; they are read on
        /// each call, so setting changes apply to the next token.
        /// </summary>
        private readonly IAuthContainer _authContainer;
        public JWTService(IAuthContainer authContainer)
        {
            _authContainer = authContainer;
        }

        public bool IsTokenValid(string token)
        {
            // An empty token is a caller error and throws rather than counting as an invalid
            // token.
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Given token is null or empty.");

            TokenValidationParameters tokenValidationParameters = GetTokenValidationParameters();

            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            try
            {
                // Validation checks the signature, issuer and audience, plus the lifetime, which
                // the library checks by default.
                tokenHandler.ValidateToken(token, tokenValidationParameters, out var tokenSecure);
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as expiry, a bad signature or a malformed string, becomes
                // false.
                return false;
            }
        }

        public string GenerateToken(Claim[] claims)
        {
            
            if (claims == null || claims.Length == 0)
                throw new ArgumentException("Arguments to create token are not valid.");
            
            var tokenDescriptior = new SecurityTokenDescriptor()
            {
                Subject = new ClaimsIdentity(claims),
                Expires = DateTime.UtcNow.AddMinutes(Convert.ToInt32(_authContainer.ExpireMinutes)),
                SigningCredentials = new SigningCredentials(GetSymmetricSecurityKey(), _authContainer.SecurityAlgorithm),
                Issuer = _authContainer.ValidIssuer,
                Audience = _authContainer.ValidAudience,
            };
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            // CreateToken builds and signs the token, and WriteToken turns it into the compact
            // header.payload.signature string.
            SecurityToken securityToken = tokenHandler.CreateToken(tokenDescriptior);
            return tokenHandler.WriteToken(securityToken);
        }

        public System.Collections.Generic.IEnumerable<Claim> GetTokenClaims(string token)
        {
           
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Given token is null or empty.");

            TokenValidationParameters tokenValidationParameters = GetTokenValidationParameters();
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            try
            {
                var claimPrincipal = tokenHandler.ValidateToken(token, tokenValidationParameters, out var tokenSecure);
                return claimPrincipal.Claims;
            }
            catch (Exception ex)
            {
                throw ex;
            }
           

        }

        private SecurityKey GetSymmetricSecurityKey()
        {
            // Each character becomes one byte, so a 32-character secret gives a 256-bit key;
            // non-ASCII characters become '?'.
            var symmetricKey = Encoding.ASCII.GetBytes(_authContainer.SecretKey);
            return new SymmetricSecurityKey(symmetricKey);
        }

        private TokenValidationParameters GetTokenValidationParameters()
        {
            // Both validation methods share these parameters, so their checks cannot drift apart.
            return new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidIssuer = _authContainer.ValidIssuer,
                ValidAudience = _authContainer.ValidAudience,
                IssuerSigningKey = GetSymmetricSecurityKey(),
            };
        }
    }
}
