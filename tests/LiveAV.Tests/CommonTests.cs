/*
 * Checks two helpers of Common. One test checks that the threat definition check looks beside the
 * program, not in the current directory, and fails once daily.cvd is gone. The other checks that
 * ShowNotification with Yes/No buttons shows a NotificationBox and returns the button pressed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace LiveAV.Tests
{
    public class CommonTests : CleanState
    {
        [Fact]
        public void ThreatDefinitionsNeedAllFourFilesBesideTheProgram()
        {
            string daily = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database", "daily.cvd");
            string started = Directory.GetCurrentDirectory();
            // Started from elsewhere, as by the scheduled task.
            Directory.SetCurrentDirectory(Folder);
            try
            {
                Assert.True(Common.CheckThreatDefinitions());
                // Moving the file away must make the check fail. The finally block moves it back
                // and restores the current directory, so later tests see the same state.
                File.Move(daily, daily + ".away");
                Assert.False(Common.CheckThreatDefinitions());
            }
            finally
            {
                if (File.Exists(daily + ".away"))
                    File.Move(daily + ".away", daily);
                Directory.SetCurrentDirectory(started);
            }
        }

        [Fact]
        public void YesNoNotificationReturnsTheButtonPressed()
        {
            Answers.Enqueue("No");
            // The CleanState timer presses the queued "No", so the call must return
            // DialogResult.No.
            Assert.Equal(DialogResult.No, Common.ShowNotification("Sure?", "Title", MessageBoxButtons.YesNo));
            Answers.Enqueue("Yes");
            // The overload that takes an icon must behave the same way.
            Assert.Equal(DialogResult.Yes, Common.ShowNotification("Sure?", "Title", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
            // Both dialogs must have used the Yes/No layout.
            Assert.Equal(new[] { "Sure? [Yes/No]", "Sure? [Yes/No]" }, Messages);
        }
    }
}
