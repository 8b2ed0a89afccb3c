/*
 * Runs UserService end to end against a real SQLite file and an in-process StandIn web app that
 * serves sessions and writes each mail into a temporary outbox folder. Each test adds its own user
 * under a fresh GUID login, so tests share the app and outbox without reading each other's mail or
 * data. Mails are found by their first line, and reset keys are read back out of the mailed link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Common;
using Authentication.BusinessService.Implementation;
using Authentication.DataRepository.Implementation;
using Microsoft.Extensions.Options;
using RestSharp;
using Xunit;

namespace Authentication.Tests
{
    public class UserServiceTests
    {
        /// <summary>
        /// This field must stay above StandInUrl, because static initializers run in textual order
        /// and StartStandIn passes Outbox to the app.
        /// </summary>
        private static readonly string Outbox = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Started once per test run. Every UserService in this class points at the same base
        /// address.
        /// </summary>
        private static readonly string StandInUrl = StartStandIn();
        private readonly JWTService _jwtService = JWTServiceTests.Create();
        private readonly UserService _userService;

        public UserServiceTests()
        {
            // xUnit makes a new instance for each test, so each test gets its own empty database
            // file.
            _userService = new UserService(_jwtService, new UserRepository("Data Source=" + Path.GetTempFileName()),
                Options.Create(Utilities.GetObjectFromJson<ResponseCodes>("ResponseCodes.json")),
                new NotificationService { NotificationServiceUrl = StandInUrl + "/notification" }, new RestService(new RestClient()))
            {
                EncryptionSecretKey = "tests",
                ForgetPasswordEmailTemplatePath = "EmailTemplates/ForgetPassword.html",
                ForgetPasswordEmailSubject = "Reset your password",
                NewUserEmailTemplatePath = "EmailTemplates/NewUser.html",
                NewUserEmailSubject = "Welcome",
                SessionManagerApi = StandInUrl + "/session"
            };
        }

        private static string StartStandIn()
        {
            // Port 0 lets the system pick a free port, and app.Urls reports the real one once the
            // app has started.
            var app = StandIn.StandIn.Build(new[] { "--urls", "http://127.0.0.1:0", "--Outbox", Outbox });
            // Blocks until the app listens, so the first test never calls a server that is not up
            // yet.
            app.StartAsync().Wait();
            return app.Urls.First();
        }

        private static string MailTo(string login)
        {
            // Each mail file starts with its "To:" line, and the trailing newline stops one login
            // from matching a longer one. Returns null when no mail has been written.
            return Directory.GetFiles(Outbox).Select(File.ReadAllText).FirstOrDefault(m => m.StartsWith("To: " + login + "\n"));
        }

        private async Task<User> AddUser(string password = "Secret1", string company = "C1")
        {
            // The GUID login keeps users distinct across tests. ContactReference is "P" plus the
            // company, so C1 gives PC1.
            var user = new User { Login = Guid.NewGuid() + "@example.com", Password = password, CompanyReference = company, ContactReference = "P" + company };
            Assert.Equal((int)ResponseMessage.RecordSavedSuccess, (await _userService.AddUser(user)).Code);
            return user;
        }

        [Fact]
        public async Task AuthenticateGivesTokenSessionAndReferences()
        {
            var user = await AddUser();
            // A successful login yields a valid token with a UserData claim and the contact's
            // company and contact references.
            var response = await _userService.Authenticate(user);

            Assert.Equal((int)ResponseMessage.RecordViewSuccess, response.Code);
            Assert.Equal("Record viewed successfully.", response.Message);
            Assert.True(_jwtService.IsTokenValid(response.Response.Value<string>("Token")));
            Assert.Contains(_jwtService.GetTokenClaims(response.Response.Value<string>("Token")), c => c.Type == ClaimTypes.UserData);
            Assert.Equal(("C1", "PC1"), (response.Response.Value<string>("CompanyReference"), response.Response.Value<string>("ContactReference")));
            // The returned Session id is fetched back from the session endpoint, and the token
            // stored there must equal the one returned.
            var session = new RestService(new RestClient()).Get<Dictionary<string, string>>(StandInUrl + "/session/" + response.Response.Value<string>("Session"));
            Assert.Equal(response.Response.Value<string>("Token"), session["Token"]);

            // A wrong password gives InvalidLogin with no payload at all.
            user.Password = "wrong";
            response = await _userService.Authenticate(user);
            Assert.Equal((int)ResponseMessage.InvalidLogin, response.Code);
            Assert.Null(response.Response);
        }

        [Fact]
        public void RestServiceGetGivesDefaultForAnAnswerOtherThanOk()
        {
            // The session endpoint answers 404 for an unknown id, and Get then returns the type's
            // default, null here.
            Assert.Null(new RestService(new RestClient()).Get<Dictionary<string, string>>(StandInUrl + "/session/unknown"));
        }

        [Fact]
        public async Task CompanySwitchNeedsAnActiveContactOfTheLogin()
        {
            var user = await AddUser();
            // The same login gains a second contact, C2 with PC2. Its stored password is unchanged
            // because the login row already exists.
            user.CompanyReference = "C2";
            user.ContactReference = "PC2";
            await _userService.AddUser(user);
            var switcher = new CompanySwitcher { Login = user.Login, CompanyToSwitch = new CompanySwitcher.CompanyContact { CompanyReference = "C2", ContactReference = "PC2" } };

            var response = await _userService.CompanySwitch(switcher);
            Assert.Equal((int)ResponseMessage.RecordViewSuccess, response.Code);
            Assert.True(_jwtService.IsTokenValid(response.Response.Value<string>("Token")));
            Assert.NotEmpty(response.Response.Value<string>("Session"));

            // The pair C2 with PC1 belongs to no contact, so the switch is refused with
            // RecordNotFound.
            switcher.CompanyToSwitch.ContactReference = "PC1";
            Assert.Equal((int)ResponseMessage.RecordNotFound, (await _userService.CompanySwitch(switcher)).Code);
        }

        [Fact]
        public async Task ChangePasswordNeedsTheCurrentPassword()
        {
            var user = await AddUser();
            // Without a ResetKey, changing a password needs the current one. A wrong current
            // password gives InvalidLogin.
            user.NewPassword = "Secret2";
            user.Password = "wrong";
            Assert.Equal((int)ResponseMessage.InvalidLogin, (await _userService.ChangePassword(user)).Code);

            user.Password = "Secret1";
            Assert.Equal((int)ResponseMessage.RecordSavedSuccess, (await _userService.ChangePassword(user)).Code);
            // After the change the old password fails and the new one succeeds.
            Assert.Equal((int)ResponseMessage.InvalidLogin, (await _userService.Authenticate(user)).Code);
            user.Password = "Secret2";
            Assert.Equal((int)ResponseMessage.RecordViewSuccess, (await _userService.Authenticate(user)).Code);
        }

        [Fact]
        public async Task ForgetPasswordMailsAResetKeyThatResetPasswordTakesOnce()
        {
            var unknown = new User { Login = "unknown@example.com" };
            // An unknown login gets RecordNotFound and, as checked below, no mail.
            Assert.Equal((int)ResponseMessage.RecordNotFound, (await _userService.ForgetPassword(unknown, "https://site.example", "ForgetPassword")).Code);
            var user = await AddUser();
            Assert.Equal((int)ResponseMessage.RecordSavedSuccess, (await _userService.ForgetPassword(user, "https://site.example", "ForgetPassword")).Code);

            var mail = MailTo(user.Login);
            Assert.Contains("Subject: Reset your password", mail);
            Assert.Contains("password reset was asked for your account on site.example", mail);
            // The key is cut from the mailed create-password link, up to the closing quote of the
            // link's attribute.
            var resetKey = mail.Split("https://site.example/create-password?resetKey=")[1].Split('"')[0];
            Assert.DoesNotContain(Directory.GetFiles(Outbox), f => File.ReadAllText(f).Contains(unknown.Login));

            var reset = new User { ResetKey = resetKey, NewPassword = "Secret2" };
            Assert.Equal((int)ResponseMessage.RecordSavedSuccess, (await _userService.ResetPassword(reset)).Code);
            // The first reset clears the key, so reusing it gives InvalidLogin.
            Assert.Equal((int)ResponseMessage.InvalidLogin, (await _userService.ResetPassword(reset)).Code);
            user.Password = "Secret2";
            Assert.Equal((int)ResponseMessage.RecordViewSuccess, (await _userService.Authenticate(user)).Code);
        }

        [Fact]
        public async Task ForgetPasswordForANewUserTakesItsTemplate()
        {
            var user = await AddUser();
            // The last argument picks the template: "NewUser" sends the welcome mail instead of
            // the reset mail.
            await _userService.ForgetPassword(user, "https://site.example", "NewUser");

            var mail = MailTo(user.Login);
            Assert.Contains("Subject: Welcome", mail);
            Assert.Contains("An account was made for you on site.example", mail);
        }

        [Fact]
        public async Task AddEditAndUpdateUserStatusRefuseWhatDoesNotFit()
        {
            var user = await AddUser();
            // The Contact row already exists, so a second add gives RecordAlreadyExists.
            Assert.Equal((int)ResponseMessage.RecordAlreadyExists, (await _userService.AddUser(user)).Code);

            user.ContactReference = "P9";
            Assert.Equal((int)ResponseMessage.RecordSavedSuccess, (await _userService.EditUser(user)).Code);
            // Authenticate returns the edited contact reference, showing the edit was stored.
            Assert.Equal("P9", (await _userService.Authenticate(user)).Response.Value<string>("ContactReference"));

            user.IsActive = false;
            Assert.Equal((int)ResponseMessage.RecordSavedSuccess, (await _userService.UpdateUserStatus(user, "admin", "127.0.0.1")).Code);
            // Once deactivated, the user can no longer log in.
            Assert.Equal((int)ResponseMessage.InvalidLogin, (await _userService.Authenticate(user)).Code);

            user.CompanyReference = "C9";
            // No contact exists for C9, so both updates touch zero rows and give RecordNotFound.
            Assert.Equal((int)ResponseMessage.RecordNotFound, (await _userService.EditUser(user)).Code);
            Assert.Equal((int)ResponseMessage.RecordNotFound, (await _userService.UpdateUserStatus(user, "admin", "127.0.0.1")).Code);
        }
    }
}
