/*
 * Event for opening the general preferences; its label is null, so ToString shows only category
 * and action.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class OpenGeneralPreferences : AnalyticEventBase
    {
        public override string Category => "Preferences";
        public override string Action => "Open General preferences";
        public override string Label => null;
    }
}
