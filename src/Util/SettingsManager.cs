/*
 * Reads and writes user settings as registry values through RegistryManager. Flags are stored as
 * "1" or "0" and the scan schedule as the enum name. Setting a schedule also rebuilds a Windows
 * Task Scheduler task that starts this executable with AUTORUN=1, and the next run time shown to
 * the user is read back from that task. Turning auto-load on or off edits the current user's Run
 * key and mirrors the choice in the program's own setting, which is what the getter reads.
 */
using System;
using LiveAV;
using Microsoft.Win32;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;

namespace Util
{
    public class SettingsManager
    {
        #region Bo significance interface members...

        /// <summary>
        /// Save tray minimize setting...
        /// </summary>
        /// <param name="minimize"></param>
        /// <returns></returns>
        public static bool SetMinimizeOnExit(bool minimize)
        {
            RegistryManager reg = new RegistryManager();
            // Stored as "1" or "0"; IsMinimizeOnExit treats only "1" as on.
            if (!reg.Write(Constants.SETTING_MINIMIZEONEXIT, minimize == true ? "1" : "0"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if Minimize on exit is turned on
        /// </summary>
        /// <returns></returns>
        public static bool IsMinimizeOnExit()
        {
            RegistryManager reg = new RegistryManager();
            string isMinimize = reg.Read(Constants.SETTING_MINIMIZEONEXIT);
            // An unset value, as on first run, means minimize is off.
            if (string.IsNullOrEmpty(isMinimize))
            {
                return false;                
            }

            if (isMinimize.Equals("1"))
            {
                return true;
            }            

            return false;
        }

        /// <summary>
        /// Set Schedule Scan
        /// </summary>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public static bool SetScanSchedule(SCAN_SCHEDULES schedule)
        {
            RegistryManager reg = new RegistryManager();
            // The registry value is saved before the task is touched, so a failed write leaves any
            // existing task unchanged.
            if (!reg.Write(Constants.SETTING_SCANSCHEDULE, schedule.ToString()))
            {
                return false;
            }

            // Add Task schedule
            using (TaskService ts = new TaskService())
            {
                // Any existing task with the same name is removed first, so each call leaves at
                // most one task, and NONE simply deletes it.
                if (ts.FindTask(Constants.SETTING_TASKSCHEDULER_NAME, true) != null)
                {
                    // Remove schedule
                    ts.RootFolder.DeleteTask(Constants.SETTING_TASKSCHEDULER_NAME);
                }

                // Create a new task definition and assign properties
                if (schedule != SCAN_SCHEDULES.NONE)
                {
                    // The task starts Application.ExecutablePath as read now, so if the program is
                    // moved, the task keeps the old path until the schedule is set again.
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = "Schedule Live Antivirus for Auto Run";

                    // Add a action
                    td.Actions.Add(new ExecAction(Application.ExecutablePath, "AUTORUN=1", null));

                    // Weekly and bi-weekly both fire on Monday, every one and every two weeks;
                    // monthly uses a MonthlyTrigger with its default settings.
                    switch (schedule)
                    {
                        case SCAN_SCHEDULES.DAILY:
                            {
                                DailyTrigger dt = new DailyTrigger();
                                dt.DaysInterval = 1;
                                td.Triggers.Add(dt);
                            } break;

                        case SCAN_SCHEDULES.WEEKLY:
                            {
                                WeeklyTrigger wt = new WeeklyTrigger();
                                wt.WeeksInterval = 1;
                                wt.DaysOfWeek = DaysOfTheWeek.Monday;
                                td.Triggers.Add(wt);
                            } break;

                        case SCAN_SCHEDULES.BIWEEKLY:
                            {
                                WeeklyTrigger wt = new WeeklyTrigger();
                                wt.WeeksInterval = 2;
                                wt.DaysOfWeek = DaysOfTheWeek.Monday;
                                td.Triggers.Add(wt);
                            } break;

                        case SCAN_SCHEDULES.MONTHLY:
                            {
                                MonthlyTrigger mt = new MonthlyTrigger();
                                td.Triggers.Add(mt);
                            } break;
                    }

                    // Register the task
                    ts.RootFolder.RegisterTaskDefinition(Constants.SETTING_TASKSCHEDULER_NAME, td);
                }
            }
            // true here means the registry value was saved; the task calls report nothing through
            // this value.
            return true;
        }

        /// <summary>
        /// Get scan schedule..
        /// </summary>
        /// <returns></returns>
        public static SCAN_SCHEDULES GetScanSchedule()
        {
            RegistryManager reg = new RegistryManager();
            SCAN_SCHEDULES scheduleScan = SCAN_SCHEDULES.NONE;
            string option = reg.Read(Constants.SETTING_SCANSCHEDULE);
            // The stored text is matched against each enum name; empty or unknown text falls back
            // to NONE.
            if (string.IsNullOrEmpty(option))
            {
                scheduleScan = SCAN_SCHEDULES.NONE;
            }
            else if (option == SCAN_SCHEDULES.NONE.ToString())
            {
                scheduleScan = SCAN_SCHEDULES.NONE;
            }
            else if (option == SCAN_SCHEDULES.DAILY.ToString())
            {
                scheduleScan = SCAN_SCHEDULES.DAILY;
            }
            else if (option == SCAN_SCHEDULES.WEEKLY.ToString())
            {
                scheduleScan = SCAN_SCHEDULES.WEEKLY;
            }
            else if (option == SCAN_SCHEDULES.BIWEEKLY.ToString())
            {
                scheduleScan = SCAN_SCHEDULES.BIWEEKLY;
            }
            else if (option == SCAN_SCHEDULES.MONTHLY.ToString())
            {
                scheduleScan = SCAN_SCHEDULES.MONTHLY;
            }

            return scheduleScan;
        }

        /// <summary>
        /// Set AutoLoad At Windows startup
        /// </summary>
        /// <param name="autoLoadOnStartup"></param>
        /// <returns></returns>
        public static bool SetAutoLoad(bool autoLoadOnStartup)
        {
            if (autoLoadOnStartup)
            {
                RegistryManager autoLoadReg = new RegistryManager();
                // Entries under this HKEY_CURRENT_USER Run key are started by Windows at logon for
                // the current user only.
                autoLoadReg.BaseRegistryKey = Registry.CurrentUser;
                autoLoadReg.SubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                // The entry name is the upper-case product name and its value is the executable
                // path.
                if (!autoLoadReg.Write(Application.ProductName.ToUpper(), Application.ExecutablePath))
                {
                    return false;
                }

                // Store in RegistryManager...
                RegistryManager reg = new RegistryManager();
                // The mirrored flag is written only after the Run entry succeeds, and its own
                // result is not checked, so the return value reflects the Run key alone.
                reg.Write(Constants.SETTING_SETRUNATSTARTUP, "1");
            }
            else
            {
                RegistryManager autoLoadReg = new RegistryManager();
                autoLoadReg.BaseRegistryKey = Registry.CurrentUser;
                autoLoadReg.SubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

                // Turning off deletes the Run entry named after the upper-case product name; if
                // that fails, the method returns before the mirrored flag is changed.
                if (!autoLoadReg.DeleteKey(Application.ProductName.ToUpper()))
                {
                    return false;
                }

                // Store in RegistryManager...
                RegistryManager reg = new RegistryManager();
                reg.Write(Constants.SETTING_SETRUNATSTARTUP, "0");
            }

            return true;
        }

        /// <summary>
        /// Check if app is autoloaded at Windows startup
        /// </summary>
        /// <returns></returns>
        public static bool GetAutoLoadSetting()
        {
            RegistryManager reg = new RegistryManager();
            // Reads the program's mirrored flag rather than the Run key, so an entry removed
            // outside the program still reports true.
            string isAutoLoad = reg.Read(Constants.SETTING_SETRUNATSTARTUP);
            if (string.IsNullOrEmpty(isAutoLoad))
            {
                return false;
            }

            if (isAutoLoad.Equals("1"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get Schedule
        /// </summary>
        /// <returns></returns>
        public static string GetNextScanSchedule()
        {
            using (TaskService ts = new TaskService())
            {
                Microsoft.Win32.TaskScheduler.Task schedule = ts.FindTask(Constants.SETTING_TASKSCHEDULER_NAME, true);
                if (schedule != null)
                {
                    // Uses the current culture's long date and long time patterns, joined by " -
                    // ".
                    return string.Format("{0} - {1}", schedule.NextRunTime.ToLongDateString(), schedule.NextRunTime.ToLongTimeString());
                }
            }

            // With no registered task, as after choosing NONE, the result is an empty string.
            return string.Empty;
        }

        #endregion
    }
}
