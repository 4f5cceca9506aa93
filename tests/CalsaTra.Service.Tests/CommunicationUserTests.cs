/*
 * Checks the user part of the service's messaging in both directions. One direction covers MFA
 * setup, onboarding and remote-settings commands and queries coming in from the app; the other
 * covers user events going out. Incoming messages go through FakeMessagingServer into listeners
 * built on NSubstitute mocks, and query answers come back through Query. Outgoing events go
 * through adapters into FakeMessagingClient, and its Sent list is checked in call order. Contract
 * and domain enums with the same member names are compared member by member.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Mfa;
using CalsaTra.Domain.User;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Communication.Onboarding;
using CalsaTra.Service.Communication.User.EventsAdapters;
using CalsaTra.Service.Communication.User.Listeners;
using CalsaTra.ServiceContracts.User.AppMessages;
using NSubstitute;
using Contract = CalsaTra.ServiceContracts;
using ContractMfaType = CalsaTra.ServiceContracts.MfaShared.MfaType;
using ContractVerificationType = CalsaTra.ServiceContracts.User.VerificationType;

namespace CalsaTra.Service.Tests
{
    public class CommunicationUserTests
    {
        [Fact]
        public async Task MfaSetupCommandsAndQueriesReachTheDomain()
        {
            var server = new FakeMessagingServer();
            var sms = Substitute.For<IMfaEnableSmsApi>();
            var totp = Substitute.For<IMfaEnableTotpApi>();
            var user = Substitute.For<IUser>();
            var verification = Substitute.For<IUserVerification>();
            // The stubs give each query a distinct answer, so a reply can only come from the
            // intended domain call.
            totp.GetTotpSecret(Arg.Any<CancellationToken>()).Returns("secret");
            // Each verify stub answers only for its own code (and, for TOTP, its own secret); a
            // listener passing different arguments would not get the expected list.
            user.VerifySms("111", Arg.Any<CancellationToken>()).Returns(new List<string> { "r1" });
            user.VerifyTotp("secret", "222", Arg.Any<CancellationToken>()).Returns(new List<string> { "r2" });
            // The verification-code query answers an int, here 60, which is checked at the end.
            verification.SendVerificationCode().Returns(60);
            // One listener serves four dependencies; each message below reaches only the
            // dependency it belongs to.
            _ = new UserMfaSetupCommandsListener(sms, totp, user, verification, Comm.MainThread, Comm.Log, server);

            await server.Command(new GetSmsCodeCmd { PhoneNumber = "+100" });
            // Sends one disable command per contract verification type. The two checks below need
            // these to map onto EmailCode and Password, one each.
            foreach (var type in Enum.GetValues<ContractVerificationType>())
                await server.Command(new DisableMfaMethodCmd { MfaType = ContractMfaType.Totp, VerificationCode = "333", VerificationType = type });

            await sms.Received(1).GetSmsCode("+100", Arg.Any<CancellationToken>());
            await user.Received(1).DisableMfaMethod(MfaType.Totp, "333", VerificationType.EmailCode, Arg.Any<CancellationToken>());
            await user.Received(1).DisableMfaMethod(MfaType.Totp, "333", VerificationType.Password, Arg.Any<CancellationToken>());
            // Queries run after the commands on the same server; the commands' handlers do not
            // affect the query stubs.
            Assert.Equal("r1", Assert.Single(await server.Query<VerifySmsQuery, List<string>>(new VerifySmsQuery { VerificationCode = "111" })));
            Assert.Equal("secret", await server.Query<GetTotpSecretQuery, string>(new GetTotpSecretQuery()));
            Assert.Equal("r2", Assert.Single(await server.Query<VerifyTotpQuery, List<string>>(new VerifyTotpQuery { TotpSecret = "secret", VerificationCode = "222" })));
            // SendVerificationCodeCmd is sent through Query because it returns a value, so the
            // listener must have registered it with the two-type Subscribe.
            Assert.Equal(60, await server.Query<SendVerificationCodeCmd, int>(new SendVerificationCodeCmd()));
        }

        [Fact]
        public async Task OnboardingAndRemoteSettingsCommandsReachTheDomain()
        {
            var server = new FakeMessagingServer();
            var events = Substitute.For<IEvents>();
            var user = Substitute.For<IUser>();
            // The onboarding listener publishes to the event bus instead of calling a domain
            // object.
            _ = new UserOnboardingCommandsListener(events, Comm.MainThread, Comm.Log, server);
            _ = new UserRemoteSettingsCommandsListener(user, Comm.MainThread, Comm.Log, server);

            await server.Command(new CompleteTosCmd { IsAgreedTo = true });
            await server.Command(new CompletePrivacyPolicyCmd { IsAgreedTo = false });
            await server.Command(new RefreshRemoteSettingsCmd());

            // Each completion is published once, carrying the agreement flag from its command,
            // with true as the second Publish argument.
            await events.Received(1).Publish(Arg.Is<TosCompletedEvent>(e => e.IsAgreedTo), true);
            await events.Received(1).Publish(Arg.Is<PrivacyPolicyCompletedEvent>(e => !e.IsAgreedTo), true);
            user.Received(1).RefreshRemoteSettings();
        }

        [Fact]
        public async Task UserEventsGoOutAsTheirMessages()
        {
            var client = new FakeMessagingClient();
            var dateTime = Substitute.For<IDateTime>();
            // The fixed clock goes into the services event, so whether a service is active is
            // judged against it.
            dateTime.Now.Returns(new DateTime(2026, 1, 1));
            // One centralized-settings event feeds two adapters: enforced two-factor auth goes out
            // as forced, and enabled auto-updates goes out as enabled.
            var settings = new UserCentralizedSettingsChangedEvent(new UserCentralizedSettings
            {
                TwoFactorAuth = new BoolSetting { IsEnforced = true },
                AutoUpdates = new BoolSetting { Enabled = true },
            }, true);

            await new MfaConfigurationChangedEventAdapter(client).Handle(new MfaConfigurationChangedEvent(
                new List<MfaConfigurationItem> { new MfaConfigurationItem { Enabled = true, Method = MfaType.Recovery } }, true));
            await new MfaForcedUserRemoteSettingChangedEventAdapter(client).Handle(settings);
            await new UpdatesUserRemoteSettingChangedEventAdapter(client).Handle(settings);
            await new MustSetupMfaEventAdapter(client).Handle(new MustSetupMfaCmd());
            await new UserInfoEmailChangedEventAdapter(client).Handle(new UserInfoEmailChangedEvent("ann@org.example"));
            // The single service expires after the clock's Now, and the message reports the VPN
            // service as active.
            await new UserServicesChangedEventAdapter(client).Handle(new UserServicesChangedEvent(
                new List<UserService> { new UserService { ExpiresAt = new DateTime(2027, 1, 1) } }, dateTime));
            // One OnboardingEventAdapter type turns both the terms request and the privacy request
            // into their own messages.
            await new OnboardingEventAdapter(client).Handle(new TosRequestedEvent());
            await new OnboardingEventAdapter(client).Handle(new PrivacyPolicyRequestedEvent());

            // Sent follows the order of the Handle calls, so index i holds the message from the
            // i-th adapter call.
            var mfa = Assert.IsType<Contract.User.ServiceMessages.MfaConfigurationChangedEvent>(client.Sent[0]);
            // The domain Recovery method comes out as the contract Recovery member, and the online
            // flag is carried through.
            Assert.Equal((ContractMfaType.Recovery, true), (Assert.Single(mfa.MfaConfigurationItems).Method, mfa.IsFetchedOnline));
            Assert.True(Assert.IsType<Contract.User.ServiceMessages.MfaForcedUserRemoteSettingChangedEvent>(client.Sent[1]).IsForced);
            Assert.True(Assert.IsType<Contract.Update.ServiceMessages.UpdatesUserRemoteSettingChangedEvent>(client.Sent[2]).AutoUpdatesEnabled);
            Assert.IsType<Contract.User.ServiceMessages.MustSetupMfaCmd>(client.Sent[3]);
            Assert.Equal("ann@org.example", Assert.IsType<Contract.User.ServiceMessages.UserInfoEmailChangedEvent>(client.Sent[4]).Email);
            Assert.True(Assert.IsType<Contract.User.ServiceMessages.UserServicesChangedEvent>(client.Sent[5]).IsVpnServiceActive);
            Assert.IsType<Contract.User.ServiceMessages.TosRequestedEvent>(client.Sent[6]);
            Assert.IsType<Contract.User.ServiceMessages.PrivacyPolicyRequestedEvent>(client.Sent[7]);
        }
    }
}
