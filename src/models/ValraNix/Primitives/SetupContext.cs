namespace Agilent.B1500.Instrumentation.Models.ValraNix.Primitives
{
    /// <summary>
    /// What a setup runs on: the bus, the configuration of the analyzer and the ports retained after a measurement.
    /// </summary>
    public interface ISetupContext
    {
        Cuio Cuio { get; }

        Configuration Configuration { get; }

        ChannelUnitPortCollection Retention { get; }
    }

    /// <summary>
    /// A setup context whose configuration is read from the analyzer (UNT?); offline, no module is installed.
    /// </summary>
    public class SetupContext : ISetupContext
    {
        public SetupContext(Cuio cuio)
        {
            Cuio = cuio;
            string modules = string.Empty;
            try
            {
                modules = cuio.Query("UNT?");
            }
            catch (Spa.Primitives.ServiceInterface.OfflineOperationException)
            {
            }
            Configuration = new Configuration(modules);
            Retention = new ChannelUnitPortCollection();
        }

        public Cuio Cuio { get; private set; }

        public Configuration Configuration { get; private set; }

        public ChannelUnitPortCollection Retention { get; private set; }
    }
}
