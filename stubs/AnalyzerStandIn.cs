// A stand-in of the Agilent B1500 mainframe, the device this library drives: not the analyzer rebuilt,
// but a plain simulation behind the bus interface. It answers the FLEX commands this library sends: the
// queries UNT?, ERRX? and *OPC?, BC, AB, RCV, CA, CN, CL, DZ, DV, DI, ERSSP, and the measurement commands
// of AnalyzerStandIn.Measurement.cs; any other command, or a wrong argument, queues error 100.
// Every reply is computed from what it was sent: each SMU drives a resistor to ground.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Stubs
{
    /// <summary>
    /// The analyzer stand-in: modules, outputs, error queue, status byte and replies.
    /// </summary>
    public partial class AnalyzerStandIn : IBus
    {
        private readonly string[] modules;
        private readonly Dictionary<int, Output> outputs = new Dictionary<int, Output>();
        private readonly Queue<string> errors = new Queue<string>();
        private readonly Queue<string> replies = new Queue<string>();
        private readonly List<string> received = new List<string>();
        private DateTime busyUntil = DateTime.MinValue;
        private int calibratingSlot;

        /// <param name="modules">Installed modules as UNT? lists them: <c>B1511B,0;B1517A,0;B1525A,0</c>; the rest of the 10 slots is empty.</param>
        public AnalyzerStandIn(string modules)
        {
            this.modules = modules.Split(';').Concat(Enumerable.Repeat("0,0", 10)).Take(10).ToArray();
            for (int slot = 1; slot <= 10; slot++)
            {
                string model = this.modules[slot - 1].Split(',')[0];
                if (model == "B1525A")
                {
                    outputs[slot * 100 + 1] = new Output();
                    outputs[slot * 100 + 2] = new Output();
                }
                else if (model != "0")
                    outputs[slot] = new Output { Smu = model.StartsWith("B151") };
            }
        }

        /// <summary>
        /// How long CA keeps the analyzer busy.
        /// </summary>
        public TimeSpan CalibrationTime { get; set; }

        /// <summary>
        /// Every command received, in order.
        /// </summary>
        public string[] Received
        {
            get
            {
                lock (replies)
                    return received.ToArray();
            }
        }

        /// <summary>
        /// The status of selector ports 1 to 4 (index 0 unused): 0 open, 1 SMU, 2 aux.
        /// </summary>
        public int[] SelectorPorts { get; } = new int[5];

        /// <summary>
        /// The output of a channel.
        /// </summary>
        public Output this[int channel]
        {
            get { return outputs[channel]; }
        }

        /// <summary>
        /// The slots whose CA fails.
        /// </summary>
        public ISet<int> FailingSlots { get; } = new HashSet<int>();

        public void Write(string message)
        {
            lock (replies)
            {
                Tick();
                if (Busy && message != "AB")
                    throw new TimeoutException();
                foreach (string command in message.Split(';'))
                {
                    received.Add(command);
                    int space = command.IndexOf(' ');
                    string mnemonic = space < 0 ? command : command.Substring(0, space);
                    string[] args = space < 0 ? new string[0] : command.Substring(space + 1).Split(',');
                    try
                    {
                        Execute(mnemonic, args.Select(a => double.Parse(a, CultureInfo.InvariantCulture)).ToArray());
                    }
                    catch (Exception)
                    {
                        Error(100, "Undefined GPIB command.");
                    }
                }
            }
        }

        /// <summary>
        /// Serves the next reply. The stand-in answers at once, so when none is queued, none will come.
        /// </summary>
        public string Read(int timeout)
        {
            lock (replies)
            {
                Tick();
                if (Busy || replies.Count == 0)
                    throw new TimeoutException();
                return replies.Dequeue();
            }
        }

        public byte ReadStatusByte()
        {
            lock (replies)
                return (byte) (errors.Count > 0 ? 32 : 0);
        }

        private bool Busy
        {
            get { return calibratingSlot != 0; }
        }

        private void Execute(string mnemonic, double[] p)
        {
            switch (mnemonic)
            {
                case "UNT?":
                    replies.Enqueue(string.Join(";", modules));
                    break;
                case "ERRX?":
                    replies.Enqueue(errors.Count > 0 ? errors.Dequeue() : "0,\"No Error.\"");
                    break;
                case "*OPC?":
                    replies.Enqueue("1");
                    break;
                case "BC":
                    replies.Clear();
                    break;
                case "AB":
                    calibratingSlot = 0;
                    replies.Clear();
                    break;
                case "RCV":
                    Slot(p[0]);
                    break;
                case "CA":
                    calibratingSlot = Slot(p[0]);
                    busyUntil = DateTime.Now + CalibrationTime;
                    Tick();
                    break;
                case "CN":
                    outputs[(int) p[0]].Relay = true;
                    break;
                case "CL":
                    outputs[(int) p[0]].Relay = false;
                    outputs[(int) p[0]].Force('V', 0, 0);
                    break;
                case "DZ":
                    outputs[(int) p[0]].Force('V', 0, outputs[(int) p[0]].Compliance);
                    break;
                case "DV":
                case "DI":
                    Smu(p[0]).Force(mnemonic[1], p[2], p[3]);
                    break;
                case "ERSSP":
                    SelectorPorts[(int) p[0]] = p[1] >= 0 && p[1] <= 2 && p[0] >= 1 ? (int) p[1] : throw new ArgumentException();
                    break;
                default:
                    ExecuteMeasurement(mnemonic, p);
                    break;
            }
        }

        private int Slot(double slot)
        {
            if (slot < 1 || slot > 10 || modules[(int) slot - 1].StartsWith("0"))
                throw new ArgumentException();
            return (int) slot;
        }

        private Output Smu(double channel)
        {
            Output output = outputs[(int) channel];
            if (!output.Smu)
                throw new ArgumentException();
            return output;
        }

        private void Tick()
        {
            if (!Busy || DateTime.Now < busyUntil)
                return;
            if (FailingSlots.Contains(calibratingSlot))
                Error(760, "Self-calibration failed in slot " + calibratingSlot + ".");
            calibratingSlot = 0;
        }

        private void Error(int code, string message)
        {
            errors.Enqueue(code + ",\"" + message + "\"");
        }

        /// <summary>
        /// The state of one channel: relay, forced quantity (V or I), value, compliance and the resistor it drives.
        /// </summary>
        public class Output
        {
            public bool Smu;
            public bool Relay;
            public char Mode = 'V';
            public double Value;
            public double Compliance;
            public double Resistance = 1000;

            public void Force(char mode, double value, double compliance)
            {
                Mode = mode;
                Value = value;
                Compliance = compliance;
            }
        }
    }
}
