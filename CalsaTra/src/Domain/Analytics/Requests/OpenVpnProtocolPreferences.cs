/*
 * Event for opening the VPN protocol preferences; its label is null, so ToString shows only
 * category and action.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class OpenVpnProtocolPreferences : AnalyticEventBase
    {
        public override string Category => "Preferences";
        public override string Action => "Open VPN Protocol preferences";
        public override string Label => null;
    }
}
