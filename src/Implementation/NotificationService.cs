/*
 * Sends a templated email through a WCF notification service. The template body is read from a
 * file, placeholders in both body and subject are filled from the replacement map, and the result
 * goes over a basic HTTP channel together with the API key and message type. The three properties
 * must be set before SendNotification, because the endpoint and credentials are read on every
 * send.
 */
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessObjects.Interface;
using Authentication.BusinessService.Common;
using Authentication.BusinessService.Interface;
using Overmore.Notification.ServiceContract.Standard.Interfaces;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using Utilities = Authentication.BusinessService.Common.Utilities;

namespace Authentication.BusinessService.Implementation
{
    [ExcludeFromCodeCoverage]
    public class NotificationService : INotificationService
    {
        
        /// <summary>
        /// A new endpoint is built from this address on every send.
        /// </summary>
        public string NotificationServiceUrl { get; set; }
        
        public string NotificationServiceApiKey { get; set; }
        
        public string NotificationServiceMessageType { get; set; }
        
        public void SendNotification(string subject,
            string receiver,
            Dictionary<string, object> replacements,
            string template, string bccTo = null)
        {
            var emailTemplate = new EmailTemplate
            {
                Body = Utilities.GetContentFromJson(template),
                EmailArguments = new List<string>(),
                Subject = subject,
                Format = "html",
            };

            // Runs after Subject is set, so placeholders in the subject are filled too.
            GenerateReplacements(emailTemplate, replacements);

            SendEmail(emailTemplate, receiver, bccTo);
        }

        private void GenerateReplacements(IEmailTemplate emailTemplate, IDictionary<string, object> replacements)
        {
            emailTemplate.Body = emailTemplate.Body.FindandReplace(replacements);
            emailTemplate.Subject = emailTemplate.Subject.FindandReplace(replacements);
        }

        private void SendEmail(IEmailTemplate emailTemplate, string notificationAddress, string bccTo = null)
        {
            // SendNotification always sets Format to "html", so this flag is true on that path;
            // the comparison ignores case.
            var isEmailBodyHtml = "html".Equals(emailTemplate.Format, System.StringComparison.OrdinalIgnoreCase);

            var binding = new BasicHttpBinding();
            // A new binding and channel factory are created for each email, and disposing the
            // factory closes it after the call.
            using (var channelFactory = new ChannelFactory<INotificationSenderService>(binding,
                new EndpointAddress(NotificationServiceUrl)))
            {
                INotificationSenderService service = channelFactory.CreateChannel();

                // A null bccTo is passed through unchanged when no blind copy is wanted.
                service.SendNotification(NotificationServiceApiKey, notificationAddress, emailTemplate.Subject, emailTemplate.Body, isEmailBodyHtml, NotificationServiceMessageType, null, null, null, bccTo, "Local");
            }
        }
    }
}
