/*
 * Looks up hardware types by exact, case-sensitive name in a list copied at construction. When
 * names repeat, the first match wins.
 */
using System.Collections.Generic;
using System.Linq;

namespace Vector.HardwareConfigurator.Plugins
{
    /// <summary>
    /// Answers from the hardware types handed to its constructor.
    /// </summary>
    public class PluginApiService : IPluginApiService
    {
        readonly List<HwTypeDefinition> hwTypes;

        public PluginApiService(IEnumerable<HwTypeDefinition> hwTypes)
        {
            this.hwTypes = hwTypes.ToList();
        }

        public HwTypeDefinition GetHWType(string name)
        {
            return hwTypes.FirstOrDefault(t => t.Name == name);
        }

        public IEnumerable<HwVariant> GetHWVariants(string hwTypeName)
        {
            // An unknown name gives an empty sequence rather than null, so callers can enumerate
            // the result without a check.
            return GetHWType(hwTypeName)?.Variants ?? Enumerable.Empty<HwVariant>();
        }
    }
}
