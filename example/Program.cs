/*
 * Runs one analyzer object through a shared setup context, one job after another: unit diagnosis,
 * calibration, port idle, selector preset, standby, an I/V sweep and an I/V-t sampling. Every job
 * reads or changes state on that single analyzer, so each printout also shows what the jobs before
 * it left behind. The context is stored in Setup.GlobalContext and also held locally. The two
 * measurements share Print, which writes a header of datum names and then one line per row as rows
 * arrive.
 */
using System;
using System.Threading;
using System.IO;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Stubs;

namespace Agilent.B1500.Example
{
    /// <summary>
    /// Does the host's part: joins the analyzer stand-in to a context and runs each job once, except the automatic calibration.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            AnalyzerStandIn analyzer = new AnalyzerStandIn("B1511B,0;B1517A,0;B1525A,0");
            analyzer.FailingSlots.Add(2);
            // Moves saved function modules into a folder under the temp path, so any module
            // FunctionModule saves or loads in this run uses it instead of the default folder
            // under local application data.
            FunctionModule.Folder = Path.Combine(Path.GetTempPath(), "b1500-example");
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
                // WaitOne returns false when 100 ms pass with no signal, which keeps the loop
                // going. Calibrating is only read after a signal, so the loop ends at the first
                // state change seen while calibration is no longer running.
                while (!calibration.StateChanged.WaitOne(100) || calibration.Calibrating)
                {
                }
                for (int i = 0; i < calibration.Count; i++)
                {
                    CalibrationItem item = (CalibrationItem) calibration[i];
                    Console.WriteLine("  {0}: {1} {2}", item.Target, item.Result, item.Notes);
                }
            }

            // the failed slot stays masked until it passes: unmask it for the jobs below
            context.Configuration.Unmask(Instrumentation.Models.ValraNix.Intrinsics.ModuleSlot.Of(2));

            Console.WriteLine("Port control:");
            // Command renders this as "DV 1,0,1.5,0.01" in invariant culture: channel 1, range 0,
            // 1.5 V output, 0.01 compliance. SMU1 is then set before Idle, so the two printouts
            // can show what Idle changes.
            context.Cuio.Write(new Instrumentation.Models.ValraNix.Intrinsics.Command("DV", 1, 0, 1.5, 0.01));
            Console.WriteLine("  SMU1 before idle: {0} {1}", analyzer[1].Mode, analyzer[1].Value);
            new PortControl(context).Idle();
            Console.WriteLine("  SMU1 after idle:  {0} {1}", analyzer[1].Mode, analyzer[1].Value);
        
            Console.WriteLine("Selector preset (SMU1 SMU fixed on channel 1, SMU2 aux based on channel 2):");
            SelectorPresetManager.Sync();
            SelectorSwitching switching = SelectorPresetManager.SelectorSwitching;
            switching.Enabled = true;
            switching[0].Unit = new SmuDescriptor("SMU1");
            switching[1].Unit = new SmuDescriptor("SMU2");
            switching[1].SelectorSwitching = SelectorSwitchingItem.SwitchingOption.AuxBased;
            // Terminate, Reset and Sync drop the switching set just above, so the ports printed
            // next come from RestoreSelectorPreset and not from the items still held in memory.
            SelectorPresetManager.Terminate();
            SelectorPresetManager.Reset();
            SelectorPresetManager.Sync();
            SelectorPresetManager.RestoreSelectorPreset();
            // Skip(1) drops index 0, so the four printed values line up with the ports 1 to 4
            // named in the label.
            Console.WriteLine("  selector ports 1-4 (0 open, 1 SMU, 2 aux): {0}", string.Join(" ", analyzer.SelectorPorts.Skip(1)));
            // SelectorSwitching.Terminate opens every selector channel, so the standby and
            // measurement jobs below start with no selector connections.
            SelectorPresetManager.SelectorSwitching.Terminate();

            Console.WriteLine("Standby (SMU1 at 1.5 V, SMU2 at 1 mA):");
            StandbyChannelManager.Reset();
            StandbyChannelControl standby = StandbyChannelManager.Control;
            standby.Definition[0].Source = new QualifiedDouble(1.5);
            standby.Definition[0].Standby = true;
            standby.Definition[1].ModeIO = "I";
            // With ModeIO set to "I" above, this 1E-3 is a current of 1 mA and not a voltage.
            standby.Definition[1].Source = new QualifiedDouble(1E-3);
            standby.Definition[1].Standby = true;
            standby.StandbyOn();
            new PortControl(context).Idle();
            Console.WriteLine("  on, after idle: SMU1 {0} {1}, SMU2 {2} {3}", analyzer[1].Mode, analyzer[1].Value, analyzer[2].Mode, analyzer[2].Value);
            StandbyChannelManager.Terminate();
            Console.WriteLine("  off:            SMU1 {0} {1}, SMU2 {2} {3}", analyzer[1].Mode, analyzer[1].Value, analyzer[2].Mode, analyzer[2].Value);
        
            Console.WriteLine("I/V sweep (SMU1 0 to 1 V in 5 points, SMU2 at 0.5 V, 1 kOhm each):");
            IvSweepSetupFunction sweep = new IvSweepSetupFunction(context);
            sweep.Sweep.Primary.Sweep.Unit = new SmuDescriptor("SMU1");
            sweep.Sweep.Primary.Sweep.Stop = 1;
            sweep.Sweep.Primary.Sweep.Points = 5;
            SmuIvBiasSetup bias = new SmuIvBiasSetup(new SmuDescriptor("SMU2"));
            bias.Bias.Source = 0.5;
            sweep.Bias.Sequence.Add(bias);
            // The data the function collects is passed straight back as its selection, so GetData
            // below describes all of it.
            sweep.SelectData(sweep.CollectData());
            Print(sweep.GetData(), sweep.SetDataSinker, sweep.Invoke);

            Console.WriteLine("I/V-t sampling (SMU1 at 1 V, 4 points at 10 ms):");
            IvtSamplingSetupFunction sampling = new IvtSamplingSetupFunction(context);
            sampling.Sampling.Points = 4;
            sampling.Sampling.Interval = 0.01;
            SmuIvBiasSetup source = new SmuIvBiasSetup(new SmuDescriptor("SMU1"));
            source.Bias.Source = 1;
            sampling.Bias.Sequence.Add(source);
            sampling.SelectData(sampling.CollectData());
            Print(sampling.GetData(), sampling.SetDataSinker, sampling.Invoke);
        }

        /// <summary>
        /// The sinker is set before invoke runs, so every row the measurement produces reaches the
        /// console. invoke's result is printed as the completed flag.
        /// </summary>
        private static void Print(DatumDescriptorSet data, Action<DataSinkingMethod> setSinker, Func<bool> invoke)
        {
            Console.WriteLine("  " + string.Join("\t", Enumerable.Range(0, data.Count).Select(i => data[i].Name)));
            setSinker(row =>
            {
                // A null row ends the data and prints nothing. Each value is printed with four
                // significant digits, and its status letter is added only when it is not N, so 1.5
                // in compliance prints as 1.5C.
                if (row != null)
                    Console.WriteLine("  " + string.Join("\t", row.Select(v => v.Value.ToString("G4") + (v.Status == "N" ? "" : v.Status))));
                // Returning 0, which is not negative, lets the measurement go on to the next row.
                return 0;
            });
            Console.WriteLine("  completed: {0}", invoke());
        }
    }
}
