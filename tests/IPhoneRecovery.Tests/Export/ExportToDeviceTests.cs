/*
 * Converts calendar items, call history and notes to the DTOs sent to the phone. It writes them as
 * indented JSON with Newtonsoft and parses the file back, so the assertions see exactly what was
 * written. The plain converters take every item, and the ConvertAllChecked variants take only
 * items with IsChecked set. The tests also check how missing text fields and dates come out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IPhoneRecovery.Infrastructure.Export;
using IPhoneRecovery.Infrastructure.ExportServer;
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Models.Notes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IPhoneRecovery.Tests.Export
{
    public class ExportToDeviceTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance; Dispose deletes it with everything written into
        /// it.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// One ticked note with a body and date, and one unticked note with neither, to check the
        /// empty values.
        /// </summary>
        private readonly List<Note> notes = new List<Note>
        {
            new Note { Title = "Shopping", CreationDate = "2015-03-01 10:00:00", NoteBody = new NoteBody { PlainContent = "milk, \"eggs\"" }, IsChecked = true },
            new Note { Title = "Draft" }
        };

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // The file the way FourthExportToDeviceView writes it before copying it to the phone.
        private JObject WriteJson(string fileName, object dto)
        {
            string path = Path.Combine(folder, fileName);
            using (var fileStream = File.Open(path, FileMode.Create))
            using (var streamWriter = new StreamWriter(fileStream))
            using (JsonWriter writer = new JsonTextWriter(streamWriter))
            {
                writer.Formatting = Formatting.Indented;
                new JsonSerializer().Serialize(writer, dto);
            }
            // Read back only after the writers are disposed, so the file holds the full, flushed
            // JSON.
            return JObject.Parse(File.ReadAllText(path));
        }

        [Fact]
        public void TickedCalendarItemsAndCallsGoToJsonWithServerDates()
        {
            var appointments = new List<Appointment>
            {
                new Appointment { Subject = "Dentist", StartTime = new DateTime(2015, 3, 1, 9, 5, 0), IsChecked = true },
                new Appointment { Subject = "Lunch" }
            };
            // Only the ticked appointment survives the conversion.
            JObject calendar = WriteJson("calendar.json", CalendarsDTOConverter.ConvertAllChecked(appointments));
            var item = (JObject)Assert.Single((JArray)calendar["CalendarItems"]);
            Assert.Equal("Dentist", (string)item["Title"]);
            // Missing note and end time become empty strings rather than null. The start time is
            // written as "yyyy-MM-dd HH:mm", so 9:05 becomes "2015-03-01 09:05".
            Assert.Equal("", (string)item["Note"]);
            Assert.Equal("2015-03-01 09:05", (string)item["StartsDate"]);
            Assert.Equal("", (string)item["EndsDate"]);

            // The date text cannot be parsed, yet the output must still be a well-formed date.
            // ZOriginated marks the call as outgoing, and 65 seconds becomes "00:01:05".
            var calls = new List<CallHistory> { new CallHistory { Address = "+441234", Date = "not a date", ZOriginated = true, Duration = 65 } };
            var call = (JObject)WriteJson("callhistory.json", CallHistoriesDTOConverter.ConvertAll(calls))["CallHistory"][0];
            // Unlike the calendar's Note, an unset caller name stays JSON null.
            Assert.Equal(JTokenType.Null, call["Name"].Type);
            Assert.Equal("+441234", (string)call["Phone"]);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d$", (string)call["Date"]);
            Assert.Equal("Outgoing", (string)call["Type"]);
            Assert.Equal("00:01:05", (string)call["Duration"]);
            // The call is not ticked, so the checked conversion yields an empty list.
            Assert.Empty(CallHistoriesDTOConverter.ConvertAllChecked(calls).CallHistory);
        }

        [Fact]
        public void NotesGoToJsonWithTheirBodyText()
        {
            JObject all = WriteJson("notes.json", NotesDTOConverter.ConvertAll(notes));
            Assert.Equal(2, ((JArray)all["Notes"]).Count);
            Assert.Equal("milk, \"eggs\"", (string)all["Notes"][0]["Note"]);
            Assert.Equal("", (string)all["Notes"][1]["Note"]);
            // A note without a body or creation date gets empty strings for both.
            Assert.Equal("", (string)all["Notes"][1]["CreationDate"]);

            // FileMode.Create replaces the earlier notes.json, so the parse sees only the ticked
            // export.
            JObject ticked = WriteJson("notes.json", NotesDTOConverter.ConvertAllChecked(notes));
            Assert.Equal("Shopping", (string)Assert.Single((JArray)ticked["Notes"])["Title"]);
        }
    }
}
