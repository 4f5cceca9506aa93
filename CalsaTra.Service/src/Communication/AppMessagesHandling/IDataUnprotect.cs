namespace CalsaTra.Service.Communication.AppMessagesHandling
{
    /// <summary>
    /// Reverses the app's protection of a secret so the service can store it.
    /// </summary>
    public interface IDataUnprotect
    {
        /// <summary>
        /// Get unprotected data from protected byte array
        /// </summary>
        /// <returns>Unprotected data as byte[]</returns>
        byte[] Unprotect(byte[] protectedBytes);
    }
}
