/*
 * Round-trips service contract messages through System.Text.Json and checks that optional values,
 * nested options, wrapped forceable settings and connection attempts come back usable. Each test
 * builds a message, passes it through RoundTrip and compares what comes back with what was sent.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using CalsaTra.ServiceContracts.Gateways;
using CalsaTra.ServiceContracts.Serialization;
using CalsaTra.ServiceContracts.Settings;
using CalsaTra.ServiceContracts.Settings.ServiceMessages;
using CalsaTra.ServiceContracts.Vpn.Models;
using DalnoTro.Utils;

namespace CalsaTra.ServiceContracts.Tests;

public class ContractsSerializationTests
{
    /// <summary>
    /// Serializes with default options and deserializes to the same declared type, so the round
    /// trip works only with whatever serialization support the contract types carry themselves.
    /// </summary>
    private static T RoundTrip<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value));

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, false)]
    public void Option_survives_the_json_round_trip(bool hasValue, bool value)
    {
        // Covers None and Some(false), so a present value that equals the default must not
        // collapse into None.
        var option = hasValue ? Option<bool>.Some(value) : Option<bool>.None;
        var message = new IsKillSwitchEnabledChangedEvent { NewValue = option, IsForced = true };

        var received = RoundTrip(message);

        // NewValue is converted back with ConvertToOption before it is compared with the Option it
        // was given.
        Assert.Equal(option, received.NewValue.ConvertToOption());
        Assert.True(received.IsForced);
    }

    [Fact]
    public void Nested_option_keeps_none_apart_from_cleared()
    {
        var gateway = new Gateway { Identifier = "de-1", CountryCode = Option<string>.Some("DE") };
        // Builds three outer states: Some(Some(gateway)), Some(None) and None. The middle one must
        // come back as a present outer value holding an absent inner one, not fold into None.
        var set = RoundTrip(gateway.ToSerializableOption().ToSerializableOption());
        var cleared = RoundTrip(SerializableOption<Gateway>.None.ToSerializableOption());
        var none = RoundTrip(SerializableOption<SerializableOption<Gateway>>.None);

        Assert.Equal("DE", set.Value.Value.CountryCode.ConvertToOption().Value);
        Assert.True(cleared.HasValue);
        Assert.False(cleared.Value.HasValue);
        Assert.False(none.HasValue);
    }

    [Fact]
    public void Wrapped_setting_unwraps_only_to_its_own_type()
    {
        var sent = new NotAcknowledgedForceableSettingsChangedEvent
        {
            NotAcknowledgedEvents = new[]
            {
                ForceableSettingWrapper.Wrap(new AlwaysOnVpnEnabledChangedEvent { NewValue = Option<bool>.Some(false), IsForced = true })
            }
        };

        var wrapped = RoundTrip(sent).NotAcknowledgedEvents[0];
        var setting = ForceableSettingWrapper.Unwrap<AlwaysOnVpnEnabledChangedEvent>(wrapped);

        Assert.Equal(Option<bool>.Some(false), setting.NewValue.ConvertToOption());
        Assert.True(setting.IsForced);
        // Unwrap checks the wrapped event's type, so asking for another event type throws
        // InvalidOperationException instead of returning a default.
        Assert.Throws<InvalidOperationException>(() => ForceableSettingWrapper.Unwrap<LanAccessSettingChangedEvent>(wrapped));
    }

    [Fact]
    public void Attempt_known_only_by_its_gateway_goes_into_a_set()
    {
        // Only GatewayId and ConnectAttemptId are set. Add returning true shows the type can be
        // hashed when its other members keep their default values.
        var attempt = new ConnectionAttemptInfo { GatewayId = "de-1", ConnectAttemptId = 1 };

        Assert.True(new HashSet<ConnectionAttemptInfo>().Add(attempt));
    }
}
