/*
 * Contract for sending a templated email to one receiver, with placeholder replacements and an
 * optional blind copy.
 */
using System.Collections.Generic;

namespace Authentication.BusinessService.Interface
{
    public interface INotificationService
    {
        void SendNotification(string subject,
            string receiver,
            Dictionary<string, object> replacements,
            string template, string bccTo = null);
    }
}
