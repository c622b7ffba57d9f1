/*
 * Supplies one NaN value for each datum descriptor it holds, writing them into a caller's buffer
 * at an offset and reporting how many slots it filled.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// Fills NaN for the selected data that no setup claims.
    /// </summary>
    public class NanDataGeneratorSet
    {
        public NanDataGeneratorSet(DatumDescriptorSet data)
        {
            DatumDscrs = data;
        }

        public DatumDescriptorSet DatumDscrs { get; private set; }

        /// <summary>
        /// Fills Count slots from offset onward, so the buffer needs offset + Count entries; for
        /// example, offset 3 with 2 descriptors fills indexes 3 and 4 and returns 2.
        /// </summary>
        public int Read(IQualifiedDouble[] buffer, int offset)
        {
            for (int i = 0; i < DatumDscrs.Count; i++)
                buffer[offset + i] = new QualifiedDouble(double.NaN);
            return DatumDscrs.Count;
        }

        public DatumDescriptorSet CloneDatumDscrs()
        {
            return RowReader.Copy(DatumDscrs);
        }
    }
}
