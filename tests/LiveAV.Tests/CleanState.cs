/*
 * Base for the UI tests. Its constructor wipes the program's registry key and configuration folder
 * and makes a fresh temporary folder; Dispose disposes every open form and deletes that folder. A
 * Windows Forms timer plays the user for notification dialogs: it ticks through the message loop,
 * so it still fires while a modal NotificationBox is up. Tests queue button labels in Answers
 * before the call that shows the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Util;

namespace LiveAV.Tests
{
    /// <summary>
    /// Starts each test from an empty registry key and no stored configuration, and answers every
    /// notification with the next queued button (OK or Yes when none is queued), noting its text
    /// and button layout in Messages.
    /// </summary>
    public abstract class CleanState : IDisposable
    {
        protected const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
        /// <summary>
        /// Unique per test instance, so separate tests never share files.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "liveav-" + Guid.NewGuid());
        protected readonly List<string> Messages = new List<string>();
        protected readonly Queue<string> Answers = new Queue<string>();
        private readonly Timer timer = new Timer { Interval = 50 };

        protected CleanState()
        {
            // false makes a missing key not an error.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\LiveAV", false);
            string configuration = Path.GetDirectoryName(ConfigurationManager.ConfigurationFile);
            if (Directory.Exists(configuration))
                Directory.Delete(configuration, true);
            Directory.CreateDirectory(Folder);
            timer.Tick += delegate
            {
                NotificationBox box = Application.OpenForms.OfType<NotificationBox>().FirstOrDefault(f => f.Visible);
                if (box == null)
                    return;
                List<Control> controls = box.Controls.Cast<Control>().ToList();
                List<Button> buttons = controls.OfType<Button>().Where(b => b.Visible).ToList();
                // For example, a Yes/No box saying "Sure?" is recorded as "Sure? [Yes/No]". An
                // OK-only box lists just [OK], because the hidden second button is skipped.
                Messages.Add(controls.OfType<Label>().Single().Text + " [" + string.Join("/", buttons.Select(b => b.Text)) + "]");
                // With nothing queued, the first visible button (OK or Yes) is pressed. Single
                // throws when the queued label isn't a visible button.
                string answer = Answers.Count > 0 ? Answers.Dequeue() : buttons[0].Text;
                buttons.Single(b => b.Text == answer).PerformClick();
            };
            timer.Start();
        }

        protected static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls by Name and fails unless exactly one matches.
            return (T)parent.Controls.Find(name, true).Single();
        }

        public void Dispose()
        {
            timer.Dispose();
            // Copied to a list first, because disposing a form removes it from OpenForms during
            // the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
