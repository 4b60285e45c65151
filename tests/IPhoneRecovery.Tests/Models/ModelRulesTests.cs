/*
 * Pins the display rules of the appointment, call, message and note models on objects built in
 * memory, with no database or backup folder involved.
 */
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Models.Notes;
using Xunit;

namespace IPhoneRecovery.Tests.Models
{
    public class ModelRulesTests
    {
        [Fact]
        public void LabelsComeFromTheModelsResources()
        {
            Assert.Equal("Yes", new Appointment { AllDay = true }.AppointmentAllDayLabel);
            Assert.Equal("No", new Appointment().AppointmentAllDayLabel);
            Assert.Equal("Sent to", new Message { IsFromMe = true }.Type);
            Assert.Equal("Received from", new Message().Type);
            // An explicitly set Type wins over the direction text derived from IsFromMe.
            Assert.Equal("SMS", new Message { Type = "SMS" }.Type);
        }

        /// <summary>
        /// Flags decide when set: 5 is outgoing, and 4 is incoming or, with Duration 0, missed.
        /// With Flags 1 the ZOriginated value decides, and with neither known the status is "-".
        /// </summary>
        [Theory]
        [InlineData(5, null, 10L, "Outgoing")]
        [InlineData(4, null, 10L, "Incoming")]
        [InlineData(4, null, 0L, "Missed")]
        [InlineData(1, true, 0L, "Outgoing")]
        [InlineData(1, false, 3L, "Incoming")]
        [InlineData(null, null, 3L, "-")]
        public void CallDirectionComesFromFlagsOrOriginated(int? flags, bool? originated, long duration, string status)
        {
            var call = new CallHistory { Flags = flags, ZOriginated = originated, Duration = duration };

            Assert.Equal(status, call.FlagStatus);
        }

        [Fact]
        public void DurationIsShownAsHoursMinutesSeconds()
        {
            // 3725 seconds is 1 hour (3600), 2 minutes (120) and 5 seconds. A missing Duration
            // shows "-" as a label but "00:00:00" as the validated export value.
            Assert.Equal("01:02:05", new CallHistory { Duration = 3725 }.DurationLabel);
            Assert.Equal("-", new CallHistory().DurationLabel);
            Assert.Equal("00:00:00", new CallHistory().ExportDurationLabelValidated);
        }

        [Fact]
        public void UnclaimedBodyBecomesARecoveredNoteTitledByItsFirstLine()
        {
            // The leading newline and trailing spaces check trimming: the title is the first
            // non-empty line, and the summary joins the other non-empty lines with single spaces.
            var body = new NoteBody { Owner = 7, PlainContent = "\nShopping \nmilk\n\neggs " };

            var note = body.ParseContentToGetNote();

            Assert.Equal("Shopping", note.Title);
            Assert.Equal("milk eggs", note.Summary);
            Assert.True(note.Recovered);
            Assert.Equal(7, note.NoteBodyId);
            Assert.Same(body, note.NoteBody);
            Assert.Equal(body.PlainContent, note.NoteBodyContent);
        }
    }
}
