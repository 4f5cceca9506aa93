namespace CalsaTra.Domain.DeviceId
{
    public interface IDeviceId
    {
        string Get();
    }
}
