/*
 * Drives the main window through its controls as a user would, starting from the empty registry
 * and configuration left by CleanState. Each test checks what an action stores in the registry,
 * the settings and the task scheduler. The window is shown in the constructor, so Load has already
 * read the settings and attached the change handlers before any test touches the controls.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using Util;
using Xunit;

namespace LiveAV.Tests
{
    public class MainWindowTests : CleanState
    {
        private readonly LiveAntiVirus window = new LiveAntiVirus();

        public MainWindowTests()
        {
            window.Show();
        }

        [Fact]
        public void OpensInTheTrialShowingTheApplicationKey()
        {
            string status = Find<Label>(window, "lblStatus").Text;
            Assert.Contains("Trial version", status);
            // The application key read from the registry must appear in the status text.
            Assert.Contains(new RegistryManager().Read(Constants.APPKEY_NAME), status);
        }

        [Fact]
        public void RegisterWithAnEmptyShortOrWrongCodeStoresNothing()
        {
            // A blank, a short and a long code must each be rejected with exactly one notification
            // and leave nothing stored.
            foreach (string code in new[] { " ", "12", "00001" + new string('0', 64) })
            {
                Find<TextBox>(window, "txtRegistrationCode").Text = code;
                Find<Button>(window, "btnRegister").PerformClick();
            }

            Assert.Equal(3, Messages.Count);
            Assert.Null(new RegistryManager().Read(Constants.APPREGKEY_NAME));
            Assert.Null(new RegistryManager().Read(Constants.APPREG_NAME));
            Assert.Contains("Trial version", Find<Label>(window, "lblStatus").Text);
        }

        [Fact]
        public void WithMinimizeOnExitClosingHidesTheWindow()
        {
            // Setting Checked in code raises CheckedChanged, so the handler saves the setting just
            // as a click would.
            Find<CheckBox>(window, "chkMinimizeOnExit").Checked = true;
            Assert.True(SettingsManager.IsMinimizeOnExit());

            // Close counts as a user close, so FormClosing cancels it and only hides the window.
            window.Close();

            Assert.False(window.Visible);
            Assert.False(window.IsDisposed);
        }

        [Fact]
        public void DailyScheduleRegistersTheAutorunTaskAndNoneRemovesIt()
        {
            ComboBox schedule = Find<ComboBox>(window, "cmbSchedule");
            // Assigning SelectedItem raises SelectedIndexChanged, which saves the schedule and
            // refreshes the next-scan label.
            schedule.SelectedItem = SCAN_SCHEDULES.DAILY;

            Assert.Equal(SCAN_SCHEDULES.DAILY, SettingsManager.GetScanSchedule());
            using (TaskService service = new TaskService())
            {
                // A daily task must next run within one day from now.
                Assert.InRange(service.FindTask(Constants.SETTING_TASKSCHEDULER_NAME, true).NextRunTime, DateTime.Now, DateTime.Now.AddDays(1));
            }
            string task = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TaskScheduler", Constants.SETTING_TASKSCHEDULER_NAME + ".task");
            // The task's action line must end with AUTORUN=1, the argument that makes
            // LiveAntiVirus_Shown start a scan.
            Assert.Contains(File.ReadAllLines(task), line => line.StartsWith("action=") && line.EndsWith(" AUTORUN=1"));
            Assert.StartsWith("Next scan: ", Find<Label>(window, "lblNextScan").Text);

            // Choosing NONE must remove the task file and clear the label.
            schedule.SelectedItem = SCAN_SCHEDULES.NONE;

            Assert.False(File.Exists(task));
            Assert.Equal("No scan scheduled.", Find<Label>(window, "lblNextScan").Text);
        }

        [Fact]
        public void RunAtStartupWritesAndRemovesTheRunValue()
        {
            CheckBox runAtStartup = Find<CheckBox>(window, "chkRunAtStartup");
            string name = "LIVEAV";
            // Reads values under the Windows Run subkey instead of the program's own key.
            RegistryManager run = new RegistryManager { SubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run" };

            runAtStartup.Checked = true;
            // The LIVEAV value must hold this executable's path while checked, and must be gone
            // once unchecked.
            Assert.Equal(Application.ExecutablePath, run.Read(name));
            Assert.True(SettingsManager.GetAutoLoadSetting());

            runAtStartup.Checked = false;
            Assert.Null(run.Read(name));
            Assert.False(SettingsManager.GetAutoLoadSetting());
        }
    }
}
