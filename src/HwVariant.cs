using Vector.Networkinterfaces.ConfigData.Device;

namespace Vector.HardwareConfigurator.Plugins
{
    /// <summary>
    /// A variant of a hardware type, with the configuration a factory reset writes.
    /// </summary>
    public class HwVariant
    {
        public Config DefaultConfig { get; set; }
    }
}
