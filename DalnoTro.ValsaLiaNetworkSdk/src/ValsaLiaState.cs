/*
 * Pairs a coarse connection state with an optional, more specific state name that stays null when
 * not given.
 */
namespace DalnoTro.ValsaLiaNetworkSdk;

public class ValsaLiaState
{
    public enum State
    {
        Disconnected,
        Connecting,
        Connected
    }

    public ValsaLiaState(State state, string internalStateName = null)
    {
        ConnectionState = state;
        InternalStateName = internalStateName;
    }

    public State ConnectionState { get; }

    public string InternalStateName { get; }
}
