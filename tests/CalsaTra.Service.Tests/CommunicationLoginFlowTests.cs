/*
 * Checks the login-flow part of the service's messaging in both directions. Incoming app commands
 * and queries go through FakeMessagingServer into listeners, and the results are verified on
 * NSubstitute mocks of the domain. Contract and domain enums are matched by member name. Outgoing
 * domain events go through adapters into FakeMessagingClient, and its Sent list is inspected in
 * call order. The enum loops cover every member, so a member added on one side without a
 * same-named member on the other makes Enum.Parse or a name comparison fail.
 */
using System;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Domain.AlwaysOnVpn.Events;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Domain.Organizations;
using CalsaTra.Domain.User;
using CalsaTra.Infrastructure.User;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.Service.Communication.LoginFlow.EventsAdapters;
using CalsaTra.Service.Communication.LoginFlow.Listeners;
using CalsaTra.ServiceContracts.DeviceSecurityPosture.AppMessages;
using CalsaTra.ServiceContracts.LoginFlow.AppMessages;
using NSubstitute;
using Contract = CalsaTra.ServiceContracts;
using DomainEvents = CalsaTra.Domain.User.Events;

namespace CalsaTra.Service.Tests
{
    public class CommunicationLoginFlowTests
    {
        /// <summary>
        /// The password arrives protected and reaches the domain unprotected; the enums arrive under the
        /// contract names and reach the domain under the same names.
        /// </summary>
        [Fact]
        public async Task LoginCommandsReachTheUser()
        {
            var server = new FakeMessagingServer();
            var user = Substitute.For<IUser>();
            var exchangeToken = Substitute.For<IOAuthExchangeTokenSetter>();
            var unprotect = Substitute.For<IDataUnprotect>();
            // The unprotect stub reverses the bytes. The command therefore carries the expected
            // password spelled backwards, and getting the right text at the domain shows the
            // listener ran the bytes through Unprotect.
            unprotect.Unprotect(Arg.Any<byte[]>()).Returns(c => ((byte[])c[0]).Reverse().ToArray());
            string password = null;
            // Arg.Do captures the SecureString at call time, and NetworkCredential reads its plain
            // text. The stub matches only the organisation and user name that the command carries.
            user.Login("org", "ann", Arg.Do<SecureString>(s => password = new NetworkCredential("", s).Password), Arg.Any<CancellationToken>()).Returns(Task.CompletedTask);
            _ = new UserLoginCommandsListener(user, exchangeToken, Comm.MainThread, Comm.Log, server, unprotect);

            await server.Command(new LoginCmd { OrganizationId = "org", UserName = "ann", ProtectedPasswordBytes = Encoding.UTF8.GetBytes("terces") });
            // Sends one MFA login command per contract MfaType member, with the same code each
            // time.
            foreach (var mfa in Enum.GetValues<Contract.MfaShared.MfaType>())
                await server.Command(new LoginMfaCmd { OrganizationId = "org", VerificationCode = "123", MfaType = mfa });
            // Sends one third-party login command per contract AuthenticationProvider member.
            foreach (var provider in Enum.GetValues<Contract.LoginFlow.AuthenticationProvider>())
                await server.Command(new LoginWith3rdPartyCmd { OrganizationId = "org", AuthenticationProvider = provider });
            await server.Command(new SetExchangeTokenCmd { ExchangeToken = "xt" });
            await server.Command(new LogoutCmd());

            Assert.Equal("secret", password);
            // Enum.Parse by name throws if the domain enum lacks a contract member's name.
            // Received(1) for each member shows that every contract member reached its own domain
            // member exactly once.
            foreach (var mfa in Enum.GetNames<Contract.MfaShared.MfaType>())
                await user.Received(1).LoginMfa("org", "123", Enum.Parse<MfaType>(mfa), Arg.Any<CancellationToken>());
            foreach (var provider in Enum.GetNames<Contract.LoginFlow.AuthenticationProvider>())
                await user.Received(1).LoginWith3rdParty("org", Enum.Parse<AuthenticationProvider>(provider), Arg.Any<CancellationToken>());
            exchangeToken.Received(1).Set("xt");
            // The logout command reaches the domain as a single Logout call with false.
            await user.Received(1).Logout(false);
        }

        [Fact]
        public async Task AuthenticationMethodsQueryAnswersEveryDomainMethodUnderItsName()
        {
            var server = new FakeMessagingServer();
            var organizations = Substitute.For<IOrganizations>();
            // The domain returns every AuthenticationMethodType member, in declaration order.
            organizations.GetAuthenticationMethods("org", Arg.Any<CancellationToken>()).Returns(Enum.GetValues<AuthenticationMethodType>());
            _ = new GetAuthenticationMethodsQueryListener(organizations, Comm.MainThread, Comm.Log, server);

            var methods = await server.Query<GetAuthenticationMethodsQuery, Contract.LoginFlow.AuthenticationMethodType[]>(new GetAuthenticationMethodsQuery { OrganizationId = "org" });

            // Comparing the name sequences requires the query to keep every member the domain
            // returned, under the same name and in the same order.
            Assert.Equal(Enum.GetNames<AuthenticationMethodType>(), methods.Select(m => m.ToString()));
        }

        [Fact]
        public async Task MfaSmsAndDspCheckCommandsReachTheDomain()
        {
            var server = new FakeMessagingServer();
            var authApi = Substitute.For<IAuthenticationApi>();
            var dsp = Substitute.For<IDspForceStatusUpdate>();
            _ = new MfaCommandsListener(authApi, Comm.MainThread, Comm.Log, server);
            _ = new ForceDspCurrentStatusCheckListener(dsp, Comm.MainThread, Comm.Log, server);

            await server.Command(new SendMfaSmsCmd());
            await server.Command(new ForceDspCurrentStatusCheckCmd());

            // Each command ends up as exactly one call on its own domain dependency, with no
            // crossover between the two listeners.
            await authApi.Received(1).SendMfaSms(Arg.Any<CancellationToken>());
            await dsp.Received(1).ForceRefresh();
        }

        [Fact]
        public async Task LoginFlowEventsGoOutAsTheirMessages()
        {
            var client = new FakeMessagingClient();

            // Adapters are built and called directly, without an event bus. Each Handle sends one
            // message, so Sent[0] to Sent[3] follow this call order.
            await new UserLoggedInEventAdapter(client).Handle(new DomainEvents.UserLoggedInEvent("org", true));
            await new UserLoggedOutEventAdapter(client).Handle(new DomainEvents.UserLoggedOutEvent());
            await new RedirectUserToLoginUriCmdAdapter(client).Handle(new DomainEvents.RedirectUserToLoginUriCmd(new Uri("https://login.calsatra.example/x")));
            // The MFA command carries a single enabled SMS entry with a masked phone number, which
            // is checked field by field below.
            await new MustEnterMfaEventAdapter(client).Handle(new CalsaTra.Domain.Mfa.MustEnterMfaCmd(new[] { new MfaConfigurationItem { Enabled = true, Method = MfaType.Sms, MaskedPhoneNumber = "**12" } }));

            var loggedIn = Assert.IsType<Contract.LoginFlow.ServiceMessages.UserLoggedInEvent>(client.Sent[0]);
            // Comparing tuples checks the organisation and the online flag in one assertion.
            Assert.Equal(("org", true), (loggedIn.OrganizationId, loggedIn.IsLoginOnline));
            Assert.IsType<Contract.LoginFlow.ServiceMessages.UserLoggedOutEvent>(client.Sent[1]);
            Assert.Equal("https://login.calsatra.example/x", Assert.IsType<Contract.LoginFlow.ServiceMessages.RedirectUserToLoginUriCmd>(client.Sent[2]).Uri.ToString());
            var mfa = Assert.Single(Assert.IsType<Contract.LoginFlow.ServiceMessages.MustEnterMfaCmd>(client.Sent[3]).SupportedMfaList);
            Assert.Equal((true, Contract.MfaShared.MfaType.Sms, "**12"), (mfa.Enabled, mfa.Method, mfa.MaskedPhoneNumber));
        }

        [Fact]
        public async Task AlwaysOnVpnTemporaryOffStatesGoOutWithTheirEndTime()
        {
            var client = new FakeMessagingClient();
            var now = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            // The clock substitute fixes Now, so the expected end times can be computed exactly.
            var dateTime = Substitute.For<IDateTime>();
            dateTime.Now.Returns(now);
            // A single adapter instance handles all four AlwaysOnVpn event types, each of which
            // produces a different message type.
            var adapter = new AlwaysOnVpnTemporaryOffStateAdapter(client, dateTime);

            await adapter.Handle(new AlwaysOnVpnTemporaryTurnedOffEvent(TimeSpan.FromMinutes(3), true));
            await adapter.Handle(new AlwaysOnVpnTemporaryTurnOffDeniedEvent(TimeSpan.FromMinutes(5), false));
            await adapter.Handle(new AlwaysOnVpnTemporaryTurnOffAllowedEvent(true));
            await adapter.Handle(new AlwaysOnVpnCurrentlyIsOffEvent(false));

            var off = Assert.IsType<Contract.AlwaysOnVpn.ServiceMessages.AlwaysOnVpnTemporaryTurnedOffEvent>(client.Sent[0]);
            // EndsAtUtc is Now plus the event's duration: for the three-minute turn-off that is
            // now.AddMinutes(3), and the forced flag is carried unchanged.
            Assert.Equal((now.AddMinutes(3), true), (off.EndsAtUtc, off.IsForced));
            // A denied turn-off also gets an end time, computed the same way from its five
            // minutes.
            Assert.Equal(now.AddMinutes(5), Assert.IsType<Contract.AlwaysOnVpn.ServiceMessages.AlwaysOnVpnTemporaryOffDeniedEvent>(client.Sent[1]).EndsAtUtc);
            Assert.True(Assert.IsType<Contract.AlwaysOnVpn.ServiceMessages.AlwaysOnVpnTemporaryOffAllowedEvent>(client.Sent[2]).IsForced);
            Assert.IsType<Contract.AlwaysOnVpn.ServiceMessages.AlwaysOnVpnIsCurrentlyOffEvent>(client.Sent[3]);
            Assert.All(client.Sent, m => Assert.IsAssignableFrom<Contract.Messaging.IServiceMessage>(m));
        }
    }
}
