/*
 * Contract for issuing JWTs from claims, checking a token's validity, and reading claims back from
 * a token.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace Authentication.BusinessService.Interface
{
    public interface IAuthService
    {
        bool IsTokenValid(string token);
        string GenerateToken(Claim[] claims);
        IEnumerable<Claim> GetTokenClaims(string token);
    }
}
