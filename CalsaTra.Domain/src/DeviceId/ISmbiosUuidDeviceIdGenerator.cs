using System;

namespace CalsaTra.Domain.DeviceId
{
    /// <summary>
    /// Null when this source gives no identifier on the machine.
    /// </summary>
    public interface ISmbiosUuidDeviceIdGenerator
    {
        Guid? Generate();
    }
}
