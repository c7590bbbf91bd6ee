/*
 * Checks the service over DummyLocalDeviceBackend, which is expected to show no devices, and maps
 * type names through a plugin list that knows only VN5620.
 */
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Plugins;
using Vector.HardwareConfigurator.XLApi;
using Xunit;

namespace XLApi.Tests
{
    public class NoDeviceTests
    {
        readonly PrototypeXlApiService service = new PrototypeXlApiService(new DummyLocalDeviceBackend(),
            new PluginApiService(new[] { new HwTypeDefinition { Name = "VN5620", HWType = 2 } }));

        [Fact]
        public void DummyBackendHasNoDevice()
        {
            Assert.Empty(service.GetAllDevices());
            Assert.False(service.IsDeviceConnected());
            Assert.Throws<DeviceNotFoundException>(() => service.ReadGpbConfiguration());
        }

        [Fact]
        public void ToHwTypeNumMapsKnownNamesOnly()
        {
            Assert.Equal(new XL_HWTYPE(2), service.ToHwTypeNum("VN5620"));
            // VN9999 is in neither the plugin list nor XL_HWTYPE's names, so XlHwTypeUndefined,
            // value 0, is expected.
            Assert.Equal(XL_HWTYPE.XlHwTypeUndefined, service.ToHwTypeNum("VN9999"));
        }
    }
}
