using System.Dynamic;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.General.Screens;
using CalsaTra.Resources;

namespace CalsaTra.Loading
{
    /// <summary>
    /// Window shown from start-up until the service has told the app which window comes next.
    /// </summary>
    public class LoadingViewModel : B2BScreen, IOnlyOneActiveWindow
    {
        public LoadingViewModel(IEvents events, ILog log, IAnalytics analytics) : base(events, log, analytics)
        {
            DisplayName = Texts.AccessibilityLoading;
        }

        public OnlyOneActiveWindowType Type => OnlyOneActiveWindowType.Loading;

        /// <summary>
        /// Closing an inactive screen is skipped, and a completed task is returned.
        /// </summary>
        public Task ForceClose() => !IsActive ? Task.CompletedTask : TryCloseAsync();

        public Task<ExpandoObject?> GetInitialWindowSettings() => Task.FromResult<ExpandoObject?>(null);
    }
}
