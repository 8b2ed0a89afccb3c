/*
 * Coordinates user account operations over a repository. A login or company switch encrypts a
 * payload of IP address and company and contact references with AES, places it in a single
 * UserData claim of a JWT, then registers a session with the session manager over REST and logs
 * that call. The other operations forward to the repository. Every result passes through
 * BuildResponse, which pairs the numeric code with a message from configured response codes. The
 * settable properties must be assigned before the methods that read them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessObjects.Interface;
using Authentication.BusinessService.Common;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Interface;
using Encryption.Standard.BusinessServices;
using Lolagrove.Utilities.DataAccess.Core;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Authentication.BusinessService.Implementation
{
    public class UserService : IUserService
    {
        private readonly IAuthService _authService;
        private readonly IUserRepository _userRepository;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Maps codes, held as strings, to message text; it is read through TryGetValue in
        /// BuildResponse.
        /// </summary>
        private readonly IOptions<ResponseCodes> _responseCodes;
        private readonly IRestService _restService;
        public string EncryptionSecretKey { get; set; }
        public string ForgetPasswordEmailTemplatePath { get; set; }
        public string ForgetPasswordEmailSubject { get; set; }
        public string NewUserEmailTemplatePath { get; set; }
        public string NewUserEmailSubject { get; set; }
        public string SessionManagerApi { get; set; }

        public UserService(IAuthService authService, IUserRepository userRepository,
            IOptions<ResponseCodes> responseCodes, INotificationService notificationService, IRestService restService)
        {
            _authService = authService;
            _userRepository = userRepository;

            _responseCodes = responseCodes;

            _notificationService = notificationService;
            _restService = restService;
        }

        public async Task<ApiResponse> Authenticate(User user)
        {
            var loginResponse = await _userRepository.Login(user);

            // A login without a ContactID skips token and session creation and reports only the
            // repository code.
            if (loginResponse["ContactID"] != null)
            {
                var payload = JObject.FromObject(new
                {
                    user.IPAddress,
                    ContactId = loginResponse["ContactID"].ToString(),
                    CompanyReference = loginResponse["CompanyReference"].ToString(),
                    ContactReference = loginResponse["ContactReference"].ToString()
                });
                // The payload is serialized and encrypted with EncryptionSecretKey, so the claim
                // holds ciphertext, not readable JSON.
                var encryptedPayLoad = AESEncryption.EncryptString(JsonConvert.SerializeObject(payload),
                    EncryptionSecretKey);

                var token = _authService.GenerateToken(new[]
                {
                    new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.UserData,
                        encryptedPayLoad)
                });

                // The session id can be empty or null if registration failed; the token is still
                // returned.
                var session = CreateSession(token, loginResponse.Value<string>("CompanyReference"),
                    loginResponse.Value<string>("ContactReference"));

                var response = new
                {
                    Token = token,
                    Session = session,
                    CompanyReference = loginResponse.Value<string>("CompanyReference"),
                    ContactReference = loginResponse.Value<string>("ContactReference"),
                    ContactId = loginResponse.Value<string>("ContactID").ToType<int>("dd/MM/yyyy")
                };

                // The success body still uses the repository code, so its message comes from the
                // same lookup as failures.
                return BuildResponse(loginResponse.GetValue("Code").ToObject<int>(),
                    response);
            }

            return BuildResponse(loginResponse.GetValue("Code").ToObject<int>());
        }

        public async Task<ApiResponse> CompanySwitch(CompanySwitcher companySwitcher)
        {
            var switchcompanyResponse = await _userRepository.CompanySwitch(companySwitcher);

            // Only RecordViewSuccess counts as a successful switch; any other code returns without
            // a token.
            if (switchcompanyResponse == (int)ResponseMessage.RecordViewSuccess)
            {
                var payload = JObject.FromObject(new
                {
                    companySwitcher.IpAddress,
                    ContactId = 0,
                    companySwitcher.CompanyToSwitch.CompanyReference,
                    companySwitcher.CompanyToSwitch.ContactReference
                });
                var encryptedPayLoad = AESEncryption.EncryptString(JsonConvert.SerializeObject(payload),
                    EncryptionSecretKey);

                var token = _authService.GenerateToken(new[]
                {
                    new System.Security.Claims.Claim(System.Security.Claims.ClaimTypes.UserData,
                        encryptedPayLoad)
                });

                var session = CreateSession(token, companySwitcher.CompanyToSwitch.CompanyReference.ToString(),
                    companySwitcher.CompanyToSwitch.ContactReference.ToString());

                var response = new
                {
                    Token = token,
                    Session = session,
                    companySwitcher.CompanyToSwitch.CompanyReference,
                    companySwitcher.CompanyToSwitch.ContactReference,
                    ContactId = 0
                };

                return BuildResponse(switchcompanyResponse, response);
            }

            return BuildResponse(switchcompanyResponse, null);
        }

        public async Task<ApiResponse> ChangePassword(User user)
        {
            var response = await _userRepository.ChangePassword(user);
            return BuildResponse(response);
        }

        public async Task<ApiResponse> ForgetPassword(User user, string baseUrl, string resetType)
        {
            var response = await _userRepository.ResetPasswordRequestAddEdit(user);
            // Only a saved reset request leads to an email; other codes are reported without
            // sending.
            if (response.Code == (int)ResponseMessage.RecordSavedSuccess)
            {
                var data = JObject.FromObject(response.Response);
                // The lookup ignores case, so "resetKey" and "ResetKey" both match.
                var resetKey = data.GetValue("resetKey", StringComparison.OrdinalIgnoreCase);
                // The email is sent on a thread-pool task that is awaited, so the response returns
                // only after sending and any exception reaches the caller.
                await Task.Factory.StartNew(() =>
                {
                    SendResetPasswordEmail(baseUrl, user.Login, resetKey.Value<string>(), resetType);
                });
            }

            return BuildResponse(response.Code);
        }

        public async Task<ApiResponse> ResetPassword(User user)
        {
            // Shares the repository call with ChangePassword.
            var response = await _userRepository.ChangePassword(user);
            return BuildResponse(response);
        }

        public async Task<ApiResponse> AddUser(User user)
        {
            var response = await _userRepository.AddUser(user);
            return BuildResponse(response);
        }

        public async Task<ApiResponse> EditUser(User user)
        {
            var response = await _userRepository.EditUser(user);
            return BuildResponse(response);
        }

        public async Task<ApiResponse> UpdateUserStatus(User user, string activityBy, string activityFrom)
        {
            var response = await _userRepository.UpdateUserStatus(user, activityBy, activityFrom);
            return BuildResponse(response);
        }

        private ApiResponse BuildResponse(int code, object response = null)
        {
            // The code is looked up as its decimal string, for example 200 as "200"; an unknown
            // code leaves Message null.
            _responseCodes.Value.TryGetValue(code.ToString(), out string message);

            return new ApiResponse
            {
                Code = code,
                Message = message,
                Response = response != null ? JObject.FromObject(response) : null
            };
        }

        private void SendResetPasswordEmail(string baseUrl, string recipient, string resetKey, string emailType)
        {
            var subject = ForgetPasswordEmailSubject;
            var template = ForgetPasswordEmailTemplatePath;

            var uri = new Uri(baseUrl);
            var replacements = new Dictionary<string, object>
            {
                { "{[resetLink]}", $"{baseUrl}/create-password?resetKey={HttpUtility.UrlEncode(resetKey)}" },
                { "{[siteName]}", uri.Host }
            };

            // "NewUser", in any case, swaps in the new-user subject and template; any other value
            // keeps the forgot-password ones.
            if (emailType.Equals("NewUser", StringComparison.OrdinalIgnoreCase))
            {
                subject = NewUserEmailSubject;
                template = NewUserEmailTemplatePath;
            }

            _notificationService.SendNotification(subject, recipient, replacements, template);
        }

        private string CreateSession(string token, string companyReference, string contactReference)
        {
            var req = new
            {
                Token = token,
                CompanyReference = companyReference,
                ContactReference = contactReference
            };
            // The request and response are logged before the status is checked, so failed
            // registrations are recorded as well.
            var response = _restService.Post(SessionManagerApi, req);
            _userRepository.LogData(SessionManagerApi, JsonConvert.SerializeObject(req), response);
            // Only 201 Created is parsed; other statuses give an empty string, and a missing
            // Response object gives null.
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                var apiResponse = JsonConvert.DeserializeObject<SessionManagerResponse>(response.Content);
                return apiResponse.Response?.SessionId;
            }

            return string.Empty;
        }
    }
}
