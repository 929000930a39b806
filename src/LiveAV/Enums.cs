namespace LiveAV
{
    /// <summary>
    /// Button layout of a NotificationBox.
    /// </summary>
    public enum MessageNotificationType
    {
        OKONLY,
        OKCANCEL,
        YESNO
    }

    /// <summary>
    /// Licence state worked out by RegistrationManager.
    /// </summary>
    public enum RegistrationStatus
    {
        Registered,
        Not_Registered,
        Expired,
        Invalid_Registration
    }

    /// <summary>
    /// How often the scheduled scan runs.
    /// </summary>
    public enum SCAN_SCHEDULES
    {
        NONE,
        DAILY,
        WEEKLY,
        BIWEEKLY,
        MONTHLY
    }

    /// <summary>
    /// Kind of path on the system exclusion list.
    /// </summary>
    public enum EXCLUSION_ITEM_TYPE
    {
        FILE
    }
}
