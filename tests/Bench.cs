using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Stubs;
using Xunit;

namespace Agilent.B1500.Tests
{
    /// <summary>
    /// A stand-in and a context on it, as the host joins them; the bus between them reports each message.
    /// </summary>
    public class Bench : IBus
    {
        /// <summary>
        /// The modules of a default bench; tests name ports 1, 2, 301 and 302 on it.
        /// </summary>
        public const string Modules = "B1511B,0;B1517A,0;B1525A,0";

        public Bench(string modules = Modules)
        {
            Analyzer = new AnalyzerStandIn(modules);
            Context = new SetupContext(new Cuio(this));
        }

        public AnalyzerStandIn Analyzer { get; }

        public SetupContext Context { get; }

        /// <summary>
        /// Called with each message once the stand-in has taken it.
        /// </summary>
        public Action<string> Written { get; set; } = message => { };

        public void Write(string message)
        {
            Analyzer.Write(message);
            Written(message);
        }

        public string Read(int timeout)
        {
            return Analyzer.Read(timeout);
        }

        public byte ReadStatusByte()
        {
            return Analyzer.ReadStatusByte();
        }

        /// <summary>
        /// Records the rows <paramref name="function"/> sinks (null last); the sink answers <paramref name="sink"/> of the row count.
        /// </summary>
        public static T Record<T>(T function, List<IQualifiedDouble[]> rows, Func<T, int, int> sink) where T : MeasurementFunction
        {
            function.SetDataSinker(buffer =>
            {
                // Each buffer is cloned as recorded; the null that ends a run is kept as null.
                rows.Add(buffer == null ? null : (IQualifiedDouble[]) buffer.Clone());
                // Without a sink the answer is 0; the count already includes the row just added.
                return sink == null ? 0 : sink(function, rows.Count);
            });
            return function;
        }

        /// <summary>
        /// The values of datum <paramref name="name"/> of the measurement rows, in the order of <paramref name="data"/>.
        /// </summary>
        public static double[] Column(DatumDescriptorSet data, List<IQualifiedDouble[]> rows, string name)
        {
            // First throws when no datum has the name.
            int index = Enumerable.Range(0, data.Count).First(i => data[i].Name == name);
            // The null end marker is skipped, so the column has one value per measured row.
            return rows.Where(r => r != null).Select(r => r[index].Value).ToArray();
        }

        public static void Until(Func<bool> condition)
        {
            // Fails the test after 30 s instead of hanging it.
            Assert.True(SpinWait.SpinUntil(condition, 30000), "timed out");
        }
    }

    /// <summary>
    /// Gives each test a folder of its own for the saved modules, and removes it after.
    /// </summary>
    public abstract class ModuleFolderTest : IDisposable
    {
        protected ModuleFolderTest()
        {
            FunctionModule.Folder = Path.Combine(Path.GetTempPath(), "b1500-tests-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(FunctionModule.Folder))
                Directory.Delete(FunctionModule.Folder, true);
        }
    }
}
