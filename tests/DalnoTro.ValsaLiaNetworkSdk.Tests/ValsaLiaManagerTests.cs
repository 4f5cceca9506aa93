/*
 * Exercises the ValsaLia manager directly. A connect followed by a disconnect must pass through
 * Connecting, Connected and Disconnected, with the connection's tag on every event. Generated keys
 * must form a matching X25519 pair.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Org.BouncyCastle.Crypto.Parameters;

namespace DalnoTro.ValsaLiaNetworkSdk.Tests;

public class ValsaLiaManagerTests
{
    [Fact]
    public void ConnectEndsConnectedAndDisconnectEndsDisconnected()
    {
        var manager = new ValsaLiaManager<string>("CalsaTra-ValsaLia", null, null, TimeSpan.FromSeconds(7), false);
        var states = new List<(ValsaLiaState.State, string)>();
        manager.VpnStateChanged += (_, e) => states.Add((e.state.ConnectionState, e.tag.Value));
        var (clientPrivateKey, clientPublicKey) = manager.GenerateKeys();

        // The peer's public key comes from a second GenerateKeys call. The tag "attempt" is what
        // every state event must carry back.
        manager.Connect(new ValsaLiaConnectionConfig<string>("192.0.2.1", manager.GenerateKeys().publicKey,
            clientPrivateKey, clientPublicKey, "attempt", default, default, default,
            Array.Empty<(IPAddress, byte)>(), SplitTunnelMode.Default));
        // Checked straight after Connect returns, so the test expects the state to be Connected
        // without waiting.
        Assert.Equal(ValsaLiaState.State.Connected, manager.GetCurrentConnection().Item1.ConnectionState);

        manager.Disconnect();
        Assert.Equal(ValsaLiaState.State.Disconnected, manager.GetCurrentConnection().Item1.ConnectionState);
        Assert.Equal(
            new[] { (ValsaLiaState.State.Connecting, "attempt"), (ValsaLiaState.State.Connected, "attempt"), (ValsaLiaState.State.Disconnected, "attempt") },
            states);
    }

    [Fact]
    public void GenerateKeysGivesMatchingX25519Pair()
    {
        var (privateKey, publicKey) = new ValsaLiaManager<string>("CalsaTra-ValsaLia", null, null, null, false).GenerateKeys();

        // Rebuilds the public key from the base64 private key with BouncyCastle and requires the
        // same base64 text that GenerateKeys returned.
        var derived = new X25519PrivateKeyParameters(Convert.FromBase64String(privateKey)).GeneratePublicKey().GetEncoded();
        Assert.Equal(publicKey, Convert.ToBase64String(derived));
    }
}
