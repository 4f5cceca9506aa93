/*
 * Holds optional identifier and email strings and a ShowTos flag, false by default.
 */
namespace CalsaTra.Domain.Api.Models;

public class UserInfo
{
    public string? Identifier { get; set; }
    public string? Email { get; set; }
    public bool ShowTos { get; set; }
}
