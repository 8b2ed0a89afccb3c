/*
 * Checks JWTService round trips: a generated token validates and keeps its claim, a tampered token
 * or one signed with another secret fails, and empty input is refused with ArgumentException.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Implementation;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Authentication.Tests
{
    public class JWTServiceTests
    {
        /// <summary>
        /// Both test classes build their services through this method, so tokens from one instance
        /// validate in another made with the same secret. The lifetime is five minutes.
        /// </summary>
        public static JWTService Create(string secretKey = "a secret of the tests, long enough for HS256")
        {
            return new JWTService(new AuthContainer
            {
                SecretKey = secretKey,
                SecurityAlgorithm = SecurityAlgorithms.HmacSha256,
                ValidIssuer = "Authentication",
                ValidAudience = "Authentication",
                ExpireMinutes = "5"
            });
        }

        [Fact]
        public void GeneratedTokenIsValidAndCarriesItsClaim()
        {
            var jwtService = Create();
            var token = jwtService.GenerateToken(new[] { new Claim(ClaimTypes.UserData, "payload") });

            Assert.True(jwtService.IsTokenValid(token));
            Assert.Equal("payload", jwtService.GetTokenClaims(token).Single(c => c.Type == ClaimTypes.UserData).Value);
        }

        [Fact]
        public void AlteredOrForeignTokenIsNotValid()
        {
            var token = Create().GenerateToken(new[] { new Claim(ClaimTypes.UserData, "payload") });
            var parts = token.Split('.');
            // The header and signature are kept while the payload is swapped, so the signature no
            // longer matches the content.
            var altered = parts[0] + "." + Base64UrlEncoder.Encode("{\"userdata\":\"other\"}") + "." + parts[2];

            Assert.False(Create().IsTokenValid(altered));
            // The same token checked under a different secret must fail, because validation uses
            // the key.
            Assert.False(Create("another secret, just as long enough for HS256").IsTokenValid(token));
            // Reading claims also verifies the token, so a tampered one throws rather than
            // returning claims.
            Assert.ThrowsAny<Exception>(() => Create().GetTokenClaims(altered));
        }

        [Fact]
        public void EmptyTokenIsRefused()
        {
            // Empty, null and claimless inputs each throw ArgumentException rather than returning
            // false or an empty token.
            Assert.Throws<ArgumentException>(() => Create().IsTokenValid(""));
            Assert.Throws<ArgumentException>(() => Create().GetTokenClaims(null));
            Assert.Throws<ArgumentException>(() => Create().GenerateToken(new Claim[0]));
        }
    }
}
