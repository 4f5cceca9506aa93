/*
 * Pairs a T with optional relative and local-time expiry; Data starts as a fresh T.
 */
using System;

namespace CalsaTra.Domain.Api.Models;

public class Expiring<T> where T : new()
{
    public TimeSpan? ExpiresIn { get; set; }
    public DateTime? LocalExpiresAt { get; set; }
    public T Data { get; set; } = new();
}
