/*
 * Request to move a login to another company and contact pair. The repository checks the pair
 * against the login's active contacts.
 */
namespace Authentication.BusinessObjects.Implementation
{
    public class CompanySwitcher
    {
        public string Login { get; set; }
        public string IpAddress { get; set; }
        public CompanyContact CompanyToSwitch { get; set; }

        public class CompanyContact
        {
            public string CompanyReference { get; set; }
            public string ContactReference { get; set; }
        }
    }
}
