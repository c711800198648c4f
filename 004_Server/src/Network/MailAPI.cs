using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace Server
{
    /// <summary>
    /// Sends HTML mail from one account through its SMTP server (STARTTLS on the submission port 587).
    /// </summary>
    public class MailAPI
    {
        readonly string Source_mail;
        readonly SmtpClient Smtp_client;
        MailMessage Mail;

        public MailAPI(string source_mail, string user_name, string password, string smtp, int port)
        {
            Source_mail = source_mail;
            Smtp_client = new SmtpClient(smtp, port)
            {
                Credentials = new NetworkCredential(user_name, password),
                EnableSsl = port == 587
            };
        }

        public static bool Is_valid_email(string email)
        {
            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the message in the given font; attached_files are files on disk. The files are
        /// released once the mail is sent.
        /// </summary>
        public void Send_Mail(List<string> mail_address, string subject, string message, List<string> cc_address, List<string> attached_files, string font, string font_size)
        {
            Release_mail();
            Mail = new MailMessage
            {
                From = new MailAddress(Source_mail),
                Subject = subject,
                IsBodyHtml = true,
                Body = "<div style=\"font-family:" + font + "; font-size:" + font_size + "px\">" + message + "</div>"
            };
            mail_address.ForEach(address => Mail.To.Add(address));
            cc_address?.ForEach(address => Mail.CC.Add(address));
            attached_files?.ForEach(file => Mail.Attachments.Add(new Attachment(file)));
            Smtp_client.Send(Mail);
            Release_mail();
        }

        /// <summary>
        /// Drops the last message and closes its attached files (left open when a send failed).
        /// </summary>
        public void Release_mail()
        {
            Mail?.Dispose();
            Mail = null;
        }
    }
}
