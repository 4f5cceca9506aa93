/*
 * Event type with no data; only its type carries meaning to listeners.
 */
namespace CalsaTra.Domain2.Gateways;

public class InitialGatewaysLoadFailedEvent
{
}
