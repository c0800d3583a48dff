using System;
using System.Windows.Forms;

namespace TeighaUtils
{
    public static class MailError
    {
        //признак того что уже явно косяк не качится и проблемы не по кругу

        
        private static bool isError = false;
        //если и после не будет проблем то не надо делать его false никогда
        /// <summary>
        /// отправляет почту если ошибка появляется не первая раз то не отправляет
        /// </summary>
        /// <param name="_message"></param>
        public static void error(string _message)
        {
            // The box is modal, so mailing starts only after the user closes it.
            MessageBox.Show(_message, "Аварийная ситуация", MessageBoxButtons.OK, MessageBoxIcon.Error);
            if (!isError)
            {
                // Set before the config load, so later errors are only shown even if this mail
                // fails.
                isError = true;
                MailConfig cfg = MailConfig.Load();
                if(cfg != null)
                {
                    Mail.SendMail(cfg.Server, cfg.From, cfg.Pass, cfg.To, cfg.Caption,
                        _message + "\r\n Компьютер: " + Environment.MachineName + "\r\n Пользователь: " + Environment.UserName);
                }
            }
        }

        /// <summary>
        /// Проверить, нужно ли закрыть форму после ошибки
        /// </summary>
        /// <returns>форму нужно закрыть</returns>
        public static bool CloseForm()
		{
			// Holding Shift keeps the form open after an error; before any error this is always
			// false.
			if (isError && Control.ModifierKeys != Keys.Shift)
				return true;
			return false;
		}
    }
}
