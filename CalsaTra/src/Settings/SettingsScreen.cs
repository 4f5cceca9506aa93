/*
 * Base for settings tabs: adds an IsVisible flag, true by default and changeable only by
 * subclasses, on top of the shared screen base.
 */
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.General.Screens;

namespace CalsaTra.Settings
{
    public class SettingsScreen : B2BScreen
    {
        bool _isVisible = true;

        protected SettingsScreen(IEvents events, ILog log, IAnalytics analytics) : base(events, log, analytics)
        {
        }

        public bool IsVisible
        {
            get => _isVisible;
            protected set => Set(ref _isVisible, value);
        }
    }
}
