/*
 * Event for opening the auto-connect preferences; its label is null, so ToString shows only
 * category and action.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class OpenAutoConnectPreferences : AnalyticEventBase
    {
        public override string Category => "Preferences";
        public override string Action => "Open Auto-connect preferences";
        public override string Label => null;
    }
}
