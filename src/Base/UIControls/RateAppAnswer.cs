namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// Starts at 1, so a default zero value matches no answer; NO is 2 and REMINDER is 3.
    /// </summary>
    public enum RateAppAnswer
    {
        /// <summary>
        /// Are you enjoying the app?
        /// </summary>
        YES = 1,

        /// <summary>
        /// Will you rate the app?
        /// </summary>
        NO,

        /// <summary>
        /// Remind me later
        /// </summary>
        REMINDER
    }

}
