using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Plugins
{
    /// <summary>
    /// A hardware type as a plugin describes it: its name, number and variants.
    /// </summary>
    public class HwTypeDefinition
    {
        public string Name { get; set; }

        public uint HWType { get; set; }

        public List<HwVariant> Variants { get; set; } = new List<HwVariant>();
    }
}
