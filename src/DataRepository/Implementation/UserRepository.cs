/*
 * Stores logins and their company contacts in SQLite and answers each operation with a
 * ResponseMessage code, wrapped in an already completed Task. Each public method builds a
 * parameterised SQL statement and an anonymous object of values, then hands them to Run. Run opens
 * a fresh connection for that single statement and binds each property as a $Name parameter.
 * Passwords are never stored as given: Hash derives them with the login as salt, so every method
 * that compares or writes a password must hash with the same login.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Common;
using Authentication.DataRepository.Interface;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Authentication.DataRepository.Implementation
{
    public class UserRepository : IUserRepository
    {
        private readonly string _connectionString;

        /// <summary>
        /// The schema script is executed on every construction, including when the database file
        /// already holds the tables.
        /// </summary>
        public UserRepository(string connectionString)
        {
            _connectionString = connectionString;
            Execute(Utilities.GetContentFromJson("DataRepository/Implementation/UserRepository.sql"), new { });
        }

        /// <summary>
        /// The password is hashed with the login before comparing, so the stored hash must have
        /// been made with the same login. Inactive contacts never match. When a login has several
        /// active contacts, the one with the lowest ContactID is returned. No row gives only a Code
        /// of InvalidLogin.
        /// </summary>
        public Task<JObject> Login(User user)
        {
            return Task.FromResult(Run("SELECT c.ContactID, c.CompanyReference, c.ContactReference FROM Contact c " +
                "JOIN UserLogin l ON l.Login = c.Login WHERE c.Login = $Login AND l.Password = $Password AND c.IsActive = 1 " +
                "ORDER BY c.ContactID LIMIT 1", new { user.Login, Password = Hash(user.Password, user.Login) }, command =>
            {
                // The reader is consumed inside the callback because Run disposes the connection
                // as soon as the callback returns.
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return new JObject { ["Code"] = (int)ResponseMessage.InvalidLogin };

                    return new JObject
                    {
                        ["Code"] = (int)ResponseMessage.RecordViewSuccess,
                        ["ContactID"] = reader.GetInt64(0),
                        ["CompanyReference"] = reader.GetString(1),
                        ["ContactReference"] = reader.GetString(2)
                    };
                }
            }));
        }

        public Task<int> CompanySwitch(CompanySwitcher companySwitcher)
        {
            // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long. A null
            // CompanyToSwitch throws here while the anonymous object is built.
            var found = (long)Run("SELECT COUNT(*) FROM Contact WHERE Login = $Login AND CompanyReference = $CompanyReference " +
                "AND ContactReference = $ContactReference AND IsActive = 1", new
                {
                    companySwitcher.Login,
                    companySwitcher.CompanyToSwitch.CompanyReference,
                    companySwitcher.CompanyToSwitch.ContactReference
                }, command => command.ExecuteScalar()) > 0;
            return Result(found, ResponseMessage.RecordViewSuccess, ResponseMessage.RecordNotFound);
        }

        public Task<int> ChangePassword(User user)
        {
            // There are two modes. Without a ResetKey the caller's Login is used and the current
            // password must match. With a ResetKey the login is looked up by that key, and an
            // unknown key gives null, so nothing is updated and InvalidLogin is returned.
            var login = user.ResetKey == null ? user.Login
                : (string)Run("SELECT Login FROM UserLogin WHERE ResetKey = $ResetKey", new { user.ResetKey }, command => command.ExecuteScalar());
            // When ResetKey is null, $ResetKey binds NULL and "ResetKey = NULL" is never true in
            // SQL, so only the password test can match. Clearing ResetKey on success makes a key
            // usable once: a second reset with it finds no login.
            var changed = login != null && Execute("UPDATE UserLogin SET Password = $NewPassword, ResetKey = NULL " +
                "WHERE Login = $Login AND (ResetKey = $ResetKey OR Password = $Password)", new
                {
                    Login = login,
                    NewPassword = Hash(user.NewPassword, login),
                    Password = Hash(user.Password, login),
                    user.ResetKey
                }) > 0;
            return Result(changed, ResponseMessage.RecordSavedSuccess, ResponseMessage.InvalidLogin);
        }

        public Task<ApiResponse> ResetPasswordRequestAddEdit(User user)
        {
            // 32 random bytes become 64 uppercase hex characters. Writing the key overwrites any
            // earlier one, so only the latest key works.
            var resetKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            // Zero updated rows means the login does not exist, and no key is returned.
            if (Execute("UPDATE UserLogin SET ResetKey = $ResetKey WHERE Login = $Login", new { user.Login, ResetKey = resetKey }) == 0)
                return Task.FromResult(new ApiResponse { Code = (int)ResponseMessage.RecordNotFound });

            return Task.FromResult(new ApiResponse
            {
                Code = (int)ResponseMessage.RecordSavedSuccess,
                Response = JObject.FromObject(new { resetKey })
            });
        }

        /// <summary>
        /// The UserLogin insert is ignored for an existing login, so a second AddUser keeps the
        /// first stored password. Only the Contact insert decides the result: zero rows when OR
        /// IGNORE skips it gives RecordAlreadyExists.
        /// </summary>
        public Task<int> AddUser(User user)
        {
            Execute("INSERT OR IGNORE INTO UserLogin (Login, Password) VALUES ($Login, $Password)",
                new { user.Login, Password = Hash(user.Password, user.Login) });
            var added = Execute("INSERT OR IGNORE INTO Contact (Login, CompanyReference, ContactReference, FirstName, LastName, IsActive) " +
                "VALUES ($Login, $CompanyReference, $ContactReference, $FirstName, $LastName, $IsActive)", new
                {
                    user.Login,
                    user.CompanyReference,
                    user.ContactReference,
                    user.FirstName,
                    user.LastName,
                    user.IsActive
                }) > 0;
            return Result(added, ResponseMessage.RecordSavedSuccess, ResponseMessage.RecordAlreadyExists);
        }

        /// <summary>
        /// Rows are found by Login plus CompanyReference. ContactReference and both names are
        /// overwritten, and null names become NULL.
        /// </summary>
        public Task<int> EditUser(User user)
        {
            var edited = Execute("UPDATE Contact SET ContactReference = $ContactReference, FirstName = $FirstName, LastName = $LastName " +
                "WHERE Login = $Login AND CompanyReference = $CompanyReference", new
                {
                    user.Login,
                    user.CompanyReference,
                    user.ContactReference,
                    user.FirstName,
                    user.LastName
                }) > 0;
            return Result(edited, ResponseMessage.RecordSavedSuccess, ResponseMessage.RecordNotFound);
        }

        /// <summary>
        /// Sets IsActive and records who made the change and from where. A contact set inactive no
        /// longer passes Login or CompanySwitch.
        /// </summary>
        public Task<int> UpdateUserStatus(User user, string activityBy, string activityFrom)
        {
            var updated = Execute("UPDATE Contact SET IsActive = $IsActive, ActivityBy = $ActivityBy, ActivityFrom = $ActivityFrom " +
                "WHERE Login = $Login AND CompanyReference = $CompanyReference", new
                {
                    user.Login,
                    user.CompanyReference,
                    user.IsActive,
                    ActivityBy = activityBy,
                    ActivityFrom = activityFrom
                }) > 0;
            return Result(updated, ResponseMessage.RecordSavedSuccess, ResponseMessage.RecordNotFound);
        }

        public void LogData(string url, string request, IRestResponse response)
        {
            Execute("INSERT INTO ApiLog (Url, Request, StatusCode, Response) VALUES ($Url, $Request, $StatusCode, $Response)",
                new { Url = url, Request = request, StatusCode = (int)response.StatusCode, Response = response.Content });
        }

        /// <summary>
        /// Turns a success flag into the matching enum value as an int.
        /// </summary>
        private static Task<int> Result(bool success, ResponseMessage successCode, ResponseMessage failureCode)
        {
            return Task.FromResult((int)(success ? successCode : failureCode));
        }

        /// <summary>
        /// PBKDF2 with SHA-256, 10000 iterations and a 32-byte output, encoded as 44 Base64
        /// characters. The salt is the UTF-8 login, so the same password under two logins, even
        /// ones differing only in case, gives different hashes. Null inputs hash as empty strings.
        /// </summary>
        private static string Hash(string password, string login)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, Encoding.UTF8.GetBytes(login ?? string.Empty),
                10000, HashAlgorithmName.SHA256, 32));
        }

        /// <summary>
        /// Returns the number of affected rows, which callers test against zero.
        /// </summary>
        private int Execute(string sql, object values)
        {
            return Run(sql, values, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Opens, uses and disposes one connection per statement, so no state is shared between
        /// calls.
        /// </summary>
        private T Run<T>(string sql, object values, Func<SqliteCommand, T> execute)
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                // Every public property of the values object becomes a $Name parameter. A null
                // value is bound as DBNull.Value so the SQL sees NULL.
                foreach (var property in values.GetType().GetProperties())
                    command.Parameters.AddWithValue("$" + property.Name, property.GetValue(values) ?? DBNull.Value);
                return execute(command);
            }
        }
    }
}
