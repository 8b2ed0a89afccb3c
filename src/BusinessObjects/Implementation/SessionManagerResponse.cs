/*
 * Shape of the session manager's reply, carrying only the new session id.
 */
namespace Authentication.BusinessObjects.Implementation
{
    public class SessionManagerResponse
    {
        public Session Response { get; set; }

        public class Session
        {
            public string SessionId { get; set; }
        }
    }
}
