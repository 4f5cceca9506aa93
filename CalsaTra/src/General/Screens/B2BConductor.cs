/*
 * Conductor over B2BScreen items that shares the screens' plumbing through a B2BScreensHelper.
 * When its view is attached, the view is registered as an event listener and given the logger.
 * Activation and deactivation are logged before the base lifecycle runs.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using ILog = CalsaTra.Common.Domain.Log.ILog;
using CalsaTra.General.Helpers;

namespace CalsaTra.General.Screens
{
    public class B2BConductor : Conductor<B2BScreen>
    {
        private readonly B2BScreensHelper _screensHelper;

        protected readonly IEvents Events;
        protected readonly ILog Log;

        protected B2BConductor(IEvents events, ILog log)
        {
            Events = events;
            Log = log;
            _screensHelper = new B2BScreensHelper(events, log);
        }

        /// <summary>
        /// Target of the ActionMessage built by Message.Parse; hands the created message and the
        /// event args to the helper.
        /// </summary>
        public void PublishMessage(object message, RoutedEventArgs e) => _screensHelper.PublishMessage(message, e);

        /// <summary>
        /// Does nothing when no item is active.
        /// </summary>
        public void HideSingleControlError() => ActiveItem?.HideSingleControlError();

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            _screensHelper.RegisterViewAsListener(view);
            _screensHelper.SetLoggerToView(view);
        }

        /// <summary>
        /// Logging happens before base activation, so this entry precedes anything logged while the
        /// active item activates.
        /// </summary>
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
