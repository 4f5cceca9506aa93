/*
 * Validates org IDs as one or more ASCII letters, digits, dots, underscores or hyphens, so an
 * empty string fails. The 40-character MaxLength is a separate limit that DoesMatchPattern does
 * not apply.
 */
using System.Text.RegularExpressions;

namespace CalsaTra.Domain2.LoginFlow.Organization;

public class OrgIdValidation : IOrgIdValidation
{
    private readonly Regex _regex = new Regex(@"^([a-zA-Z0-9._-])+$", RegexOptions.Compiled);
    
    public int MaxLength => 40;
    public bool DoesMatchPattern(string orgId)
    {
        return _regex.IsMatch(orgId);
    }
}
