/*
 * Flags take implicit values in declaration order after None = 0: the first hash-named member is
 * 1, and TermsOfServicePopup is 5. Inserting or reordering members shifts every later number, and
 * that changes any stored or sent integer value.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.FeatureFlags
{
    /// <summary>
    /// Feature flags with their values as string hashes.
    /// </summary>
    public enum FeatureFlag
    {
        None = 0,
        F6R9T2JW8M3C1P7B,
        E2M6G9S4B1Y7Q3X5N,
        F8J1L5P7Z2K4W9T6R,
        GD4ZHMT4PP741GFM,
        TermsOfServicePopup,
        NcpValsaLia,
        ShowNewMeshnetFeatures,
        ShowNewApplicationUi,
        ShowScannerInNewApplicationUi,
        ProfiledThreatProtection,
        DspFirewallPrecheck,
        PlanEditing,
        SupportLevelBasedOnVersion,
        TosUpdated,
        ValidateCredentialsFirstOnLogin,
        NoInternetReminder,
        DeprecateSms2fa
    }
}
