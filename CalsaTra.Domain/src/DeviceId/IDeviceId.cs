namespace CalsaTra.Domain.DeviceId
{
    /// <summary>
    /// Gives the device identifier of this install.
    /// </summary>
    public interface IDeviceId
    {
        string Get();
    }
}
