/*
 * Supplies the record type numbers that Extractor.Parse uses to choose binary or tagged parsing: 3
 * to 8 are binary, while 1, 2 and the range 9 to 99 are tagged. Each getter builds a new array or
 * list on every call, so a caller can change the result without affecting later reads, and being
 * virtual they can be overridden.
 */
using System.Collections.Generic;
using GOV.CSD.ITL.NIST.Library;
using GOV.CSD.ITL.NIST.Library.Classes;
using GOV.CSD.ITL.NIST.Library_AN.Records;
using System.Linq;

namespace AN_Extractor
{
    public class RecordInfoExtractor : IRecordInfo
    {
        public virtual uint[] BinaryTypes
        {
            get { return new uint[] { 3, 4, 5, 6, 7, 8 }; }
        }

        public virtual uint[] DeprecatedTypes
        {
            get { return new uint[] { }; }
        }

        public virtual uint[] FutureReservedTypes
        {
            get { return new uint[] { }; }
        }

        public virtual uint[] TaggedTypes
        {
            get
            {
                List<uint> recs = new List<uint> { 1, 2 };
                recs.AddRange(ListUtilities.GetListFromRange(9, 99));

                return recs.ToArray();
            }
        }

        public virtual uint[] ImageTypes
        {
            get
            {
                // Starts from the tagged types and removes the listed numbers; List.Remove does
                // nothing when a value is not present.
                List<uint> imageTypes = TaggedTypes.ToList();
                imageTypes.Remove(1);
                imageTypes.Remove(2);
                imageTypes.Remove(9);
                imageTypes.Remove(11);
                imageTypes.Remove(12);
                imageTypes.Remove(18);
                imageTypes.Remove(98);
                imageTypes.Remove(99);

                return imageTypes.ToArray();
            }
        }

        public virtual List<ValueRange> ReservedRanges
        {
            get { return new List<ValueRange>(); }
        }

        public virtual uint[] UnsupportedTaggedTypes
        {
            get { return new uint[] { }; }
        }
    }
}
