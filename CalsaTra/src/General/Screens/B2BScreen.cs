/*
 * Base screen with validation that uses the same helper wiring as B2BConductor. Its attached view
 * listens for events and receives the logger. Activation and deactivation are logged ahead of the
 * base handling. Subclasses also get an IAnalytics instance.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.General.Helpers;

namespace CalsaTra.General.Screens
{
    public class B2BScreen : ScreenWithValidation
    {
        private readonly B2BScreensHelper _screensHelper;

        protected readonly IEvents Events;
        protected readonly ILog Log;
        protected readonly IAnalytics Analytics;

        /// <summary>
        /// Protected, so only derived screens construct it, passing the shared services.
        /// </summary>
        protected B2BScreen(IEvents events, ILog log, IAnalytics analytics)
        {
            Events = events;
            Log = log;
            Analytics = analytics;
            _screensHelper = new B2BScreensHelper(events, log);
        }

        /// <summary>
        /// Receives the ActionMessage from Message attachments in this screen's view and forwards
        /// it to the helper.
        /// </summary>
        public void PublishMessage(object message, RoutedEventArgs e) => _screensHelper.PublishMessage(message, e);

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Runs after base attachment, so the view already belongs to this screen when it is
            // registered.
            _screensHelper.RegisterViewAsListener(view);
            _screensHelper.SetLoggerToView(view);
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            _screensHelper.LogViewModelActivated();

            await base.OnActivateAsync(cancellationToken);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            _screensHelper.LogViewModelDeactivated();

            await base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
