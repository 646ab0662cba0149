// Replaces the GOV.CSD.ITL.NIST library, which can't be had here: only what AN_Extractor calls.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using GOV.CSD.ITL.NIST.Library;
using GOV.CSD.ITL.NIST.Library_AN.Fields;
using GOV.CSD.ITL.NIST.Library_AN.Records;

namespace GOV.CSD.ITL.NIST.Library_AN.Parser
{
    /// <summary>
    /// Reads the fields of a tagged record one after another.
    /// </summary>
    public class TaggedFieldParser
    {
        internal const byte FS = 0x1C;
        internal const byte GS = 0x1D;
        internal const byte RS = 0x1E;
        internal const byte US = 0x1F;

        private readonly byte[] record;
        private int position;

        /// <param name="record">One whole record, ending with its FS.</param>
        public TaggedFieldParser(byte[] record) : this(record, 0)
        {
        }

        /// <summary>
        /// Starts at <paramref name="start"/>, for reading the first field of a record that lies
        /// inside a whole file.
        /// </summary>
        internal TaggedFieldParser(byte[] record, int start)
        {
            this.record = record;
            position = start;
        }

        public bool CanParse()
        {
            return position < record.Length;
        }

        /// <summary>
        /// Reads the field at the current position and moves past the separator after it. Field
        /// 999 runs to the record's closing FS, whatever bytes it holds.
        /// </summary>
        /// <exception cref="FormatException">The field has no tag "R.F:".</exception>
        public TaggedField GetField()
        {
            int start = position;
            int dot = Array.IndexOf(record, (byte)'.', start);
            int colon = Array.IndexOf(record, (byte)':', start);
            if (dot < 0 || colon < dot)
            {
                throw new FormatException(String.Format("No field tag at byte {0}", start));
            }

            uint recordType = ParseNumber(record, start, dot);
            uint fieldNumber = ParseNumber(record, dot + 1, colon);

            int valueStart = colon + 1;
            int valueEnd = valueStart;
            if (fieldNumber == 999)
            {
                valueEnd = record[record.Length - 1] == FS ? record.Length - 1 : record.Length;
            }
            else
            {
                while (valueEnd < record.Length && record[valueEnd] != GS && record[valueEnd] != FS)
                {
                    valueEnd++;
                }
            }

            position = valueEnd + 1;
            return new TaggedField(recordType, fieldNumber, Slice(start, valueEnd), Slice(valueStart, valueEnd));
        }

        /// <summary>
        /// The decimal number written in ASCII from <paramref name="start"/> up to
        /// <paramref name="end"/>.
        /// </summary>
        /// <exception cref="FormatException">The bytes are not a number.</exception>
        internal static uint ParseNumber(byte[] data, int start, int end)
        {
            uint number;
            if (!uint.TryParse(Encoding.ASCII.GetString(data, start, end - start), NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException(String.Format("No number at byte {0}", start));
            }

            return number;
        }

        private byte[] Slice(int start, int end)
        {
            return ByteUtilities.SubSection(record, (ulong)start, (ulong)(end - start), false);
        }
    }

    /// <summary>
    /// Makes binary records (Types 3 to 8), whose fields have fixed sizes.
    /// </summary>
    public class RecordFactoryBinaryHistorical
    {
        private readonly IRecordInfo recordInfo;

        public RecordFactoryBinaryHistorical(IRecordInfo recordInfo)
        {
            this.recordInfo = recordInfo;
        }

        /// <exception cref="ArgumentException">The type is not one of the binary types.</exception>
        public TraditionalRecord MakeRecord(uint recordType, byte[] data)
        {
            if (!recordInfo.BinaryTypes.Contains(recordType))
            {
                throw new ArgumentException(String.Format("Record type {0} is not binary", recordType));
            }

            // Field sizes in bytes: LEN and IDC, then the type's own fields before its data.
            switch (recordType)
            {
                case 7:
                    return new BinaryRecord(recordType, data, new[] { 4, 1 });
                case 8:
                    return new BinaryRecord(recordType, data, new[] { 4, 1, 1, 1, 1, 2, 2 });
                default:
                    return new BinaryRecord(recordType, data, new[] { 4, 1, 1, 6, 1, 2, 2, 1 });
            }
        }
    }
}
