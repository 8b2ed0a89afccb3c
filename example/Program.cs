/*
 * Runs one user through the service layer from the command line and prints each response as JSON.
 * It builds a JWTService, a NotificationService and a UserService over a local SQLite file, then
 * adds the user named by the first two arguments, authenticates it and asks for a password reset
 * mail. The notification and session calls both go under one base URL.
 */
using System;
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Common;
using Authentication.BusinessService.Implementation;
using Authentication.DataRepository.Implementation;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using RestSharp;

namespace Example
{
    public static class Program
    {
        // dotnet run --project example -- LOGIN PASSWORD [STAND-IN URL]
        public static async Task Main(string[] args)
        {
            // The optional third argument sets that base URL. Without it a fixed local address on
            // port 5080 is used, and /notification and /session are appended to whichever base
            // applies.
            var standIn = args.Length > 2 ? args[2] : "http://127.0.0.1:5080";
            var authService = new JWTService(new AuthContainer
            {
                SecretKey = "the example's secret, long enough for HS256",
                SecurityAlgorithm = SecurityAlgorithms.HmacSha256,
                ValidIssuer = "Authentication",
                ValidAudience = "Authentication",
                ExpireMinutes = "30"
            });
            var notificationService = new NotificationService
            {
                NotificationServiceUrl = standIn + "/notification",
                NotificationServiceApiKey = "example",
                NotificationServiceMessageType = "Email"
            };
            // The repository opens example.db, which the connection string names by a relative
            // path, so the database file depends on the working directory.
            var userService = new UserService(authService, new UserRepository("Data Source=example.db"),
                Options.Create(Utilities.GetObjectFromJson<ResponseCodes>("ResponseCodes.json")), notificationService,
                new RestService(new RestClient()))
            {
                EncryptionSecretKey = "the example's encryption key",
                ForgetPasswordEmailTemplatePath = "EmailTemplates/ForgetPassword.html",
                ForgetPasswordEmailSubject = "Reset your password",
                NewUserEmailTemplatePath = "EmailTemplates/NewUser.html",
                NewUserEmailSubject = "Welcome",
                SessionManagerApi = standIn + "/session"
            };

            // args[0] and args[1] are read without a length check, so running with fewer than two
            // arguments throws IndexOutOfRangeException before any service call.
            var user = new User { Login = args[0], Password = args[1], CompanyReference = "C1", ContactReference = "P1", IPAddress = "127.0.0.1" };
            // The order matters: the login must exist before Authenticate and ForgetPassword act
            // on it. Each response is printed even when its code reports a failure.
            Console.WriteLine(JsonConvert.SerializeObject(await userService.AddUser(user)));
            Console.WriteLine(JsonConvert.SerializeObject(await userService.Authenticate(user)));
            Console.WriteLine(JsonConvert.SerializeObject(await userService.ForgetPassword(user, "http://localhost:4200", "ForgetPassword")));
        }
    }
}
