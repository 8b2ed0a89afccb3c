/*
 * Carries login, password, reset and contact data between the service and the repository. Which
 * fields matter depends on the operation.
 */
namespace Authentication.BusinessObjects.Implementation
{
    public class User
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string ResetKey { get; set; }
        public string IPAddress { get; set; }
        public string CompanyReference { get; set; }
        public string ContactReference { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// New users default to active, so AddUser stores an active contact unless this is cleared
        /// first.
        /// </summary>
        public bool IsActive { get; set; } = true;
    }
}
