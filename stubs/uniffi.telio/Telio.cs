// Stand-in for the native tunnel library (uniffi.telio.Telio): no tunnel is made; connecting and stopping raise the node events a real device would.
using System.Collections.Generic;

namespace uniffi.telio
{
    public class Telio
    {
        private readonly TelioEventCb _events;
        private readonly List<TelioNode> _exitNodes = new List<TelioNode>();

        public Telio(TelioEventCb events)
        {
            _events = events;
        }

        public void StartNamed(string privateKey, string name)
        {
        }

        public void ConnectToExitNode(string identifier, string publicKey, List<string> allowedIps, string endpoint)
        {
            var node = new TelioNode(identifier, publicKey, null, NodeState.Connecting, LinkState.Down, true, true,
                new List<string>(), allowedIps, endpoint, null, false, false, PathType.Direct);
            _exitNodes.Add(node);
            _events.Event(new Event.Node(node));
            _events.Event(new Event.Node(node with { state = NodeState.Connected, linkState = LinkState.Up }));
        }

        public void Stop()
        {
            foreach (var node in _exitNodes)
            {
                _events.Event(new Event.Node(node with { state = NodeState.Disconnected, linkState = LinkState.Down }));
            }

            _exitNodes.Clear();
        }
    }
}
