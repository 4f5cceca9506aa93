/*
 * Immutable record pairing an Ssid string with an IsRemote flag, compared by value.
 */
namespace CalsaTra.Settings;

public sealed record TrustedWiFiEntry(string Ssid, bool IsRemote);
