/*
 * Records opening the list of two-factor methods; it has no label, so ToString gives only category
 * and action.
 */
using System;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Domain.Analytics.Requests
{
    public class ShowMfaMethodsSelectScreen : AnalyticEventBase
    {
        public override string Category => "2FA";
        public override string Action => "Open 2FA methods list";
        public override string Label => null;
    }
}
