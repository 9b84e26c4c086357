/*
 * Groups constant key strings for local storage entries, covering payment method, push
 * notifications and dark mode, under one nested class.
 */
namespace MelbeVio.Client
{
    public static class Constants
    {
        public static class LocalStorage
        {
            /// <summary>
            /// Each key's text matches its field name, but renaming a field alone leaves the stored
            /// key unchanged.
            /// </summary>
            public const string LastSelectedPaymentMethod = "LastSelectedPaymentMethod";
            public const string PushNotificationsEnabled = "PushNotificationsEnabled";
            public const string PushNotificationsApproval = "PushNotificationsApproval";
            public const string PushNotificationCount = "PushNotificationCount";
            public const string DarkMode = "DarkMode";
        }
    }
}
