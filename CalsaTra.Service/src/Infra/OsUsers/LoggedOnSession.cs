using CalsaTra.Service.Infra.SharedNativeMethods;

namespace CalsaTra.Service.Infra.OsUsers
{
    /// <summary>
    /// This is a snapshot of one user session. It is active only when the session state is active
    /// rather than disconnected.
    /// </summary>
    public class LoggedOnSession
    {
        public LoggedOnSession(uint sessionId, NativeMethods.WtsProtocolType type, string connectedUserName, bool isActive)
        {
            Id = sessionId;
            Type = type;
            ConnectedUserName = connectedUserName;
            IsActive = isActive;
        }

        public uint Id { get; }

        public NativeMethods.WtsProtocolType Type { get; }

        public string ConnectedUserName { get; }

        public bool IsActive { get; }
    }
}
