/*
 * Holds the Guid that identifies this device.
 */
using System;

namespace CalsaTra.Domain.User.Models
{
    public class DeviceInfo
    {
        public Guid DeviceId { get; set; }
    }
}
