/*
 * A user service with its expiry and an optional ignore flag, compared by all three fields.
 */
using System;

namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// A service of the user with its expiry.
    /// </summary>
    public class UserService
    {
        public DateTime? ExpiresAt { get; set; }

        /// <summary>
        /// Nullable, so a missing flag and false are not equal.
        /// </summary>
        public bool? IgnoreExpiresAt { get; set; }

        public string ServiceIdentifier { get; set; }

        public override bool Equals(object obj)
        {
            return obj is UserService service &&
                   ExpiresAt == service.ExpiresAt &&
                   IgnoreExpiresAt == service.IgnoreExpiresAt &&
                   ServiceIdentifier == service.ServiceIdentifier;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields Equals compares, so equal services hash alike.
            return HashCode.Combine(ExpiresAt, IgnoreExpiresAt, ServiceIdentifier);
        }
    }
}
