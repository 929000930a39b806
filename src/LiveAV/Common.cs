/*
 * Shared UI helpers. One checks that the four virus definition files exist in the database folder
 * beside the executable. The others show the program's own NotificationBox dialog modally and
 * return its button result. The overloads that take a MessageBoxButtons value map it onto the
 * box's MessageNotificationType, so callers can keep a MessageBox-style call.
 */
using System;
using System.Windows.Forms;

using System.IO;

namespace LiveAV
{
    public class Common
    {        
        /// <summary>
        /// check if threat definitions has been downloaded
        /// </summary>
        /// <returns></returns>
        public static bool CheckThreatDefinitions()
        {
            // Resolved against the program's own folder, so it holds however the app was launched
            // (scheduled task, startup, shortcut).
            string threatPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database");
            // All four files must be present; one missing file fails the whole check without
            // saying which file is absent.
            string[] definitions = new string[] { "bytecode.cvd", "daily.cvd", "main.cvd", "safebrowsing.cvd" };
            
            // With no folder the definitions were never downloaded, so the method returns before
            // probing single files.
            if (!Directory.Exists(threatPath))
            {
                return false;
            }
            
            foreach (string definition in definitions)
            {
                if (!File.Exists(threatPath + "/" + definition))
                {
                    return false;
                }
            }
            
            // Reached only when the folder exists and every listed file was found.
            return true;
        }
       
        /// <summary>
        /// Shows the box with only a message and no button type assigned, blocking until it closes;
        /// the DialogResult comes straight from ShowDialog.
        /// </summary>
        public static DialogResult ShowNotification(string message)
        {
            NotificationBox notificationBox = new NotificationBox(message);            

            return notificationBox.ShowDialog();
        }

        public static DialogResult ShowNotification(string message, string title, MessageBoxButtons messageType)
        {
            NotificationBox notificationBox = new NotificationBox(message);

            // OK and any other button set, such as YesNoCancel or AbortRetryIgnore, fall back to
            // the OK-only box.
            switch (messageType)
            {
                case MessageBoxButtons.OKCancel:
                    {
                        notificationBox.NotificationType = MessageNotificationType.OKCANCEL;
                    } break;

                case MessageBoxButtons.YesNo:
                    {
                        notificationBox.NotificationType = MessageNotificationType.YESNO;
                    } break;

                case MessageBoxButtons.OK:
                default:
                    {
                        notificationBox.NotificationType = MessageNotificationType.OKONLY;
                    } break;
            }            

            return notificationBox.ShowDialog();
        }

        public static DialogResult ShowNotification(string message, string title, MessageBoxButtons messageType, MessageBoxIcon icon)
        {
            NotificationBox notificationBox = new NotificationBox(message);

            // Same mapping as the three-argument overload; button sets it does not handle become
            // OK-only.
            switch (messageType)
            {
                case MessageBoxButtons.OKCancel:
                    {
                        notificationBox.NotificationType = MessageNotificationType.OKCANCEL;
                    } break;

                case MessageBoxButtons.YesNo:
                    {
                        notificationBox.NotificationType = MessageNotificationType.YESNO;
                    } break;

                case MessageBoxButtons.OK:
                default:
                    {
                        notificationBox.NotificationType = MessageNotificationType.OKONLY;
                    } break;
            }            

            return notificationBox.ShowDialog();
        }       
    }
}
