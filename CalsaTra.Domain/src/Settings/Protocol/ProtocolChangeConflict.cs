namespace CalsaTra.Domain.Settings.Protocol
{
    /// <summary>
    /// What a protocol change would do to the current connection.
    /// </summary>
    public enum ProtocolChangeConflict
    {
        None,
        CurrentlyConnected,
        NoProtocolOnCurrentlyConnected,
    }
}
