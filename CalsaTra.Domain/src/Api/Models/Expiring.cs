/*
 * Wraps Data with its relative ExpiresIn and absolute LocalExpiresAt; Data defaults to new T().
 */
using System;

namespace CalsaTra.Domain.Api.Models
{
    public class Expiring<T> where T : new()
    {
        public TimeSpan? ExpiresIn { get; set; }

        public DateTime? LocalExpiresAt { get; set; }

        public T Data { get; set; } = new T();
    }
}
