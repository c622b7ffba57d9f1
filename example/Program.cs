using System;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Stubs;

namespace Agilent.B1500.Example
{
    /// <summary>
    /// Does the host's part: joins the analyzer stand-in to a context and runs each job once.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            AnalyzerStandIn analyzer = new AnalyzerStandIn("B1511B,0;B1517A,0;B1525A,0");
            analyzer.FailingSlots.Add(2);
            Setup.GlobalContext = new SetupContext(new Cuio(analyzer));
            ISetupContext context = Setup.GlobalContext;

            Console.WriteLine("Unit diagnosis:");
            UnitDiagnosis diagnosis = new UnitDiagnosis(context);
            for (int i = 0; i < diagnosis.Count; i++)
            {
                UnitDiagnosisItem item = (UnitDiagnosisItem) diagnosis[i];
                Console.WriteLine("  slot {0}: {1} {2} rev {3}", item.Slot, item.Target, item.Model, item.Revision);
            }

            Console.WriteLine("Calibration (slot 2 set to fail):");
            using (Calibration calibration = new Calibration(context))
            {
                calibration.Calibrate();
                while (!calibration.StateChanged.WaitOne(100) || calibration.Calibrating)
                {
                }
                for (int i = 0; i < calibration.Count; i++)
                {
                    CalibrationItem item = (CalibrationItem) calibration[i];
                    Console.WriteLine("  {0}: {1} {2}", item.Target, item.Result, item.Notes);
                }
            }

            Console.WriteLine("Port control:");
            context.Cuio.Write(new Instrumentation.Models.ValraNix.Intrinsics.Command("DV", 1, 0, 1.5, 0.01));
            Console.WriteLine("  SMU1 before idle: {0} {1}", analyzer[1].Mode, analyzer[1].Value);
            new PortControl(context).Idle();
            Console.WriteLine("  SMU1 after idle:  {0} {1}", analyzer[1].Mode, analyzer[1].Value);
        }
    }
}
