// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.dll, namespace
// Microsoft.Exchange.WebServices.Data), which no package serves here. It holds only the members
// WebDAL's EWSManager calls. It reaches no Exchange server: every call that would talk to one
// throws ServiceRequestException.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2013 }

    public enum WellKnownFolderName { Drafts }

    public enum BodyType { HTML }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message) { }

        internal static ServiceRequestException KeinServer()
        {
            return new ServiceRequestException("Exchange Web Services: this stand-in reaches no Exchange server.");
        }
    }

    public abstract class ExchangeCredentials { }

    public class WebCredentials : ExchangeCredentials
    {
        /// <summary>
        /// This stub drops the username and password; the EWS Managed API keeps them to
        /// authenticate its requests.
        /// </summary>
        public WebCredentials(string username, string password) { }
    }

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion) { }

        public ExchangeCredentials Credentials { get; set; }

        public Uri Url { get; set; }

        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            throw ServiceRequestException.KeinServer();
        }
    }

    public class Folder
    {
        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            throw ServiceRequestException.KeinServer();
        }
    }

    public class ItemId
    {
        public string UniqueId { get; set; }
    }

    public class MessageBody
    {
        public MessageBody(BodyType bodyType, string text) { BodyType = bodyType; Text = text; }

        public BodyType BodyType { get; set; }

        public string Text { get; set; }
    }

    public class EmailAddressCollection : List<string> { }

    public class EmailMessage
    {
        public EmailMessage(ExchangeService service) { }

        public EmailAddressCollection ToRecipients { get; } = new EmailAddressCollection();

        public string Subject { get; set; }

        public MessageBody Body { get; set; }

        public bool IsReadReceiptRequested { get; set; }

        public ItemId Id { get; private set; }

        public void Save(WellKnownFolderName parentFolderName)
        {
            throw ServiceRequestException.KeinServer();
        }
    }
}
