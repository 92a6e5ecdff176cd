/*
 * Platform hooks for closing the Android app and opening the message center.
 */
namespace TorvaNia.Base.Services
{
    public interface IAndroidMethods
    {
        void CloseApp();
    }

    public interface IMessageCenter
    {
        void OpenMessageCenter();
    }
}
