/*
 * Holds an optional expiry time, a nullable IgnoreExpiresAt flag and a service identifier.
 */
using System;

namespace CalsaTra.Domain.Api.Models;

public class UserService
{
    public DateTime? ExpiresAt { get; set; }

    public bool? IgnoreExpiresAt { get; set; }

    public string? ServiceIdentifier { get; set; }
}
