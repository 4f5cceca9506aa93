/*
 * Base for multi-factor screens: each subclass names its screen type and the analytics event that
 * marks the screen as shown, and activation logs that event before the base activation runs.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.General.Screens;

namespace CalsaTra.Mfa;

public abstract class B2BMfaScreen : B2BScreen
{
    public virtual bool CanGoBack => true;
    public abstract MfaScreenType MfaScreenType { get; }
    protected abstract AnalyticEventBase ShowWindowAnalyticsEvent { get; }

    protected B2BMfaScreen(IEvents events, ILog log, IAnalytics analytics) : base(events, log, analytics)
    {
    }

    protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
    {
        // Logged on every activation, so each return to the screen records another show event.
        Analytics.Log(ShowWindowAnalyticsEvent);
        await base.OnActivateAsync(cancellationToken);
    }
}
