/*
 * Tests Extractor end to end: each test writes a transaction file with Latin-1 bytes, parses it,
 * and runs one extraction. Each extraction's output is read back from the single time-stamped
 * folder it creates. Open gives every extractor a fresh output folder under a per-instance
 * temporary root, so several extractions in one test never share a folder. Dispose deletes the
 * root with all its files. The expected contents are slices of the same strings that built the
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace AN_Extractor.Tests
{
    /// <summary>
    /// Drives Extractor the way MainWindow's handlers do, on a transaction of a Type-1, a Type-2,
    /// a binary Type-4 and two tagged Type-10 records, and reads back the files it writes.
    /// </summary>
    public class ExtractorTests : IDisposable
    {
        /// <summary>
        /// The image values hold GS, FS, RS and US bytes on purpose, so the tests show that field
        /// 999 runs to its record's closing FS and is not split at any separator.
        /// </summary>
        private const string Image4 = "\u00FF\u00D8\u001D\u001C4";
        private const string Image10 = "\u0089PNG\u001E\u001F\u001D\u001C10";
        private const string Image10Second = "\u0089PNG\u001C\u001D2";

        /// <summary>
        /// Code page 28591 maps each char from 0 to 255 to the single byte of that value, so
        /// strings here match the file's bytes one for one.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>
        /// Field 003 lists the count, then the type and IDC of each later record in file order. The
        /// binary record's four-byte big-endian LEN counts its 18 fixed bytes plus the image, so
        /// its fourth char must stay below 256.
        /// </summary>
        private static readonly string[] Records =
        {
            Tagged(1, "002:0400", "003:1\u001F4\u001E2\u001F00\u001E4\u001F01\u001E10\u001F02\u001E10\u001F03"),
            Tagged(2, "002:00", "005:AB\u001FCD\u001EEF"),
            "\0\0\0" + (char)(18 + Image4.Length) + "\u0001\0\u0001\u00FF\u00FF\u00FF\u00FF\u00FF\0\0\u0010\0\u0010\0" + Image4,
            Tagged(10, "002:02", "999:" + Image10),
            Tagged(10, "002:03", "999:" + Image10Second)
        };

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ExtractorTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A tagged record: its LEN, then the given fields ("F:value"), each closed by GS and the
        /// last by FS.
        /// </summary>
        private static string Tagged(int recordType, params string[] fields)
        {
            string head = String.Format("{0}.001:", recordType);
            string body = String.Concat(fields.Select(field => String.Format("\u001D{0}.{1}", recordType, field))) + "\u001C";
            // LEN counts its own digits, so the loop looks for a digit count that matches the
            // total's length. With 98 other chars, 1 digit gives 99, which has 2 digits. Then 2
            // digits give 100, which has 3. So 3 digits give 101, and LEN is 101.
            int digits = 1;
            while ((head.Length + digits + body.Length).ToString().Length != digits)
            {
                digits++;
            }

            return head + (head.Length + digits + body.Length) + body;
        }

        private string WriteFile(string content)
        {
            string path = Path.Combine(root, Guid.NewGuid() + ".an2");
            File.WriteAllBytes(path, Latin1.GetBytes(content));
            return path;
        }

        private Extractor Open(string content)
        {
            Extractor extractor = new Extractor { OutputPath = Path.Combine(root, Guid.NewGuid().ToString()) };
            Directory.CreateDirectory(extractor.OutputPath);
            extractor.Parse(WriteFile(content));
            return extractor;
        }

        /// <summary>
        /// Runs one extraction on the test transaction and gives the files of the one time-stamped
        /// folder that it wrote, by name, as text.
        /// </summary>
        private Dictionary<string, string> Extract(Action<Extractor> extraction)
        {
            Extractor extractor = Open(String.Concat(Records));
            extraction(extractor);
            // Assert.Single fails if the extraction wrote no folder or more than one.
            string folder = Assert.Single(Directory.GetDirectories(extractor.OutputPath));
            return Directory.GetFiles(folder).ToDictionary(Path.GetFileName, file => Latin1.GetString(File.ReadAllBytes(file)));
        }

        [Fact]
        public void Parse_ListsEachRecordWithItsTypeAndOverview()
        {
            Extractor extractor = Open(String.Concat(Records));

            Assert.Equal(new uint[] { 1, 2, 4, 10, 10 }, extractor.Records.Select(rec => rec.Record.RecordType));
            // A Type-10 record has LEN, field 002 and field 999, so it has 3 fields.
            Assert.Equal(String.Join(Environment.NewLine, "Position 3", "Record Type 10", Records[3].Length + " Bytes", "3 Fields", "", ""),
                extractor.Records[3].Overview);
            // The binary Type-4 record has eight fixed fields plus field 999 for its image.
            Assert.Contains("9 Fields", extractor.Records[2].Overview);
        }

        [Fact]
        public void ExtractByPosition_WritesEachRecordOfOneTypeToItsOwnFile()
        {
            // Position 1000 matches no record and adds no file. File names end in the record's
            // position.
            Dictionary<string, string> files = Extract(extractor => extractor.ExtractByPosition("3, 4, 1000"));

            Assert.Equal(2, files.Count);
            Assert.Equal(Records[3], files["Extracted Record Type 10_3.bin"]);
            Assert.Equal(Records[4], files["Extracted Record Type 10_4.bin"]);
        }

        [Fact]
        public void ExtractByRecordType_WritesTheFirstOrAllRecordsOfEachType()
        {
            // The suffix counts the records of one type. With true, only the first of each type is
            // written, so every suffix is 0.
            Dictionary<string, string> first = Extract(extractor => extractor.ExtractByRecordType("10, 4", true));
            Dictionary<string, string> all = Extract(extractor => extractor.ExtractByRecordType("10", false));

            Assert.Equal(new[] { "Extracted Record Type 10_0.bin", "Extracted Record Type 4_0.bin" }, first.Keys.OrderBy(name => name, StringComparer.Ordinal));
            Assert.Equal(Records[2], first["Extracted Record Type 4_0.bin"]);
            Assert.Equal(Records[3], all["Extracted Record Type 10_0.bin"]);
            Assert.Equal(Records[4], all["Extracted Record Type 10_1.bin"]);
        }

        [Fact]
        public void ExtractByFieldNumber_WritesTheFieldsData_OrTheWholeField()
        {
            // The leading counter runs over all files written in one call. Data mode writes only
            // the first information item, so field 2.005 gives "AB".
            Dictionary<string, string> images = Extract(extractor => extractor.ExtractByFieldNumber("999", "", false, true));
            Dictionary<string, string> data = Extract(extractor => extractor.ExtractByFieldNumber("5", "2, 10", true, true));
            Dictionary<string, string> whole = Extract(extractor => extractor.ExtractByFieldNumber("5, 999", "2", true, false));

            Assert.Equal(3, images.Count);
            Assert.Equal(Image4, images["0 Extracted Field Data 4.999.bin"]);
            Assert.Equal(Image10, images["1 Extracted Field Data 10.999.bin"]);
            Assert.Equal(Image10Second, images["2 Extracted Field Data 10.999.bin"]);
            Assert.Equal("AB", Assert.Single(data, file => file.Key == "0 Extracted Field Data 2.005.bin").Value);
            // The whole field keeps its tag but not the GS that follows it.
            Assert.Equal("2.005:AB\u001FCD\u001EEF", Assert.Single(whole, file => file.Key == "0 Extracted Field Number 2.005.bin").Value);
        }

        [Fact]
        public void ExtractByOffset_WritesEachRecordFromTheStart_UntilTheEndOrForTheLength()
        {
            // Going by the expected names, an empty last argument reads from the start byte to the
            // record's end. "4" reads four bytes from byte 1 of each Type-10 record.
            Dictionary<string, string> untilEnd = Extract(extractor => extractor.ExtractByOffset("", "3", "2", ""));
            Dictionary<string, string> length = Extract(extractor => extractor.ExtractByOffset("10", "", "1", "4"));

            string name = String.Format("Extracted Data From Record Type 10 (2 to {0})_0.bin", Records[3].Length - 2);
            Assert.Equal(Records[3].Substring(2), Assert.Single(untilEnd, file => file.Key == name).Value);
            Assert.Equal(2, length.Count);
            Assert.Equal(Records[3].Substring(1, 4), length["Extracted Data From Record Type 10 (1 to 4)_0.bin"]);
            Assert.Equal(Records[4].Substring(1, 4), length["Extracted Data From Record Type 10 (1 to 4)_1.bin"]);
        }

        [Fact]
        public void Parse_ListsNoRecord_WhenTheFileCantBeReadOrItsTableFails()
        {
            Extractor missing = new Extractor();
            missing.Parse(Path.Combine(root, "missing.an2"));
            string all = String.Concat(Records);

            Assert.Empty(missing.Records);
            // Dropping the final FS leaves the last LEN pointing past the data, so the table's
            // Test fails.
            Assert.Empty(Open(all.Substring(0, all.Length - 1)).Records);
            // A Type-1 record without field 003 lists nothing, and the table fails.
            Assert.Empty(Open(Tagged(1, "002:0400")).Records);
            // Field 003 lists records that are not in the file, so the next LEN can't be read, and
            // Contents ends short.
            Assert.Empty(Open(Records[0] + Records[1]).Records);
        }

        [Fact]
        public void Extractions_WriteNothing_WhenTheInputHasNoNumbers()
        {
            Extractor extractor = Open(String.Concat(Records));

            // Inputs with no digits clean up to an empty string, so no extraction creates a
            // folder.
            extractor.ExtractByPosition("none");
            extractor.ExtractByRecordType("-", true);
            extractor.ExtractByFieldNumber("field", "", false, true);
            extractor.ExtractByFieldNumber("999", "types", true, true);
            extractor.ExtractByOffset("", "x", "start", "end");

            Assert.Empty(Directory.GetDirectories(extractor.OutputPath));
            Assert.Equal(String.Empty, Extractor.GetCleanedUpValue("none"));
        }

        [Fact]
        public void GetCleanedUpValue_KeepsEachNumberOnceInOrder_OrTheFirstOnly()
        {
            // Words and extra spaces are dropped, and repeated numbers are kept only where they
            // first appear.
            const string input = "From 4 To 5, 9,   898  3, 2, 8, 3, 3, 4, 5, 5";

            Assert.Equal("4, 5, 9, 898, 3, 2, 8", Extractor.GetCleanedUpValue(input));
            Assert.Equal("4", Extractor.GetCleanedUpValue(input, true));
        }
    }
}
