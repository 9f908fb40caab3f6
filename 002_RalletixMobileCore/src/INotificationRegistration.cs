namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Platform push-notification contract: registration, deregistration, marking read overall or
    /// per group, and badge reset.
    /// </summary>
    public interface INotificationRegistration
    {
        void Register();

        void Deregister();

        void ReadAll();

        void ReadAllInGroup(string groupId);

        void ResetBadgeCount();
    }
}
