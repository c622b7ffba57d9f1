using System;
using System.Globalization;
using System.Linq;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics
{
    /// <summary>
    /// A FLEX command the analyzer is sent.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// The command's FLEX text.
        /// </summary>
        string Text { get; }
    }

    /// <summary>
    /// A FLEX command of a mnemonic and its parameters, rendered in invariant culture.
    /// </summary>
    public class Command : ICommand
    {
        private readonly string mnemonic;
        private readonly object[] parameters;

        public Command(string mnemonic, params object[] parameters)
        {
            this.mnemonic = mnemonic;
            this.parameters = parameters;
        }

        public string Text
        {
            get
            {
                if (parameters.Length == 0)
                    return mnemonic;
                return mnemonic + " " + string.Join(",", parameters.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture)));
            }
        }
    }
}
