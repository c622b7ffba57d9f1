/*
 * Tests drive PortControl on a simulated bench and check the exact commands it sends. Retained
 * ports are cleared in reverse order of retention. Every port is then zeroed, and the sequence
 * ends with an operation-complete query. A second test shows that Idle(false) leaves an error
 * status in place, while SetUp clears it.
 */
using System.Linq;
using Agilent.B1500.Instrumentation.Models.ValraNix.Functions;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Xunit;

namespace Agilent.B1500.Tests
{
    public class PortControlTests
    {
        [Fact]
        public void IdleDampsRetainedPortsInReverseThenIdlesEveryPort()
        {
            Bench bench = new Bench();
            ISetupContext context = bench.Context;
            // SMU1 is forced to a voltage and SMU2 to a current directly through Cuio. Both are
            // then retained, so Idle has ports to release.
            context.Cuio.Write(new Command("DV", 1, 0, 1.5, 0.01));
            context.Cuio.Write(new Command("DI", 2, 0, 1E-3, 2));
            context.Retention.Add(context.Configuration.Ports[1]);
            context.Retention.Add(context.Configuration.Ports[2]);
            // Marks where Idle's commands begin, so the setup writes above are skipped.
            int sent = bench.Analyzer.Received.Length;

            new PortControl(context).Idle();

            // The CL commands run last-retained first, then DZ follows port-map order, including
            // ports 301 and 302.
            Assert.Equal(new[] { "CL 2", "CL 1", "DZ 1", "DZ 2", "DZ 301", "DZ 302", "*OPC?" }, bench.Analyzer.Received.Skip(sent).Take(7));
            Assert.Equal(0, context.Retention.Count);
            // SMU2 was sourcing current, yet after idling it reports V mode at 0.
            Assert.Equal(('V', 0.0), (bench.Analyzer[2].Mode, bench.Analyzer[2].Value));
        }

        [Fact]
        public void IdleClearsErrorsUnlessToldNot()
        {
            Bench bench = new Bench();
            // The XX command leaves status byte 32 set. Idle(false) keeps it, and SetUp brings it
            // back to 0.
            bench.Context.Cuio.Write(new Command("XX"));

            new PortControl(bench.Context).Idle(false);
            Assert.Equal(32, bench.Analyzer.ReadStatusByte());

            new PortControl(bench.Context).SetUp();
            Assert.Equal(0, bench.Analyzer.ReadStatusByte());
        }
    }
}
