/*
 * UnitDiagnosis over the default bench lists one item per installed slot, four in all. The GNDU
 * comes first, in slot 0. The second SMU reports model B1517A at revision 0. The SPGU's two
 * channels form a single target in slot 3.
 */
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using Xunit;

namespace Agilent.B1500.Tests
{
    public class UnitDiagnosisTests
    {
        [Fact]
        public void ListsOneItemPerInstalledSlot()
        {
            UnitDiagnosis diagnosis = new UnitDiagnosis(new Bench().Context);

            Assert.Equal(4, diagnosis.Count);
            UnitDiagnosisItem gndu = (UnitDiagnosisItem) diagnosis[0];
            UnitDiagnosisItem smu = (UnitDiagnosisItem) diagnosis[2];
            UnitDiagnosisItem spgu = (UnitDiagnosisItem) diagnosis[3];
            Assert.Equal(("GNDU", 0), (gndu.Target.ToString(), gndu.Slot.Number));
            Assert.Equal(("SMU2", "B1517A", "0"), (smu.Target.ToString(), smu.Model, smu.Revision));
            Assert.Equal(("PGU301,PGU302", 3), (spgu.Target.ToString(), spgu.Slot.Number));
        }
    }
}
