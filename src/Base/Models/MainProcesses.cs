/*
 * Enumerates the app's top-level processes and the kinds of action a process entry can trigger,
 * such as opening a page, URL or app.
 */
namespace TorvaNia.Base.Models
{
    public enum MainProcesses
    {
        Home,
        Refill,
        Transfer,
        StoreLocator,
        Health,
        Settings,
        Patient,
        Grocery,
        WeeklyFlyer,
        TenFor10,
        EyeExam,
        OrderContacts,
        Logout,
    }

    public enum ProcessActionType
    {
        GoHome,
        Page,
        URL,
        OpenApp,
        MessageCenter,
        Logout
    }
}
