/*
 * Runs the device security posture flow end to end, with real domain services over in-memory
 * fakes. The user's settings enable the feature. A rules timer fetches the rules, a send timer
 * runs the checkers and submits the results, and the backend's answer is published as an
 * instruction change. One Backend object plays the rules API, the evaluation API, the file lookup
 * and all three device-id generators. The test drives time by firing manual timers, then checks
 * that a forced send picks up a changed device state and that disabling the feature keeps the last
 * instruction while marking it disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Api.Models.DeviceSecurityPosture;
using CalsaTra.Domain.AppContext;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.DeviceSecurityPosture;
using CalsaTra.Domain.DeviceSecurityPosture.CheckResults;
using CalsaTra.Domain.DeviceSecurityPosture.Checkers;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Tests
{
    public class DspTests
    {
        /// <summary>
        /// Implements every outside dependency of the flow, so one object both records what was
        /// sent and controls what the file check sees.
        /// </summary>
        private class Backend : IDspRulesApi, IDspEvaluationApi, FileExistsChecker.IFileExistsCheckerAdapter,
            ITpmDeviceIdGenerator, ISmbiosUuidDeviceIdGenerator, IOemSerialDeviceIdGenerator
        {
            public readonly List<DspCheckResult> Evaluated = new();
            public readonly HashSet<string> Files = new();

            /// <summary>
            /// One criterion of each kind, a file path, a version and a boolean, valid for one
            /// hour.
            /// </summary>
            public Task<Expiring<DspRulesResponse>> GetRules(CancellationToken ct = default)
                => Task.FromResult(new Expiring<DspRulesResponse>
                {
                    ExpiresIn = TimeSpan.FromHours(1),
                    Data = new DspRulesResponse
                    {
                        StringCriteria = { new StringCriteriaDspRule { Identifier = "file_exists", Path = @"C:\agent.exe" } },
                        VersionCriteria = { new DspRule { Identifier = "calsatra_version" } },
                        BooleanCriteria = { new DspRule { Identifier = "disk_encrypted" } },
                    }
                });

            /// <summary>The organisation blocks devices without the agent file.</summary>
            public Task<DspInstruction> EvaluateDevice(DspCheckResult result, CancellationToken ct = default)
            {
                // Results are recorded before deciding, so the test can inspect exactly what was
                // sent.
                Evaluated.Add(result);
                // Allow only when every boolean result is true; with no boolean results All is
                // true, and the device is allowed.
                return Task.FromResult(result.BooleanCriteria.OfType<BoolCriteriaDspRuleValueResult>().All(r => r.Value)
                    ? DspInstruction.Allow
                    : DspInstruction.Block);
            }

            public Task<bool> FileExists(string path) => Task.FromResult(Files.Contains(path));
            /// <summary>
            /// Every generator returns the same fixed id, so the id sent does not depend on which
            /// generator is used.
            /// </summary>
            public Guid? Generate() => Guid.Parse("11111111-2222-3333-4444-555555555555");
        }

        [Fact]
        public async Task Rules_are_checked_sent_for_evaluation_and_the_instruction_published()
        {
            var events = Broker.Create();
            var backend = new Backend();
            var repository = new MemoryRepository();
            var userRepository = new UserSettingsAndCacheRepository(repository, new NullLog());
            userRepository.SetUser("user-1");
            // Init is awaited before any results are sent, and those results later carry the fixed
            // id.
            var deviceId = new DeviceId.DeviceId(new AppContextRepository(repository), backend, backend, backend);
            await deviceId.Init();
            var appContext = new AppContext.AppContext();
            events.Subscribe(appContext);
            var rulesTimer = new ManualTimer();
            var sendTimer = new ManualTimer();
            // The rules component gets rulesTimer, so firing it below is what fetches the rules in
            // this test.
            events.Subscribe(new DspRules(events, rulesTimer, userRepository, backend, new NullLog(), new CurrentDateTime()));
            var checkers = new IDspRuleChecker[] { new FileExistsChecker(backend, new NullLog()), new CalsaTraVersionChecker(new System.Version(5, 2, 7)) };
            var sender = new DspCheckResultsSender(checkers, sendTimer, new CurrentDateTime(), backend, new NullLog(), events,
                appContext, deviceId, new System.Version(5, 2, 7), new DspCheckResultsSender.Options(TimeSpan.FromHours(3), TimeSpan.FromMinutes(1)));
            events.Subscribe(sender);
            // The recorder subscribes in its constructor, so every instruction change from here on
            // is collected.
            var instructions = new Recorder<DspInstructionChangedAfterEvaluationEvent>(events);
            // Builds a settings change that turns the feature on or off; the second argument is
            // true each time.
            UserCentralizedSettingsChangedEvent Dsp(bool enabled)
                => new(new UserCentralizedSettings { DeviceSecurityPosture = new BoolSetting { Enabled = enabled } }, true);

            // The steps follow the flow: user repository ready, feature enabled, rules fetched,
            // results sent.
            await events.Publish(new UserRepositoryReadyEvent(true));
            await events.Publish(Dsp(true));
            await rulesTimer.Fire();
            await sendTimer.Fire();

            // One firing of the send timer sends exactly one evaluation.
            var sent = Assert.Single(backend.Evaluated);
            Assert.Equal("11111111-2222-3333-4444-555555555555", sent.DeviceIdentifier);
            Assert.Equal("5.2.7", sent.CalsatraVersion);
            // The single boolean result is false because Files is still empty; version 5.2.7 is
            // sent with major 5.
            Assert.False(Assert.IsType<BoolCriteriaDspRuleValueResult>(Assert.Single(sent.BooleanCriteria)).Value);
            Assert.Equal(5, Assert.IsType<VersionCriteriaDspRuleValueResult<Api.Models.DeviceSecurityPosture.Version>>(
                Assert.Single(sent.VersionCriteria)).Value.Major);
            // A false boolean result makes the backend answer Block, which becomes the published
            // value.
            Assert.Equal(DspInstruction.Block, instructions.Got.Last().NewValue);

            // With the file present, a forced send flips the result to Allow without firing the
            // timer.
            backend.Files.Add(@"C:\agent.exe");
            await sender.ForceSend(CancellationToken.None);
            Assert.Equal(DspInstruction.Allow, instructions.Got.Last().NewValue);

            // Turning the feature off publishes one more change that keeps Allow but marks posture
            // checking as disabled.
            await events.Publish(Dsp(false));
            Assert.Equal(DspInstruction.Allow, instructions.Got.Last().NewValue);
            Assert.False(instructions.Got.Last().IsDspEnabled);
        }
    }
}
