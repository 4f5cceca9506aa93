/*
 * Turns a byte array into protected bytes through one synchronous call.
 */
namespace CalsaTra.Domain2.DataProtect
{
    public interface IDataProtect
    {
        byte[] Protect(byte[] data);
    }
}
