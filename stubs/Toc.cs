// Replaces the GOV.CSD.ITL.NIST library, which can't be had here: only what AN_Extractor calls.
using System;
using System.Collections.Generic;
using System.Linq;
using GOV.CSD.ITL.NIST.Library;
using GOV.CSD.ITL.NIST.Library.Enumerations;
using GOV.CSD.ITL.NIST.Library_AN.Fields;
using GOV.CSD.ITL.NIST.Library_AN.Records;

namespace GOV.CSD.ITL.NIST.Library_AN.Parser.Toc
{
    public class TableItem
    {
        public TableItem(uint recordType, uint length)
        {
            RecordType = recordType;
            Length = length;
        }

        public uint RecordType { get; private set; }

        public uint Length { get; private set; }
    }

    /// <summary>
    /// The records of a transaction file as its Type-1 record lists them in field 1.003.
    /// </summary>
    public class TransactionContentTable
    {
        private readonly IRecordInfo recordInfo;
        private readonly byte[] data;
        private List<uint> listedTypes;

        public TransactionContentTable(IRecordInfo recordInfo, byte[] data)
        {
            this.recordInfo = recordInfo;
            this.data = data;
            Contents = new List<TableItem>();
        }

        /// <summary>
        /// The Type-1 record, then each listed record in file order, with the length from its
        /// own LEN field.
        /// </summary>
        public List<TableItem> Contents { get; private set; }

        /// <summary>
        /// eFail until Test() passes the table.
        /// </summary>
        public eOverallResult OverallResult { get; private set; }

        /// <summary>
        /// Fills Contents, stopping at the first record that can't be read.
        /// </summary>
        public void Parse()
        {
            Contents.Clear();
            listedTypes = null;
            try
            {
                Contents.Add(new TableItem(1, ReadLength(1, 0)));
                TaggedRecord typeOne = new TaggedRecord(new List<TaggedField>()) { Data = ByteUtilities.SubSection(data, 0, Contents[0].Length, true) };
                typeOne.Parse();
                TraditionalField cnt = typeOne.GetFirstOccurrenceByNumber<TraditionalField>(3);
                if (cnt != null)
                {
                    // The first subfield counts the records; each other one is a record's type and
                    // IDC.
                    listedTypes = cnt.SubFields.Skip(1)
                        .Select(sub => TaggedFieldParser.ParseNumber(sub.InformationItems[0].Data, 0, sub.InformationItems[0].Data.Length))
                        .ToList();
                }

                long offset = 0;
                foreach (uint recordType in listedTypes ?? new List<uint>())
                {
                    offset += Contents[Contents.Count - 1].Length;
                    Contents.Add(new TableItem(recordType, ReadLength(recordType, offset)));
                }
            }
            catch (FormatException)
            {
                // Contents ends before the record that can't be read, and Test() fails it.
            }
        }

        /// <summary>
        /// Passes when the Type-1 record has field 1.003 and every record it lists was read and
        /// ends within the data.
        /// </summary>
        public void Test()
        {
            bool complete = listedTypes != null && Contents.Count == listedTypes.Count + 1;
            OverallResult = complete && Contents.Sum(item => (long)item.Length) <= data.Length
                ? eOverallResult.ePass
                : eOverallResult.eFail;
        }

        /// <summary>
        /// A record's LEN: four bytes, big-endian, for a binary type; else its tagged field 001.
        /// </summary>
        /// <exception cref="FormatException">No LEN of that record type can be read there.</exception>
        private uint ReadLength(uint recordType, long offset)
        {
            if (offset + 4 > data.Length)
            {
                throw new FormatException(String.Format("No record at byte {0}", offset));
            }

            if (recordInfo.BinaryTypes.Contains(recordType))
            {
                return (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
            }

            TaggedField len = new TaggedFieldParser(data, (int)offset).GetField();
            if (len.RecordType != recordType || len.FieldNumber != 1)
            {
                throw new FormatException(String.Format("No LEN of a Type-{0} record at byte {1}", recordType, offset));
            }

            byte[] value = len.SubFields[0].InformationItems[0].Data;
            return TaggedFieldParser.ParseNumber(value, 0, value.Length);
        }
    }
}
