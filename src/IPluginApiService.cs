using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Plugins
{
    /// <summary>
    /// Tells the hardware types the plugins know and their variants.
    /// </summary>
    public interface IPluginApiService
    {
        /// <summary>
        /// The hardware type of this name, or null for an unknown name.
        /// </summary>
        HwTypeDefinition GetHWType(string name);

        IEnumerable<HwVariant> GetHWVariants(string hwTypeName);
    }
}
