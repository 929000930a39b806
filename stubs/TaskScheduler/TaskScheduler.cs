// Stand-in for the Windows Task Scheduler (package TaskScheduler, namespace Microsoft.Win32.TaskScheduler)
// in builds off Windows, with only the members LiveAV calls. A registered task is kept in a small file
// under the user's application data, so a later run finds it; its next run time is computed from its
// trigger and the time it was registered. It runs no task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    [Flags]
    public enum DaysOfTheWeek : short
    {
        Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64, AllDays = 127
    }

    public abstract class Action
    {
    }

    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
        }

        public string Path { get; set; }

        public string Arguments { get; set; }
    }

    /// <summary>
    /// A trigger fires once on each day it names, at the time of day the task was registered.
    /// </summary>
    public abstract class Trigger
    {
        internal abstract bool FiresOn(DateTime day, DateTime start);

        internal virtual string Save()
        {
            return GetType().Name;
        }

        internal static Trigger Load(string[] fields)
        {
            switch (fields[0])
            {
                case "DailyTrigger": return new DailyTrigger { DaysInterval = short.Parse(fields[1]) };
                case "WeeklyTrigger": return new WeeklyTrigger { WeeksInterval = short.Parse(fields[1]), DaysOfWeek = (DaysOfTheWeek)short.Parse(fields[2]) };
                default: return new MonthlyTrigger();
            }
        }
    }

    public class DailyTrigger : Trigger
    {
        public short DaysInterval { get; set; } = 1;

        internal override bool FiresOn(DateTime day, DateTime start)
        {
            return (day - start.Date).Days % DaysInterval == 0;
        }

        internal override string Save()
        {
            return base.Save() + "|" + DaysInterval;
        }
    }

    public class WeeklyTrigger : Trigger
    {
        public short WeeksInterval { get; set; } = 1;

        public DaysOfTheWeek DaysOfWeek { get; set; } = DaysOfTheWeek.Sunday;

        internal override bool FiresOn(DateTime day, DateTime start)
        {
            int weeks = (day - start.Date.AddDays(-(int)start.DayOfWeek)).Days / 7;
            return (DaysOfWeek & (DaysOfTheWeek)(1 << (int)day.DayOfWeek)) != 0 && weeks % WeeksInterval == 0;
        }

        internal override string Save()
        {
            return base.Save() + "|" + WeeksInterval + "|" + (short)DaysOfWeek;
        }
    }

    /// <summary>
    /// With its default days and months: the 1st of every month.
    /// </summary>
    public class MonthlyTrigger : Trigger
    {
        internal override bool FiresOn(DateTime day, DateTime start)
        {
            return day.Day == 1;
        }
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();

        public List<Action> Actions { get; } = new List<Action>();

        public List<Trigger> Triggers { get; } = new List<Trigger>();
    }

    /// <summary>
    /// A registered task, read from its file: "registered=" local ticks, "trigger=" and "action=" lines.
    /// </summary>
    public class Task
    {
        private readonly DateTime registered;
        private readonly List<Trigger> triggers = new List<Trigger>();

        internal Task(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair[0] == "registered")
                    registered = new DateTime(long.Parse(pair[1]));
                else if (pair[0] == "trigger")
                    triggers.Add(Trigger.Load(pair[1].Split('|')));
            }
        }

        /// <summary>
        /// The first time after now that a trigger fires, or DateTime.MinValue when none does within a year.
        /// </summary>
        public DateTime NextRunTime
        {
            get
            {
                DateTime now = DateTime.Now;
                for (DateTime day = registered.Date; day < now.AddYears(1); day = day.AddDays(1))
                {
                    DateTime run = day + registered.TimeOfDay;
                    if (run > now && triggers.Any(t => t.FiresOn(day, registered)))
                        return run;
                }
                return DateTime.MinValue;
            }
        }
    }

    public class TaskFolder
    {
        internal static string PathOf(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TaskScheduler", name + ".task");
        }

        public void DeleteTask(string name)
        {
            File.Delete(PathOf(name));
        }

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            List<string> lines = new List<string> { "registered=" + DateTime.Now.Ticks, "description=" + definition.RegistrationInfo.Description };
            lines.AddRange(definition.Triggers.Select(t => "trigger=" + t.Save()));
            lines.AddRange(definition.Actions.OfType<ExecAction>().Select(a => "action=" + a.Path + " " + a.Arguments));
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(path)));
            File.WriteAllLines(PathOf(path), lines);
            return new Task(PathOf(path));
        }
    }

    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; } = new TaskFolder();

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        public Task FindTask(string name, bool searchAllFolders)
        {
            return File.Exists(TaskFolder.PathOf(name)) ? new Task(TaskFolder.PathOf(name)) : null;
        }

        public void Dispose()
        {
        }
    }
}
