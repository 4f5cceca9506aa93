/*
 * Checks organization IDs against a pattern of one or more ASCII letters, digits, dots,
 * underscores or hyphens; an empty string fails, e.g. "acme-1.x" passes.
 */
using System.Text.RegularExpressions;

namespace CalsaTra.Domain.Organizations
{
    public class OrgIdValidation : IOrgIdValidation
    {
        public int MaxLength => 40;

        private readonly Regex _regex = new Regex(@"^([a-zA-Z0-9._-])+$", RegexOptions.Compiled);

        public bool DoesMatchPattern(string orgId)
        {
            return _regex.IsMatch(orgId);
        }
    }
}
