/*
 * Names the feature toggles the application can check; None, the first member, is the enum's
 * default value 0.
 */
namespace CalsaTra.Common.Domain.FeatureFlags
{ 
	public enum FeatureFlag
	{
		None,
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
