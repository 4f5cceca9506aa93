/*
 * Organization ID checks: a maximum length and a pattern match.
 */
namespace CalsaTra.Domain2.LoginFlow.Organization
{
    public interface IOrgIdValidation
    {
        int MaxLength { get; }

        bool DoesMatchPattern(string orgId);
    }
}
