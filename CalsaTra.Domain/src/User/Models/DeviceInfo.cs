/*
 * Holds the device identifier as a Guid that can be set after construction.
 */
using System;

namespace CalsaTra.Domain.User.Models
{
    public class DeviceInfo
    {
        public Guid DeviceId { get; set; }
    }
}
