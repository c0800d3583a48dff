/*
 * Sends one email synchronously over SMTP, logging in with the sender's address and password, with
 * a UTF-8 subject and body and an optional file attachment. Every exception raised while building
 * or sending the message is caught and discarded, so the caller gets no sign of whether the mail
 * went out.
 */
using System;
using System.Net.Mail;
using System.Text;

namespace TeighaUtils
{
    class Mail
    {
        private static void SendCompletedCallback(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
        }
        /// <summary>
        /// Отправка почты
        /// </summary>
        /// <param name="from">Учетная запись в формате: login@srv.com</param>
        /// <param name="password">Пароль учетной записи</param>
        /// <param name="mailto">Список получателей в формате: login1@srv.com | login2@srv.com ...</param>
        /// <param name="caption">Заголовок письма</param>
        /// <param name="message">Тело письма</param>
        /// <param name="attachFile">Вложенный файл</param>
        public static void SendMail(string smtpServer, string from, string password, string mailto, string caption, string message, string attachFile = null)
        {
            // Any failure, such as a malformed address, a missing attachment file or an SMTP
            // error, ends here silently and nothing is sent.
            try
            {
                SmtpClient client = new SmtpClient(smtpServer);
                MailMessage mMailMessage = new MailMessage();

                mMailMessage.From = new MailAddress(from);

                string[] l_mails = mailto.Split(new char[] { '|' });
                foreach (var l_mail in l_mails)
                    mMailMessage.To.Add(l_mail.Trim());

                if (!string.IsNullOrEmpty(attachFile))
                    mMailMessage.Attachments.Add(new Attachment(attachFile));
                mMailMessage.Body = message;
                mMailMessage.BodyEncoding = Encoding.UTF8;
                mMailMessage.Subject = caption;
                mMailMessage.SubjectEncoding = Encoding.UTF8;
                // The From address doubles as the SMTP user name.
                client.Credentials = new System.Net.NetworkCredential(from, password);
                client.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);
                client.Send(mMailMessage);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
