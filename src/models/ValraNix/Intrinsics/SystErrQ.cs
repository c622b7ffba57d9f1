using System;
using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics
{
    /// <summary>
    /// ERRX?: reads and removes the oldest queued error.
    /// </summary>
    public class SystErrQ : ICommand
    {
        public string Text
        {
            get { return "ERRX?"; }
        }
    }

    /// <summary>
    /// The reply to ERRX?: <c>code,"message"</c>, code 0 when no error is queued.
    /// </summary>
    public class SystErrQR
    {
        public int Code { get; private set; }

        public string Message { get; private set; }

        public static SystErrQR Parse(string[] csv)
        {
            return new SystErrQR
            {
                Code = int.Parse(csv[0].Trim(), CultureInfo.InvariantCulture),
                Message = string.Join(",", csv, 1, csv.Length - 1).Trim().Trim('"'),
            };
        }
    }

    /// <summary>
    /// An error code of the analyzer.
    /// </summary>
    public class ErrorCode
    {
        public ErrorCode(int code)
        {
            Code = code;
        }

        public int Code { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is ErrorCode other && other.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code;
        }
    }
}
