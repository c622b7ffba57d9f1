// Part of the B1500 mainframe stand-in (a device, not rebuilt; see AnalyzerStandIn.cs): its measurements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Agilent.B1500.Stubs
{
    /// <summary>
    /// The stand-in's measurements: a staircase sweep (MM 2, 4, 5) or a sampling (MM 10) runs at XE and
    /// queues one data message per point, measured on the resistors the SMUs drive.
    /// </summary>
    public partial class AnalyzerStandIn
    {
        private readonly Dictionary<int, double[]> pulsedBiases = new Dictionary<int, double[]>();
        private readonly Dictionary<int, double[]> samplingSources = new Dictionary<int, double[]>();
        private readonly Dictionary<int, int> measuredQuantity = new Dictionary<int, int>();
        private double[] sweep;
        private double[] synchronous;
        private double[] sweepTiming = { 0, 0 };
        private double[] samplingTiming = { 0, 2E-3, 100 };
        private int[] measurement = { 1 };
        private bool timeStamp;
        private double clock;

        /// <summary>
        /// Whether the SPGU outputs run (SRP) or are stopped (SPP).
        /// </summary>
        public bool SpguRunning { get; private set; }

        private void ExecuteMeasurement(string mnemonic, double[] p)
        {
            switch (mnemonic)
            {
                case "WV":
                case "WI":
                    Smu(p[0]);
                    sweep = new[] { p[0], mnemonic[1], 0, p[3], p[3], p[4], p[5], p[6] };
                    synchronous = null;
                    break;
                case "PWV":
                case "PWI":
                    Smu(p[0]);
                    sweep = new[] { p[0], mnemonic[2], 1, p[3], p[4], p[5], p[6], p[7] };
                    synchronous = null;
                    break;
                case "WSV":
                case "WSI":
                    Smu(p[0]);
                    synchronous = new[] { p[0], p[2], p[3], p[4] };
                    break;
                case "PV":
                case "PI":
                    Smu(p[0]);
                    pulsedBiases[(int) p[0]] = new[] { mnemonic[1], p[2], p[3], p[4] };
                    break;
                case "MV":
                case "MI":
                    Smu(p[0]);
                    samplingSources[(int) p[0]] = new[] { mnemonic[1], p[2], p[3], p[4] };
                    break;
                case "MCC":
                    samplingSources.Clear();
                    break;
                case "WT":
                    sweepTiming = new[] { p[0], p[1] };
                    break;
                case "MT":
                    samplingTiming = new[] { p[0], p[1], p[2] };
                    break;
                case "MM":
                    measurement = p.Select(v => (int) v).ToArray();
                    foreach (int channel in measurement.Skip(1))
                        Smu(channel);
                    break;
                case "CMM":
                    Smu(p[0]);
                    measuredQuantity[(int) p[0]] = p[1] == 1 || p[1] == 2 ? (int) p[1] : throw new ArgumentException();
                    break;
                case "RI":
                    Smu(p[0]);
                    break;
                case "TSC":
                    timeStamp = p[0] == 1;
                    break;
                // These commands are accepted and dropped, so averaging, output format and pulse
                // timing never change a reply here, whereas the B1500 applies them.
                case "AV":
                case "FMT":
                case "PT":
                case "SIM":
                    break;
                case "SPV":
                    outputs[(int) p[0]].Force('V', p[3], 0);
                    break;
                case "SRP":
                case "SPP":
                    SpguRunning = mnemonic == "SRP";
                    break;
                case "XE":
                    if (measurement[0] == 10)
                        Sample();
                    else
                        Sweep();
                    break;
                default:
                    // An unknown mnemonic throws here, whereas the B1500 puts an error in its
                    // error queue for the host to read.
                    throw new ArgumentException(mnemonic);
            }
        }

        private void Sweep()
        {
            int points = (int) sweep[6];
            for (int point = 0; point < points; point++)
            {
                outputs[(int) sweep[0]].Force((char) sweep[1], Step(sweep[4], sweep[5], points, point), sweep[7]);
                if (synchronous != null)
                    outputs[(int) synchronous[0]].Force((char) sweep[1], Step(synchronous[1], synchronous[2], points, point), synchronous[3]);
                if (measurement[0] == 5)
                    Force(pulsedBiases, 2);
                // The time stamp advances only by hold plus delay per point, with no time spent
                // measuring, unlike the B1500.
                clock += sweepTiming[0] + sweepTiming[1];
                replies.Enqueue(Row());
            }
            if (sweep[2] == 1)
                outputs[(int) sweep[0]].Value = sweep[3];
            if (measurement[0] == 5)
                Force(pulsedBiases, 1);
        }

        private void Sample()
        {
            Force(samplingSources, 2);
            clock += samplingTiming[0];
            for (int point = 0; point < samplingTiming[2]; point++, clock += samplingTiming[1])
                replies.Enqueue(Row());
        }

        private void Force(Dictionary<int, double[]> sources, int value)
        {
            foreach (KeyValuePair<int, double[]> source in sources)
                outputs[source.Key].Force((char) source.Value[0], source.Value[value], source.Value[3]);
        }

        private static double Step(double start, double stop, int points, int point)
        {
            return points > 1 ? start + (stop - start) * point / (points - 1) : start;
        }

        /// <summary>
        /// One data message: the time stamp when TSC 1, then each MM channel's measured quantity.
        /// </summary>
        private string Row()
        {
            List<string> data = new List<string>();
            if (timeStamp)
                data.Add("NZT" + Format(clock));
            foreach (int channel in measurement.Skip(1))
            {
                Output output = outputs[channel];
                // Each value is worked out from the output's fixed resistance by Ohm's law and
                // clamped at compliance, instead of being measured on a device.
                double current = output.Mode == 'V' ? output.Value / output.Resistance : output.Value;
                double voltage = output.Mode == 'V' ? output.Value : output.Value * output.Resistance;
                bool limited = output.Mode == 'V' ? Math.Abs(current) > output.Compliance : Math.Abs(voltage) > output.Compliance;
                if (limited && output.Mode == 'V')
                    current = Math.Sign(current) * output.Compliance;
                else if (limited)
                    voltage = Math.Sign(voltage) * output.Compliance;
                bool measuresCurrent = measuredQuantity.TryGetValue(channel, out int quantity) ? quantity == 1 : output.Mode == 'V';
                data.Add((limited ? "C" : "N") + (char) ('A' + channel - 1) + (measuresCurrent ? "I" + Format(current) : "V" + Format(voltage)));
            }
            return string.Join(",", data);
        }

        private static string Format(double value)
        {
            return value.ToString("+0.000000E+00;-0.000000E+00", CultureInfo.InvariantCulture);
        }
    }
}
