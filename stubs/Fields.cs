// Replaces the GOV.CSD.ITL.NIST library, which can't be had here: only what AN_Extractor calls.
using System.Collections.Generic;
using System.Linq;
using GOV.CSD.ITL.NIST.Library;
using GOV.CSD.ITL.NIST.Library_AN.Parser;

namespace GOV.CSD.ITL.NIST.Library_AN.Fields
{
    public class TraditionalField
    {
        private readonly byte[] bytes;

        public TraditionalField(uint recordType, uint fieldNumber, byte[] bytes, List<SubField> subFields)
        {
            RecordType = recordType;
            FieldNumber = fieldNumber;
            SubFields = subFields;
            this.bytes = bytes;
        }

        public uint RecordType { get; private set; }

        public uint FieldNumber { get; private set; }

        public List<SubField> SubFields { get; private set; }

        /// <summary>
        /// The field's bytes as they stand in its record: a tagged field's tag and value, without
        /// the separator that follows it.
        /// </summary>
        public List<byte> Write()
        {
            return new List<byte>(bytes);
        }
    }

    public class TaggedField : TraditionalField
    {
        /// <summary>
        /// Field 999 keeps its value whole; any other value is split into subfields at RS and
        /// their information items at US.
        /// </summary>
        public TaggedField(uint recordType, uint fieldNumber, byte[] bytes, byte[] value)
            : base(recordType, fieldNumber, bytes, fieldNumber == 999
                ? new List<SubField> { new SubField(new[] { value }) }
                : Split(value, TaggedFieldParser.RS).Select(sub => new SubField(Split(sub, TaggedFieldParser.US))).ToList())
        {
        }

        private static List<byte[]> Split(byte[] value, byte separator)
        {
            List<byte[]> parts = new List<byte[]>();
            int start = 0;
            for (int i = 0; i <= value.Length; i++)
            {
                if (i == value.Length || value[i] == separator)
                {
                    parts.Add(ByteUtilities.SubSection(value, (ulong)start, (ulong)(i - start), false));
                    start = i + 1;
                }
            }

            return parts;
        }
    }

    public class SubField
    {
        public SubField(IEnumerable<byte[]> items)
        {
            InformationItems = items.Select(data => new InformationItem(data)).ToList();
        }

        public List<InformationItem> InformationItems { get; private set; }
    }

    public class InformationItem
    {
        public InformationItem(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }
}
