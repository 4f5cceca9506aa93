/*
 * Contract that records whether the user agreed to the terms and to the privacy policy.
 */
namespace CalsaTra.Domain2.User
{
    public interface IOnboarding
    {
        void CompleteTos(bool isAgreedTo);
        void CompletePrivacyPolicy(bool isAgreedTo);
    }
}
