using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;

namespace WebDAL
{
    /// <summary>
    /// Erstellt Mails über Outlook (COM), Outlook Web Access (Exchange Web Services) oder Thunderbird.
    /// </summary>
    public class EWSManager
    {
        public enum ExchangeMode { Auto = 0, Outlook, OWA, Thunderbird }

        public ExchangeMode Mode { get; private set; }

        /// <summary>
        /// OWA-Adresse des zuletzt gespeicherten Entwurfs (für OWABrowser).
        /// </summary>
        public string PreparedURL { get; private set; }

        private string _URL;
        private string _Benutzer;
        private string _Passwort;
        private ExchangeService _Service;
        private EmailMessage _Message;
        private object _OutlookMail;
        private string _An, _Betreff, _Text;

        /// <summary>
        /// Auto wählt Outlook, sonst Thunderbird, sonst OWA. Bei OWA wird der Exchange-Server
        /// (URL oder Autodiscover über die Mail-Adresse) angemeldet; Fehler werden geworfen.
        /// </summary>
        public static EWSManager GetManager(string url, string mailAddress, string user, string password, ExchangeMode mode)
        {
            // Auto is resolved here, so Mode never holds Auto afterwards.
            if (mode == ExchangeMode.Auto)
            {
                mode = IsOutlookInstalled() ? ExchangeMode.Outlook : (GetThunderbirdPath() != null ? ExchangeMode.Thunderbird : ExchangeMode.OWA);
            }
            EWSManager m = new EWSManager() { Mode = mode, _URL = url, _Benutzer = user, _Passwort = password };
            if (mode == ExchangeMode.OWA)
            {
                // Only OWA opens a server connection. The other modes work locally.
                m._Service = new ExchangeService(ExchangeVersion.Exchange2013);
                m._Service.Credentials = new WebCredentials(user, password);
                if (String.IsNullOrWhiteSpace(url))
                    m._Service.AutodiscoverUrl(mailAddress, u => new Uri(u).Scheme == Uri.UriSchemeHttps);
                else
                    m._Service.Url = new Uri(url);
                // Binding Drafts checks the login and folder access now, so bad credentials throw
                // from GetManager rather than when saving.
                Folder.Bind(m._Service, WellKnownFolderName.Drafts);
            }
            return m;
        }

        public static bool IsOutlookInstalled()
        {
            // Outlook counts as installed if its ProgID is registered. It is not started here.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("Outlook.Application"))
            {
                return key != null;
            }
        }

        public static string GetThunderbirdPath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\thunderbird.exe"))
            {
                // The default value of the App Paths key holds the exe path. It is used only if
                // that file exists.
                string pfad = key == null ? null : key.GetValue(null) as string;
                if (!String.IsNullOrEmpty(pfad) && File.Exists(pfad))
                    return pfad;
            }
            // Falls back to the default install folders. ProgramFiles(x86) is unset on 32-bit
            // Windows, so empty entries are skipped.
            foreach (string programme in new string[] { Environment.GetEnvironmentVariable("ProgramFiles"), Environment.GetEnvironmentVariable("ProgramFiles(x86)") })
            {
                if (String.IsNullOrEmpty(programme))
                    continue;
                string pfad = Path.Combine(programme, "Mozilla Thunderbird", "thunderbird.exe");
                if (File.Exists(pfad))
                    return pfad;
            }
            return null;
        }

        /// <summary>
        /// Die Server-URL, bei OWA die tatsächlich verwendete (z.B. per Autodiscover gefundene).
        /// </summary>
        public string GetPortalURL()
        {
            // For OWA, Url was set either directly or by AutodiscoverUrl in GetManager.
            return _Service != null ? _Service.Url.AbsoluteUri : _URL;
        }

        public string GetUsername()
        {
            return _Benutzer;
        }

        public string GetPassword()
        {
            return _Passwort;
        }

        /// <summary>
        /// Must run before SaveCurrentMessage and OpenMail. For Thunderbird the values are only
        /// kept for the command line, and lesebestaetigung is not used.
        /// </summary>
        public void CreateMessage(string an, string betreff, string htmlText, bool lesebestaetigung)
        {
            switch (Mode)
            {
                case ExchangeMode.OWA:
                    _Message = new EmailMessage(_Service);
                    _Message.ToRecipients.Add(an);
                    _Message.Subject = betreff;
                    _Message.Body = new MessageBody(BodyType.HTML, htmlText);
                    _Message.IsReadReceiptRequested = lesebestaetigung;
                    break;
                case ExchangeMode.Outlook:
                    // Late-bound through the ProgID, so no Outlook interop assembly is referenced.
                    // Throws if the ProgID is missing.
                    object outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application", true));
                    // 0 = olMailItem
                    _OutlookMail = Invoke(outlook, "CreateItem", BindingFlags.InvokeMethod, 0);
                    Invoke(_OutlookMail, "To", BindingFlags.SetProperty, an);
                    Invoke(_OutlookMail, "Subject", BindingFlags.SetProperty, betreff);
                    Invoke(_OutlookMail, "HTMLBody", BindingFlags.SetProperty, htmlText);
                    Invoke(_OutlookMail, "ReadReceiptRequested", BindingFlags.SetProperty, lesebestaetigung);
                    break;
                default:
                    _An = an;
                    _Betreff = betreff;
                    _Text = htmlText;
                    break;
            }
        }

        /// <summary>
        /// Speichert die Mail als Entwurf (Thunderbird: kein Entwurfsordner erreichbar).
        /// </summary>
        public void SaveCurrentMessage()
        {
            // Thunderbird mode does nothing here.
            if (Mode == ExchangeMode.OWA)
                _Message.Save(WellKnownFolderName.Drafts);
            else if (Mode == ExchangeMode.Outlook)
                Invoke(_OutlookMail, "Save", BindingFlags.InvokeMethod);
        }

        /// <summary>
        /// Zeigt die Mail an: Outlook-Fenster, Thunderbird-Verfassen, bei OWA die Adresse des Entwurfs in PreparedURL.
        /// </summary>
        public void OpenMail()
        {
            switch (Mode)
            {
                case ExchangeMode.OWA:
                    // Uses the draft's Id, which exists only after SaveCurrentMessage, so saving
                    // must come first.
                    PreparedURL = _Service.Url.GetLeftPart(UriPartial.Authority) + "/owa/?ItemID=" + Uri.EscapeDataString(_Message.Id.UniqueId) + "&exvsurl=1&viewmodel=ReadMessageItem";
                    break;
                case ExchangeMode.Outlook:
                    // false opens the mail window non-modally.
                    Invoke(_OutlookMail, "Display", BindingFlags.InvokeMethod, false);
                    break;
                default:
                    // Opens Thunderbird's compose window; no draft is stored.
                    Process.Start(GetThunderbirdPath(), "-compose \"to='" + _An + "',subject='" + _Betreff + "',body='" + _Text + "',format=1\"");
                    break;
            }
        }

        private static object Invoke(object ziel, string name, BindingFlags art, params object[] args)
        {
            return ziel.GetType().InvokeMember(name, art, null, ziel, args);
        }
    }
}
