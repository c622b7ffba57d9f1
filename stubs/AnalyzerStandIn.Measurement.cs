namespace Agilent.B1500.Stubs
{
    public partial class AnalyzerStandIn
    {
        private void ExecuteMeasurement(string mnemonic, double[] p)
        {
            throw new System.ArgumentException(mnemonic);
        }
    }
}
