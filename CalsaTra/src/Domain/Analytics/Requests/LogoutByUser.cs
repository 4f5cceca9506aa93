/*
 * Account event for a logout started by the user; every text is fixed, so instances hold no state.
 */
using System;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class LogoutByUser : AnalyticEventBase
    {
        public override string Category => "Account";
        public override string Action => "Log out";
        public override string Label => "Logout initiated by user";
    }
}
