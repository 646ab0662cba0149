// Replaces the GOV.CSD.ITL.NIST library, which can't be had here: only what AN_Extractor calls.
using System.Collections.Generic;
using System.Linq;
using GOV.CSD.ITL.NIST.Library;
using GOV.CSD.ITL.NIST.Library_AN.Fields;
using GOV.CSD.ITL.NIST.Library_AN.Parser;

namespace GOV.CSD.ITL.NIST.Library_AN.Records
{
    public interface IRecordInfo
    {
        /// <summary>
        /// The record types read as binary records, of fixed-size fields; all others are tagged.
        /// </summary>
        uint[] BinaryTypes { get; }
    }

    public abstract class TraditionalRecord
    {
        protected TraditionalRecord()
        {
            Fields = new List<TraditionalField>();
        }

        public uint RecordType { get; set; }

        /// <summary>
        /// The record's bytes, from its first through its last.
        /// </summary>
        public byte[] Data { get; set; }

        public uint Length
        {
            get { return (uint)Data.Length; }
        }

        public List<TraditionalField> Fields { get; protected set; }

        /// <summary>
        /// The first field of that number that is a <typeparamref name="T"/>, or null.
        /// </summary>
        public T GetFirstOccurrenceByNumber<T>(uint fieldNumber) where T : TraditionalField
        {
            return Fields.OfType<T>().FirstOrDefault(field => field.FieldNumber == fieldNumber);
        }

        /// <summary>
        /// Reads Fields from Data.
        /// </summary>
        public abstract void Parse();
    }

    public class TaggedRecord : TraditionalRecord
    {
        public TaggedRecord(List<TaggedField> fields)
        {
            Fields = new List<TraditionalField>(fields);
        }

        public override void Parse()
        {
            TaggedFieldParser parser = new TaggedFieldParser(Data);
            Fields.Clear();
            while (parser.CanParse())
            {
                Fields.Add(parser.GetField());
            }
        }
    }

    public class BinaryRecord : TraditionalRecord
    {
        private readonly int[] fieldSizes;

        /// <param name="fieldSizes">The sizes in bytes of the record's fixed fields, in order.</param>
        public BinaryRecord(uint recordType, byte[] data, int[] fieldSizes)
        {
            RecordType = recordType;
            Data = data;
            this.fieldSizes = fieldSizes;
        }

        /// <summary>
        /// The fixed fields are numbered from 1 in order; the data after them is field 999.
        /// </summary>
        public override void Parse()
        {
            Fields.Clear();
            int offset = 0;
            for (int i = 0; i < fieldSizes.Length; i++)
            {
                Fields.Add(MakeField((uint)(i + 1), offset, fieldSizes[i]));
                offset += fieldSizes[i];
            }

            Fields.Add(MakeField(999, offset, Data.Length - offset));
        }

        private TraditionalField MakeField(uint fieldNumber, int offset, int size)
        {
            // A record shorter than its fixed fields leaves the missing ones short or empty.
            byte[] bytes = ByteUtilities.SubSection(Data, (ulong)offset, (ulong)size, true);
            return new TraditionalField(RecordType, fieldNumber, bytes, new List<SubField> { new SubField(new[] { bytes }) });
        }
    }
}
