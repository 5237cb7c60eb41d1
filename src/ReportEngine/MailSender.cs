/*
 * Sends plain-text report emails over SMTP, using either a client built from application settings
 * or one supplied by the caller. SendEmail builds a message for semicolon-separated recipients,
 * picks the sender address, attaches any given attachments and sends it synchronously. TestSMTP
 * reuses the same path to check that the configuration works.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace ReportEngine
{
    public class MailSender
    {
        private SmtpClient smtpClient;
        private string displayNameFrom;
        private string defaultSender;

        /// <summary>
        /// Builds the client from settings, so the SMTP settings must be filled in before this
        /// constructor runs.
        /// </summary>
        public MailSender()
        {
            smtpClient = CreateSMTPClientFromConfigValues();
            displayNameFrom = "IPOS Reports";
            defaultSender = Properties.Settings.Default.SMTPFromAddress;
        }

        /// <summary>
        /// The caller supplies the client directly; only a null client is rejected, while the
        /// display name and sender may be null or empty.
        /// </summary>
        public MailSender(SmtpClient smtpClient, string displayNameFrom, string defaultSender)
        {
            if (smtpClient == null)
                throw new Exception("SMPTClient cannot be null");

            this.smtpClient = smtpClient;
            this.displayNameFrom = displayNameFrom;
            this.defaultSender = defaultSender;

        }

        public void SendEmail(string recipients, string subject, string body, List<Attachment> attachmentsList)
        {
            MailMessage message = new MailMessage();
            try
            {
                foreach (string recipient in recipients.Split(';'))
                {
                    if (!string.IsNullOrWhiteSpace(recipient))
                        message.To.Add(recipient);
                }

                message.Subject = subject;
                message.Body = body;
                NetworkCredential credentials = (NetworkCredential)smtpClient.Credentials;
                // The configured default sender wins; the credential user name is the fallback
                // when it is empty.
                string senderAdrs = !string.IsNullOrEmpty(this.defaultSender) ? this.defaultSender : credentials.UserName;
                message.From = new MailAddress(senderAdrs, displayNameFrom);

                if (attachmentsList != null)
                {
                    foreach (Attachment a in attachmentsList)
                    {
                        message.Attachments.Add(a);
                    }

                }
                smtpClient.Send(message);
            }
            finally
            {
                // Disposing the message in finally runs whether or not Send throws.
                message.Dispose();
            }

        }

        /// <summary>
        /// Credentials are attached only when a user name is set, so an empty user name gives an
        /// anonymous client.
        /// </summary>
        private SmtpClient CreateSMTPClientFromConfigValues()
        {
            string smtpServer = Properties.Settings.Default.SMTPServer;
            int port = Properties.Settings.Default.SMTPPort;
            string username = Properties.Settings.Default.SMTPUserName;
            string password = Properties.Settings.Default.SMTPPassword;
            bool enableSSL = Properties.Settings.Default.SMTPEnableSSL;

            SmtpClient smtpClient = new SmtpClient(smtpServer, port);
            if (!string.IsNullOrEmpty(username))
                smtpClient.Credentials = new NetworkCredential(username, password);
            smtpClient.EnableSsl = enableSSL;
            // The timeout is in milliseconds, so 30000 is 30 seconds.
            smtpClient.Timeout = 30000;

            return smtpClient;
        }

        /// <summary>
        /// Sends a fixed subject and body through the same path as real reports, so a success here
        /// exercises the full send.
        /// </summary>
        public void TestSMTP(string address)
        {
            this.SendEmail(address, "IPOS Reports TEST EMAIL", "Configuration OK", null);
        }

    }
}
