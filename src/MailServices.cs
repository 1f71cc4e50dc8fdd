/*
 * Sends one e-mail over SMTP with SSL, using server and credentials held in static fields that
 * callers fill in before sending. The result comes back as a bool, and the exception from the last
 * failed send is kept in Error until a later send succeeds. Attachment paths that don't exist are
 * dropped, and one that fails to load is logged while the message still goes out with the rest.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.IO;

namespace ObraRo
{
    public static class MailServices
    {
        /// <summary>
        /// Shared by every caller: set on failure and cleared on success, so it reflects only the
        /// most recent send.
        /// </summary>
        public static Exception Error = null;
        public static string SmtpHost;
        /// <summary>
        /// The port defaults to 25 unless a caller changes it.
        /// </summary>
        public static int SmtpPort = 25;
        public static string SmtpEmail;
        public static string SmtpPassword;

        public static bool SendMail(string to, string from, string subject, string body, string[] attachments)
        {
            SmtpClient smtpClient = null;
            MailMessage mailMessage = null;
            try
            {
                smtpClient = new SmtpClient(SmtpHost, SmtpPort);
                // SSL is enabled for every send, whatever the port.
                smtpClient.EnableSsl = true;
                smtpClient.Credentials = new NetworkCredential(SmtpEmail, SmtpPassword);
                mailMessage = new MailMessage();
                // to holds a single address, and a malformed to or from throws, which fails the
                // whole send.
                mailMessage.To.Add(new MailAddress(to));
                mailMessage.From = new MailAddress(from);
                mailMessage.Subject = subject;
                mailMessage.Body = body;
                if (attachments != null)
                {
                    foreach (string attachment in attachments)
                    {
                        try
                        {
                            // Missing files are skipped without any log entry.
                            if (File.Exists(attachment))
                            {
                                mailMessage.Attachments.Add(new Attachment(attachment));
                            }
                        }
                        catch (Exception ex)
                        {
                            KSLLogging.Log(ex);
                        }
                    }
                }
                // A failed Send is logged, stored in Error and returned as false.
                smtpClient.Send(mailMessage);
                Error = null;
                return true;
            }
            catch (Exception ex)
            {
                KSLLogging.Log(ex);
                Error = ex;
                return false;
            }
            finally
            {
                // Both are disposed, so the attachment files are closed; the attachments are
                // disposed by name, since Mono's MailMessage.Dispose leaves them open.
                if (mailMessage != null)
                {
                    mailMessage.Attachments.Dispose();
                    mailMessage.Dispose();
                }
                if (smtpClient != null)
                {
                    smtpClient.Dispose();
                }
            }
        }
    }
}
