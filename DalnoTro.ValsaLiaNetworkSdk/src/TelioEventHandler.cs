/*
 * Receives events from the telio library through its callback interface, logs each one at debug
 * level, and converts node, relay and error events into this SDK's own records. Each converted
 * record goes to its matching settable delegate within the same Event call. Every delegate starts
 * as a no-op, so an unassigned one drops the event.
 */
using System;
using uniffi.telio;

namespace DalnoTro.ValsaLiaNetworkSdk
{
    internal class TelioEventHandler : TelioEventCb
    {
        public void Event(Event payload)
        {
            OnLogAction(TelioLogLevel.Debug, $"OnEvent: {payload}");

            // Event kinds other than node, relay and error match no case and are only logged.
            switch (payload)
            {
                case Event.Node nodeEvent:
                {
                    // The node state's enum name is lowercased, while path and link state keep
                    // their enum casing. A missing endpoint, hostname or nickname becomes an empty
                    // string, and both address lists are copied into arrays.
                    var telioNodeEvent = new TelioNodeEvent(
                        nodeEvent.body.publicKey,
                        nodeEvent.body.state.ToString().ToLower(),
                        nodeEvent.body.isExit,
                        nodeEvent.body.isVpn,
                        nodeEvent.body.identifier,
                        nodeEvent.body.allowedIps.ToArray(),
                        nodeEvent.body.endpoint ?? string.Empty,
                        nodeEvent.body.hostname ?? string.Empty,
                        nodeEvent.body.path.ToString(),
                        nodeEvent.body.allowIncomingConnections,
                        nodeEvent.body.allowPeerSendFiles,
                        nodeEvent.body.linkState.ToString(),
                        nodeEvent.body.nickname ?? string.Empty,
                        nodeEvent.body.ipAddresses.ToArray());

                    OnEventAction(telioNodeEvent);
                    break;
                }

                case Event.Relay relayEvent:
                {
                    // The connection state is lowercased the same way as the node state, and the
                    // weight is cast to int.
                    var telioRelayEvent = new TelioRelayEvent(
                        relayEvent.body.regionCode,
                        relayEvent.body.name,
                        relayEvent.body.hostname,
                        relayEvent.body.ipv4,
                        relayEvent.body.relayPort,
                        relayEvent.body.stunPort,
                        relayEvent.body.stunPlaintextPort,
                        relayEvent.body.publicKey,
                        (int)relayEvent.body.weight,
                        relayEvent.body.connState.ToString().ToLower(),
                        relayEvent.body.usePlainText);

                    OnRelayAction(telioRelayEvent);
                    break;
                }

                case Event.Error errorEvent:
                {
                    var telioErrorEvent =
                        new TelioErrorEvent(errorEvent.body.level, errorEvent.body.msg,
                            errorEvent.body.code.ToString());

                    OnErrorAction(telioErrorEvent);
                    break;
                }
            }
        }

        /// <summary>
        /// The no-op defaults let Event run before any handler is assigned.
        /// </summary>
        public Action<TelioLogLevel, string> OnLogAction { get; set; } = (_, _) => { };

        public Action<TelioNodeEvent> OnEventAction { get; set; } = _ => { };

        public Action<TelioRelayEvent> OnRelayAction { get; set; } = _ => { };

        public Action<TelioErrorEvent> OnErrorAction { get; set; } = _ => { };
    }
}
