/*
 * Exports a short appointment list through ExportUtils as CSV, XML and Excel into a temporary
 * folder and reads the files back; it also checks that FileUtils.CreateFile truncates and how
 * GetExtension splits names. xUnit builds a new instance for each test, so each test gets its own
 * folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using IPhoneRecovery.Infrastructure.Export;
using IPhoneRecovery.Infrastructure.Utils;
using IPhoneRecovery.Models.Calendar;
using Xunit;

namespace IPhoneRecovery.Tests.Infrastructure
{
    public class ExportUtilsTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder under the temp path, so parallel or repeated runs never share
        /// output.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// The first item has a comma and double quotes, to exercise CSV quoting; the second has
        /// only a Subject, so its other columns come out empty.
        /// </summary>
        private readonly List<Appointment> appointments = new List<Appointment>
        {
            new Appointment { Subject = "Dentist, 2nd visit", Description = "say \"hi\"", Location = "Room 1" },
            new Appointment { Subject = "Lunch" }
        };

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CsvHasTheCustomExportColumnsInOrderAndQuotesSeparators()
        {
            ExportUtils<Appointment>.ExportToCsv(folder, "Calendar", appointments);

            var lines = File.ReadAllLines(Path.Combine(folder, "CSV", "Calendar.csv"));
            // The quoting follows the usual CSV rule: a field with a comma is wrapped in quotes,
            // and inner quotes are doubled, so say "hi" becomes "say ""hi""".
            Assert.Equal(new[]
            {
                "Subject,LocationTitle,StartDateText,EndDateText,Description,Location",
                "\"Dentist, 2nd visit\",,,,\"say \"\"hi\"\"\",Room 1",
                "Lunch,,,,,"
            }, lines);

            // With the extra flags true and false the file holds 2 lines, not 3 or 5, so this call
            // replaces the earlier file and writes one line fewer.
            ExportUtils<Appointment>.ExportToCsv(folder, "Calendar", appointments, true, false);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(folder, "CSV", "Calendar.csv")).Length);
        }

        [Fact]
        public void XmlAndExcelExportsHoldTheItems()
        {
            ExportUtils<CalendarsContainer>.ExportToXml(folder, "Calendar", new CalendarsContainer { Items = appointments });
            ExportUtils<Appointment>.ExportToExcel(folder, "Calendar", appointments, false);

            using (var reader = new StreamReader(Path.Combine(folder, "XML", "Calendar.xml")))
            {
                // The XML round-trips through XmlSerializer, and the items keep their order.
                var read = (CalendarsContainer)new XmlSerializer(typeof(CalendarsContainer)).Deserialize(reader);
                Assert.Equal(new[] { "Dentist, 2nd visit", "Lunch" }, read.Items.ConvertAll(a => a.Subject));
            }
            var workbook = File.ReadAllText(Path.Combine(folder, "MS Excel", "Calendar.xls"));
            // The .xls is read as plain text, so it is an XML workbook whose cells carry
            // Type="String".
            Assert.Contains("Type=\"String\">Dentist, 2nd visit</", workbook);
        }

        [Fact]
        public void ProfileImageWrittenOverALongerFileKeepsOnlyTheNewBytes()
        {
            string path = Path.Combine(folder, "ABFullSizeImage_Format_RecID_1_RowID_1.jpg");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6 });

            // The old file is 6 bytes long; after the call only 2 remain, so no leftover bytes 3
            // to 6 may survive.
            FileUtils.CreateFile(new byte[] { 9, 8 }, path);

            Assert.Equal(new byte[] { 9, 8 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void ExtensionRunsFromTheLastDotAndANameWithoutOneHasNone()
        {
            // The dot in the folder name is ignored because the extension starts at the last dot.
            Assert.Equal(".jpg", FileUtils.GetExtension("Photo.backup/IMG_0001.jpg"));
            Assert.Equal(string.Empty, FileUtils.GetExtension("Manifest"));
        }
    }
}
