/*
 * Holds two optional strings, SmartAccessName and SmartAccessFqdn, both null by default.
 */
namespace CalsaTra.Domain.Api.Models;

public class SmartAccessInfo
{
    public string? SmartAccessName { get; set; }
    public string? SmartAccessFqdn { get; set; }
}
