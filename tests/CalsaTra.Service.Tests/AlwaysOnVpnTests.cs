/*
 * Drives the always-on VPN feature through the service's real container, with the clock, timer,
 * firewall and OS user sessions swapped for fakes. The helper class exposes the temporary-off
 * component and the always-on setting listener. It moves fake time by adding the timer's due
 * interval to the clock before firing the timer. Tests turn always-on on, ask for temporary offs,
 * and read the fake firewall's block state and the timer's due interval to see whether an off was
 * granted or a deny is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.AlwaysOnVpn;
using CalsaTra.Domain.Settings.AlwaysOnVpn;
using CalsaTra.Domain.Timer;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Service.Domain.Firewall;
using CalsaTra.Service.Domain.OsUsers;
using DalnoTro.Utils;
using NSubstitute;
using DomainAlwaysOnVpn = CalsaTra.Domain.AlwaysOnVpn.AlwaysOnVpn;

namespace CalsaTra.Service.Tests
{
    public class AlwaysOnVpnTests
    {
        /// <summary>
        /// The service's container as Program builds it; only the clock, the timer, the OS firewall and the
        /// OS user sessions are replaced, so the program's own delays run without real waiting.
        /// </summary>
        private sealed class AlwaysOnVpnService : IDisposable
        {
            private readonly ServiceContainer _service;
            private readonly Clock _clock = new Clock();

            public AlwaysOnVpnService()
            {
                _service = new ServiceContainer(builder =>
                {
                    // Property initializers run before this constructor body, so Timer, Firewall
                    // and OsUsers already exist when the callback registers them.
                    builder.RegisterInstance(_clock).As<IDateTime>();
                    builder.RegisterInstance(Timer).As<ITimer>();
                    builder.RegisterInstance(Firewall).As<Firewall.IFirewallAdapter>();
                    builder.RegisterInstance(OsUsers).As<IOsUsersLogin>();
                });

                TemporaryOff = _service.Container.Resolve<IAlwaysOnVpnTemporaryOff>();
                // The same temporary-off object also listens to VPN state and user repository
                // ready events; these casts throw if it does not.
                Vpn = (IListen<VpnStateChangedEvent>)TemporaryOff;
                Login = (IListen<UserRepositoryReadyEvent>)TemporaryOff;
                // Several listeners take the always-on changed event; only the one of the domain
                // AlwaysOnVpn type is picked, and Single fails unless there is exactly one.
                Setting = _service.Container.Resolve<IEnumerable<IListen<AlwaysOnVpnEnabledChangedEvent>>>().OfType<DomainAlwaysOnVpn>().Single();
                // Raises the substitute's first-login event, so the program sees a logged-in OS
                // user before any test step.
                OsUsers.FirstUserLoggedIn += Raise.Event();
            }

            public ManualTimer Timer { get; } = new ManualTimer();
            public FakeFirewall Firewall { get; } = new FakeFirewall();
            public IOsUsersLogin OsUsers { get; } = Substitute.For<IOsUsersLogin>();
            public IAlwaysOnVpnTemporaryOff TemporaryOff { get; }
            public IListen<VpnStateChangedEvent> Vpn { get; }
            public IListen<UserRepositoryReadyEvent> Login { get; }
            public IListen<AlwaysOnVpnEnabledChangedEvent> Setting { get; }

            public Task SetAlwaysOn(bool isOn) => Setting.Handle(new AlwaysOnVpnEnabledChangedEvent(isOn, false, true));

            /// <summary>
            /// Lets the scheduled time pass on the clock, then fires the timer.
            /// </summary>
            public void Elapse()
            {
                // Value throws when nothing is scheduled, so this may only be called while a timer
                // is due.
                _clock.Now += Timer.Due!.Value;
                Timer.Fire();
            }

            /// <summary>
            /// Asks for a temporary off and tells whether it lifted the block.
            /// </summary>
            public async Task<bool> TemporaryOffLifts()
            {
                await TemporaryOff.Start();
                return !Firewall.Blocked;
            }

            /// <summary>
            /// Runs whole temporary-off periods: each is asked for, then its time passes; a deny that follows
            /// is left running after the last one.
            /// </summary>
            public async Task RunTemporaryOffs(int count)
            {
                // Trace for a count of 3: each off lifts the block and its three minutes elapse.
                // The zero-length denies after the first two schedule nothing, so the Due check
                // skips them, and the one-minute deny after the third stays running.
                for (var i = 1; i <= count; i++)
                {
                    Assert.True(await TemporaryOffLifts());
                    Elapse();
                    // A deny between periods is elapsed so the next request can lift the block;
                    // after the last period it is left for the caller to inspect.
                    if (i < count && Timer.Due.HasValue)
                        Elapse();
                }
            }

            public void Dispose() => _service.Dispose();
        }

        private sealed class FakeFirewall : Firewall.IFirewallAdapter
        {
            public bool Blocked { get; private set; }
            /// <summary>
            /// Ignores the LAN flag; only whether traffic is blocked matters to these tests.
            /// </summary>
            public void BlockNonVpnTraffic(bool isLanAccessEnabled) => Blocked = true;
            public void StopBlockingTraffic() => Blocked = false;
        }

        [Fact]
        public async Task AlwaysOnBlocksNonVpnTrafficAndATemporaryOffLiftsItForThreeMinutes()
        {
            using var service = new AlwaysOnVpnService();
            await service.SetAlwaysOn(true);
            Assert.True(service.Firewall.Blocked);

            Assert.True(await service.TemporaryOffLifts());
            // A granted off schedules its own end three minutes ahead.
            Assert.Equal(TimeSpan.FromMinutes(3), service.Timer.Due);

            service.Elapse();
            Assert.True(service.Firewall.Blocked);
        }

        /// <summary>
        /// The program's deny intervals: 0, 0, 1 min, 10 min, 30 min, 1 h, 3 h, the last one kept.
        /// </summary>
        [Theory]
        [InlineData(2, 0)]
        [InlineData(3, 1)]
        [InlineData(9, 180)]
        public async Task AfterTheNthTemporaryOffANewOneIsDeniedForTheNextInterval(int temporaryOffs, int deniedMinutes)
        {
            using var service = new AlwaysOnVpnService();
            await service.SetAlwaysOn(true);

            // With nine offs, the seven-step list is used up after the seventh, so the eighth and
            // ninth keep the last step of 180 minutes, matching the last row.
            await service.RunTemporaryOffs(temporaryOffs);

            Assert.True(service.Firewall.Blocked);
            if (deniedMinutes == 0)
            {
                Assert.Null(service.Timer.Due);
                Assert.True(await service.TemporaryOffLifts());
                return;
            }

            Assert.Equal(TimeSpan.FromMinutes(deniedMinutes), service.Timer.Due);
            Assert.False(await service.TemporaryOffLifts());
            // A refused request leaves the running deny's due interval unchanged.
            Assert.Equal(TimeSpan.FromMinutes(deniedMinutes), service.Timer.Due);

            service.Elapse();
            Assert.True(await service.TemporaryOffLifts());
        }

        /// <summary>
        /// Each event is paired with whether it is expected to end a running deny: a connected VPN
        /// or a repository ready event with true does, and their counterparts do not.
        /// </summary>
        public static TheoryData<object, bool> DenyResets => new TheoryData<object, bool>
        {
            { new VpnStateChangedEvent(VpnState.Connected, Option<ConnectionAttemptInfo>.None), true },
            { new VpnStateChangedEvent(VpnState.Disconnected, Option<ConnectionAttemptInfo>.None), false },
            { new UserRepositoryReadyEvent(true), true },
            { new UserRepositoryReadyEvent(false), false },
        };

        [Theory]
        [MemberData(nameof(DenyResets))]
        public async Task AVpnConnectionOrAnOnlineLoginEndsTheDenyAndStartsTheIntervalsOver(object e, bool resets)
        {
            using var service = new AlwaysOnVpnService();
            await service.SetAlwaysOn(true);
            await service.RunTemporaryOffs(3);

            await (e is VpnStateChangedEvent vpnState ? service.Vpn.Handle(vpnState) : service.Login.Handle((UserRepositoryReadyEvent)e));

            Assert.Equal(resets, await service.TemporaryOffLifts());
            if (resets)
            {
                service.Elapse();
                // After a reset, the next off is followed by no deny, just as after the first off,
                // whose interval is zero.
                Assert.Null(service.Timer.Due);
            }
        }

        [Fact]
        public async Task TurningAlwaysOnOffEndsARunningTemporaryOffAndRefusesNewOnes()
        {
            using var service = new AlwaysOnVpnService();
            await service.SetAlwaysOn(true);
            Assert.True(await service.TemporaryOffLifts());

            await service.SetAlwaysOn(false);
            // Turning always-on off cancels the timer of the running off.
            Assert.Null(service.Timer.Due);

            await service.TemporaryOff.Start();
            // While always-on is off, a request schedules nothing and the firewall stays open.
            Assert.Null(service.Timer.Due);
            Assert.False(service.Firewall.Blocked);
        }
    }
}
