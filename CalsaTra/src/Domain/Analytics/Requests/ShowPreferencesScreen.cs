/*
 * Preferences event for showing the preferences screen; it has no label, so only category and
 * action appear.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowPreferencesScreen : AnalyticEventBase
    {
        public override string Category => "Preferences";
        public override string Action => "Show Preferences";
        public override string Label => null;
    }
}
