/*
 * Reads an AN transaction file into a list of parsed records and writes chosen records, fields or
 * byte ranges out as .bin files. Parse uses the transaction content table to cut the file bytes
 * into consecutive records, builds each as a binary or tagged record, and appends it to Records.
 * The public Extract methods turn typed number lists into integers with GetIntListFromString, pick
 * matching entries from Records and pass bytes to OutputData, which writes them into a
 * timestamp-named folder under OutputPath. Parse has to run first, since every extract and image
 * call reads only Records.
 */
using GOV.CSD.ITL.NIST.Library;
using GOV.CSD.ITL.NIST.Library_AN.Fields;
using GOV.CSD.ITL.NIST.Library_AN.Parser;
using GOV.CSD.ITL.NIST.Library_AN.Parser.Toc;
using GOV.CSD.ITL.NIST.Library_AN.Records;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;

namespace AN_Extractor
{
    /// <example>
    /// 
    /// <code>
    /// string userInput = "From 4 To 5, 9,   898  3, 2, 8, 3, 3, 4, 5, 5";
    /// Console.WriteLine(Extractor.GetCleanedUpValue(userInput));
    /// </code>
    ///
    /// prints 4, 5, 9, 898, 3, 2, 8
    /// 
    /// </example>
    /// <history>15 Sep 2015</history>
    public class Extractor
    {
        /// <summary>
        /// Read once, by the constructor, so changing it later does not move the OutputPath of an
        /// Extractor that already exists.
        /// </summary>
        public static string OutputFolder = "Extracted";

        /// <remarks>15 Sep 2015</remarks>
        protected byte[] Data { get; set; }

        /// <remarks>15 Sep 2015</remarks>
        public string FilePath { get; set; }

        /// <remarks>15 Sep 2015</remarks>
        public string OutputPath { get; set; }

        /// <remarks>15 Sep 2015</remarks>
        public List<MetaDataRecord> Records { get; set; }

        /// <summary>
        /// Creates the Extracted folder on the desktop as soon as an instance is built, even if
        /// nothing is ever extracted.
        /// </summary>
        public Extractor()
        {
            // default output folder
            SetupOutputDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));

            Records = new List<MetaDataRecord>();
        }

        /// <summary>
        /// Takes the first information item of the first subfield of field 999 and decodes it as an
        /// image. Returns null when the record has no field 999 or the bytes do not decode. An
        /// index outside Records makes the list indexer throw.
        /// </summary>
        public BitmapImage AttemptToGetImage(int index)
        {
            TraditionalField field = Records[index].Record.GetFirstOccurrenceByNumber<TraditionalField>(999);
            if (field == null) return null;
            return LoadImage(field.SubFields[0].InformationItems[0].Data);
        }

        /// <summary>
        /// Called before every single write; Directory.CreateDirectory does nothing when the folder
        /// already exists, so repeated calls are harmless.
        /// </summary>
        private string CreateFinalPath(string timeStamp)
        {
            string finalPath = Path.Combine(OutputPath, timeStamp);
            Directory.CreateDirectory(finalPath);

            return finalPath;
        }

        /// <summary>
        /// With selectRecordTypes, records are visited type by type in the typed order, then in
        /// file order within each type. Example: fields "2, 999" and types "14" give files numbered
        /// 0, 1, 2 and so on across all type-14 records, because the counter carries over.
        /// </summary>
        public void ExtractByFieldNumber(string txtFieldNumber, string txtFieldByNumberRecordType, bool selectRecordTypes, bool dataOnly)
        {
            string timestamp = FileIO.TimeStamp;
            List<int> fieldNumbers = GetIntListFromString(txtFieldNumber).ToList();
            if (!IsAny(fieldNumbers)) return;
            if (selectRecordTypes)
            {
                List<int> recordTypes = GetIntListFromString(txtFieldByNumberRecordType).ToList();
                if (!IsAny(recordTypes)) return;

                // Aggregate is used only to thread the file counter from one record to the next;
                // its final value is discarded.
                recordTypes.SelectMany(type => Records.Where(rec => rec.Record.RecordType == (uint)type))
                    .Aggregate(0, (current, rec) => ExtractFieldFromRecord(rec.Record, fieldNumbers, timestamp, current, dataOnly));
            }
            else
            {
                Records.Aggregate(0, (current, rec) => ExtractFieldFromRecord(rec.Record, fieldNumbers, timestamp, current, dataOnly));
            }
        }

        /// <summary>
        /// Record types win over positions: positions are read only when the type text is empty.
        /// Type text that contains no digits gives an empty list, so nothing is written and the
        /// positions are ignored.
        /// </summary>
        public void ExtractByOffset(string txtRecordTypes, string txtPositions, string txtStartIndex, string txtLength)
        {
            string timestamp = FileIO.TimeStamp;
            // Only the first number in the start or length text is used; text with no number counts
            // as empty.
            int startPoint = string.IsNullOrEmpty(txtStartIndex) ? 0 : GetIntListFromString(txtStartIndex).FirstOrDefault();
            int? length = string.IsNullOrEmpty(txtLength) ? null : GetIntListFromString(txtLength).Select(n => (int?)n).FirstOrDefault();

            if (!string.IsNullOrEmpty(txtRecordTypes))
            {
                List<int> recordTypes = GetIntListFromString(txtRecordTypes).ToList();
                int counter = 0;
                foreach (MetaDataRecord rec in Records.Where(rec => recordTypes.Contains((int)rec.Record.RecordType)))
                {
                    ExtractDataAfterOffset(timestamp, counter++, rec, startPoint, length);
                }
            }
            else if (!string.IsNullOrEmpty(txtPositions))
            {
                List<int> positions = GetIntListFromString(txtPositions).ToList();
                int counter = 0;
                // Positions outside Records are skipped silently, and the counter suffix counts
                // only the records that are written.
                foreach (int pos in positions.Where(pos => pos >= 0 && pos < Records.Count))
                {
                    ExtractDataAfterOffset(timestamp, counter++, Records[pos], startPoint, length);
                }
            }
        }

        /// <summary>
        /// Extract record by position
        /// </summary>
        /// <example>
        /// <code>
        /// ExtractByPosition("0, 1000");
        /// 
        /// will attempt to extract Records[0], Record[1000]
        /// </code>
        /// </example>
        /// <history>21 Oct 2015</history>
        public void ExtractByPosition(string txtPosition)
        {
            List<int> positions = GetIntListFromString(txtPosition).ToList();
            string timestamp = FileIO.TimeStamp;

            if (!IsAny(positions)) return;

            // Positions above 999 are dropped here; ExtractRecordByPosition then also drops any
            // position past the end of Records.
            foreach (int position in positions.Where(position => WithinRange(position, 0, 999)))
            {
                ExtractRecordByPosition(timestamp, position);
            }
        }

        private static bool WithinRange(int numberToTest, int min, int max)
        {
            return numberToTest >= min && numberToTest <= max;
        }

        /// <summary>
        /// extract records by recordtype
        /// </summary>
        /// <example>
        /// 
        /// <code>
        /// ExtractByRecordType("1,  9, 10", false);
        /// </code>
        /// 
        /// attempts to retrieve the first record of each type - 1, 9, 10
        /// 
        /// </example>
        /// <history>21 Oct 2015</history>
        public void ExtractByRecordType(string txtRecordType, bool firstOnly)
        {
            List<int> types = GetIntListFromString(txtRecordType).ToList();
            string timestamp = FileIO.TimeStamp;

            if (!IsAny(types)) return;

            // Only types 1 to 99 are kept; each remaining type writes its records, or just the
            // first one.
            foreach (int type in types.Where(type => WithinRange(type, 1, 99)))
            {
                ExtractRecordByRecordType(timestamp, type, firstOnly);
            }
        }

        /// <summary>
        /// Only the first occurrence of each field number is used, and numbers outside 1 to 999 are
        /// skipped. The format pads the field number to three digits, e.g. counter 0, record type
        /// 2, field 5 gives "0 Extracted Field Number 2.005.bin". The returned counter lets the
        /// next record continue the numbering.
        /// </summary>
        private int ExtractFieldFromRecord(TraditionalRecord rec, IEnumerable<int> fieldNumbers, string timeStamp, int counter, bool dataOnly)
        {
            foreach (int fieldNumber in fieldNumbers.Where(fieldNumber => WithinRange(fieldNumber, 1, 999)))
            {
                TraditionalField field = rec.GetFirstOccurrenceByNumber<TraditionalField>((uint)fieldNumber);

                if (field == null) continue;

                if (dataOnly)
                {
                    // The counter is advanced while the name is built, so a field whose data is
                    // null still uses up a number.
                    string fileName = string.Format("{0} Extracted Field Data {1}.{2:000}.bin", counter++,
                        field.RecordType, field.FieldNumber);
                    byte[] fieldData = field.SubFields[0].InformationItems[0].Data;

                    if (fieldData == null) continue;

                    OutputData(timeStamp, fileName, fieldData);
                }
                else
                {
                    string fileName = string.Format("{0} Extracted Field Number {1}.{2:000}.bin", counter++,
                        field.RecordType, field.FieldNumber);
                    // The whole field as Write serializes it, rather than just its first item's
                    // data.
                    OutputData(timeStamp, fileName, field.Write().ToArray());
                }
            }

            return counter;
        }

        /// <summary>
        /// Example: a record of 100 bytes with start 10 and length 50 gives 50 bytes named "(10 to
        /// 50)"; with length 200 the default of 90 is kept.
        /// </summary>
        private void ExtractDataAfterOffset(string timeStamp, int counter, MetaDataRecord rec, int startPoint, int? length = null)
        {
            string counterPath = string.Format("_{0}", counter);

            // With no usable length, the length passed on is the record length minus the start,
            // e.g. 100 bytes from start 10 gives 90.
            int rangeLength = rec.Record.Data.Length - startPoint;

            // A length beyond the record length is ignored and the default above is kept.
            if (length != null && length <= rec.Record.Length)
            {
                rangeLength = (int)length;
            }

            string fileName = string.Format("Extracted Data From Record Type {0} ({1} to {2}){3}.bin",
                rec.Record.RecordType, startPoint, rangeLength, counterPath);
            // The value written after "to" in the file name is the same number passed as the length
            // argument here.
            OutputData(timeStamp, fileName, ByteUtilities.SubSection(rec.Record.Data, (ulong)startPoint, (ulong)rangeLength, true));
        }

        /// <summary>
        /// The file name holds both the record type and its position, e.g. "Extracted Record Type
        /// 14_3.bin".
        /// </summary>
        private void ExtractRecordByPosition(string timeStamp, int position)
        {
            if (position >= Records.Count || position < 0) return;

            string fileName = string.Format("Extracted Record Type {0}_{1}.bin", Records[position].Record.RecordType,
                position);
            OutputData(timeStamp, fileName, Records[position].Record.Data);
        }

        private void ExtractRecordByRecordType(string timeStamp, int recordType, bool firstOnly)
        {
            // The suffix counts records of this type only, so the files for one type are named _0,
            // _1 and so on.
            int counter = 0;
            foreach (MetaDataRecord rec in Records.Where(rec => rec.Record.RecordType == (uint)recordType))
            {
                string counterPath = string.Format("_{0}", counter++);
                string fileName = string.Format("Extracted Record Type {0}{1}.bin", rec.Record.RecordType,
                    counterPath);

                OutputData(timeStamp, fileName, rec.Record.Data);

                // If first occurrence, return
                if (firstOnly)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Joins the distinct numbers with ", " and then cuts the text at the last comma to drop
        /// the trailing separator. Example: "a7b 3 7" gives "7, 3", and with firstOnly it gives
        /// "7". Empty input, or input with no digits, returns an empty string.
        /// </summary>
        public static string GetCleanedUpValue(string txtInput, bool firstOnly = false)
        {
            if (string.IsNullOrEmpty(txtInput))
            {
                return string.Empty;
            }

            List<int> parsed = GetIntListFromString(txtInput).ToList();
            if (!IsAny(parsed))
            {
                return string.Empty;
            }

            List<int> values = firstOnly ? new List<int>() { parsed[0] } : parsed;
            string tmpData = values.Aggregate("", (current, val) => current + string.Format("{0}, ", val));
            return tmpData.Remove(tmpData.LastIndexOf(','));
        }

        /// <summary>
        /// Every run of non-digits becomes a space, so signs and decimal points are lost: "-5"
        /// reads as 5 and "1.5" as 1 and 5. Distinct keeps the first occurrence of each value in
        /// typed order. A digit run too large for int makes int.Parse throw.
        /// </summary>
        private static IEnumerable<int> GetIntListFromString(string input)
        {
            return Regex.Replace(input, "[^0-9]+", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct().Select(int.Parse).ToList();
        }

        private static bool IsAny<T>(IEnumerable<T> data)
        {
            return data != null && data.Any();
        }

        /// <summary>
        /// Load image from byte array
        /// </summary>
        /// <param name="imageData">byte array data</param>
        /// <returns></returns>
        /// <history>4 Nov 2015</history>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            // Any failure while decoding is swallowed and turned into a null result.
            try
            {
                if (imageData == null || imageData.Length == 0) return null;
                var image = new BitmapImage();
                using (var mem = new MemoryStream(imageData))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad reads the whole stream during EndInit, which is why the stream can be
                    // disposed at the end of the using block.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();
                }
                // Freezing makes the image read-only, so it can be used from threads other than
                // the one that built it.
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// All writes of one extract call share a timestamp, so they end up together in one folder.
        /// </summary>
        private void OutputData(string timeStamp, string fileName, byte[] data)
        {
            string finalPath = CreateFinalPath(timeStamp);

            string path2Write = Path.Combine(finalPath, fileName);
            FileIO.Write(path2Write, data);
        }

        /// <summary>
        /// Parse AN file
        /// </summary>
        /// <param name="filePath">file path of AN file</param>
        /// <remarks>15 Sep 2015</remarks>
        public void Parse(string filePath)
        {
            // When reading fails, Records is left as it was.
            Data = FileIO.Read(filePath);

            if (Data == null)
                return;

            IRecordInfo recordInfo = new RecordInfoExtractor();
            RecordFactoryBinaryHistorical factory = new RecordFactoryBinaryHistorical(recordInfo);

            // Parse TOC data into TransactionContentTable for processing.
            TransactionContentTable tct = new TransactionContentTable(recordInfo, Data);
            tct.Parse();
            // Test must run after Parse; if the table fails overall, no records are added.
            tct.Test();

            if (tct.OverallResult == GOV.CSD.ITL.NIST.Library.Enumerations.eOverallResult.eFail)
            {
                return;
            }

            // Records are taken as back-to-back slices of the file in table order, and
            // runningTotal is the offset where the next record begins.
            uint runningTotal = 0;
            int count = 0;
            foreach (TableItem ci in tct.Contents)
            {
                if (ci.Length == 0)
                    continue;

                byte[] recordData = new byte[ci.Length];
                // A table length that runs past the end of the file makes Array.Copy throw.
                Array.Copy(Data, (int)runningTotal, recordData, 0, (int)ci.Length);

                TraditionalRecord rec;

                // Only the types in BinaryTypes (3 to 8) go to the binary factory; every other
                // type, listed or not, is read as tagged fields.
                if (recordInfo.BinaryTypes.Contains(ci.RecordType))
                {
                    rec = factory.MakeRecord(ci.RecordType, recordData);
                    rec.Parse();
                }
                else
                {
                    // Parse record manually if it's a Tagged record
                    TaggedFieldParser tp = new TaggedFieldParser(recordData);

                    // Parse record contents of tagged record type
                    List<TaggedField> taggedFields = new List<TaggedField>();
                    // Reads fields one after another until the parser reports nothing left,
                    // keeping them in file order.
                    while (tp.CanParse())
                    {
                        taggedFields.Add(tp.GetField());
                    }
                    TaggedRecord taggedRecord = new TaggedRecord(taggedFields) { Data = recordData, RecordType = ci.RecordType };
                    rec = taggedRecord;
                }

                // count numbers the records from zero within this call and is stored with each
                // one.
                Records.Add(new MetaDataRecord(rec, count++));
                runningTotal += ci.Length;
            }
        }

        /// <summary>
        /// Creates the folder first, so that OutputPath always names a folder that exists.
        /// </summary>
        private void SetupOutputDirectory(string path)
        {
            string outPath = Path.Combine(path, OutputFolder);
            Directory.CreateDirectory(outPath);
            OutputPath = outPath;
        }
    }
}
