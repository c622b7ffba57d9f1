using System;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Stubs;
using Xunit;

namespace Agilent.B1500.Tests
{
    /// <summary>
    /// A stand-in and a context on it, as the host joins them.
    /// </summary>
    public class Bench
    {
        public const string Modules = "B1511B,0;B1517A,0;B1525A,0";

        public Bench(string modules = Modules)
        {
            Analyzer = new AnalyzerStandIn(modules);
            Context = new SetupContext(new Cuio(Analyzer));
        }

        public AnalyzerStandIn Analyzer { get; }

        public SetupContext Context { get; }

        public static void Until(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, 30000), "timed out");
        }
    }
}
