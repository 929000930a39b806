namespace LiveAV
{
    /// <summary>
    /// Registry value names, licence parameters, messages and setting names shared by the program.
    /// </summary>
    public static class Constants
    {
        // Registry value names of the licence data.
        public const string APPKEY_NAME = "APPKEY";
        public const string APPREGKEY_NAME = "REGKEY";
        public const string APPINIT_NAME = "APPINIT";
        public const string APPREG_NAME = "APPREG";
        public const string APPLASTRUN_NAME = "APPLASTRUN";

        public const string APPID = "LiveAV";
        public const int MAXSIZE_APPKEY = 16;
        public const string APPKEY_FORHASH = "LiveAV.RegistrationHashKey";
        public const int MAXDAYS_TRIAL = 30;

        public const string TRIAL_PERIOD_MESSAGE = "You are using the trial version of LiveAV. Register it to keep your computer protected after the trial period.";
        public const string VALIDATION_EXPIRED_MESSAGE = "Your LiveAV licence has expired or is not valid. Register LiveAV to fix the threats found.";

        // Registry value names of the user settings, and the name of the scheduled scan task.
        public const string SETTING_MINIMIZEONEXIT = "MINIMIZEONEXIT";
        public const string SETTING_SCANSCHEDULE = "SCANSCHEDULE";
        public const string SETTING_TASKSCHEDULER_NAME = "LiveAV Scheduled Scan";
        public const string SETTING_SETRUNATSTARTUP = "SETRUNATSTARTUP";
    }
}
