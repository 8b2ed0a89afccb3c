// Stand-in for the maker's Overmore.Notification.ServiceContract.Standard package, which no registry serves:
// the WCF contract of the notification service, in the form that NotificationService calls it.
using System.ServiceModel;

namespace Overmore.Notification.ServiceContract.Standard.Interfaces
{
    [ServiceContract]
    public interface INotificationSenderService
    {
        [OperationContract]
        void SendNotification(string apiKey, string receiver, string subject, string body, bool isBodyHtml, string messageType,
            string senderAddress, string senderName, string ccTo, string bccTo, string source);
    }
}
