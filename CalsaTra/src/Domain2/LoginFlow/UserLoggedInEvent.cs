/*
 * Login event; a null organization ID throws at construction, though the property stays settable
 * afterwards.
 */
using System;

namespace CalsaTra.Domain2.LoginFlow;

public class UserLoggedInEvent
{
    public UserLoggedInEvent(string organizationId, bool isLoginOnline)
    {
        OrganizationId = organizationId ?? throw new ArgumentNullException(nameof(organizationId));
        IsLoginOnline = isLoginOnline;
    }

    public string OrganizationId { get; set; }
    public bool IsLoginOnline { get; }
}
