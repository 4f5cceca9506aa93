/*
 * Organization ID checks: a maximum length and a pattern match.
 */
namespace CalsaTra.Domain.Organizations
{
    public interface IOrgIdValidation
    {
        int MaxLength { get; }
        bool DoesMatchPattern(string orgId);
    }
}
