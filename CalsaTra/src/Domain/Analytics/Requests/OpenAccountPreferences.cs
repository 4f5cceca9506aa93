/*
 * Event for opening the account preferences; its label is null, so ToString shows only category
 * and action.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class OpenAccountPreferences : AnalyticEventBase
    {
        public override string Category => "Preferences";
        public override string Action => "Open Account preferences";
        public override string Label => null;
    }
}
