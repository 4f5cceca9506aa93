/*
 * Checks that the handler for unacknowledged forced setting changes does nothing for an empty
 * list. For a non-empty list it must show one dialog and acknowledge exactly the events it
 * received. The dialogs and the acknowledgement are NSubstitute mocks, so their ReceivedCalls
 * record what the handler did.
 */
extern alias app;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Dialogs;
using CalsaTra.Dialogs.EventsHandlers;
using CalsaTra.Domain2.Settings.Acknowledgement;
using NSubstitute;
using IAnalytics = app::CalsaTra.Domain.Analytics.IAnalytics;

namespace CalsaTra.Tests
{
    /// <summary>The dialog of the organisation's forced setting changes the user has not seen yet.</summary>
    public class ForcedSettingsDialogTests
    {
        [Fact]
        public async Task ShowsAndAcknowledgesOnlyANonEmptyList()
        {
            var dialogs = Substitute.For<IDialogs>();
            var acknowledgement = Substitute.For<ISettingsAcknowledgement>();
            var handler = new NotAcknowledgedForceableSettingsChangedHandler(
                dialogs, acknowledgement, new RecordingEvents(), new RecordingLog(), Substitute.For<IAnalytics>());
            var change = Substitute.For<IForceableSettingChangedEvent>();

            // Sends the empty list first on the same handler, so the later assertions also show
            // that an earlier empty list does not stop a later one from being handled.
            await handler.Handle(new NotAcknowledgedForceableSettingsChangedEvent(Array.Empty<IForceableSettingChangedEvent>()));

            Assert.Empty(dialogs.ReceivedCalls());
            Assert.Empty(acknowledgement.ReceivedCalls());

            await handler.Handle(new NotAcknowledgedForceableSettingsChangedEvent(new[] { change }));

            Assert.Single(dialogs.ReceivedCalls());
            // Acknowledge must receive a list holding only the change passed in, compared by
            // reference.
            await acknowledgement.Received(1).Acknowledge(Arg.Is<IEnumerable<IForceableSettingChangedEvent>>(l => l.Single() == change));
        }
    }
}
