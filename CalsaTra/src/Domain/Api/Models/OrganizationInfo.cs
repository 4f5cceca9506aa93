/*
 * Holds one optional organization identifier, null until set.
 */
namespace CalsaTra.Domain.Api.Models;

public class OrganizationInfo
{
    public string? OrganizationId { get; set; }
}
