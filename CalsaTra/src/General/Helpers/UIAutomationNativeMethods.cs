using System.Runtime.InteropServices;
using System.Windows.Automation.Provider;

namespace CalsaTra.General.Helpers
{
    /// <summary>
    /// UI Automation calls WPF does not expose (UIAutomationCore.dll, Windows only).
    /// </summary>
    public static class UIAutomationNativeMethods
    {
        public enum NotificationKind
        {
            NotificationKind_ActionCompleted = 2
        }

        public enum NotificationProcessing
        {
            NotificationProcessing_ImportantAll = 0,
            NotificationProcessing_All = 2
        }

        /// <summary>
        /// Asks screen readers to announce displayString; returns an HRESULT.
        /// </summary>
        [DllImport("UIAutomationCore.dll", CharSet = CharSet.Unicode)]
        public static extern int UiaRaiseNotificationEvent(
            [MarshalAs(UnmanagedType.Interface)] IRawElementProviderSimple provider,
            NotificationKind notificationKind,
            NotificationProcessing notificationProcessing,
            string displayString,
            string activityId);
    }
}
