/*
 * Checks how a failed configuration write is reported. It forces the backend's write to throw an
 * XlException with a chosen status, then records what WriteGpbConfiguration throws. Each status is
 * expected to map to its own message or exception type. For DisconnectedForConfiguration, the
 * connection type decides which one.
 */
using Vector.HardwareConfigurator.Plugins;
using Vector.HardwareConfigurator.XLApi;
using Vector.Networkinterfaces.ConfigData.Device;
using XlDeviceAccess.Api;
using XlDeviceAccess.Contracts;
using Xunit;

namespace XLApi.Tests
{
    public class WriteErrorTests
    {
        /// <summary>
        /// Listing IDeviceBackend again re-implements the interface, so calls through it reach the
        /// new WriteGpbModel instead of the base one. Reads are inherited and give an empty model
        /// for the one device.
        /// </summary>
        class FailingWriteBackend : SimulatedDeviceBackend, IDeviceBackend
        {
            readonly XlStatus status;

            public FailingWriteBackend(XlStatus status, IEnumerable<DeviceInfo> devices) : base(devices)
            {
                this.status = status;
            }

            public new void WriteGpbModel(Guid deviceUid, byte[] data)
            {
                throw new XlException(status, "device said no");
            }
        }

        /// <summary>
        /// Each call builds one VN5640 with serial 1; select false leaves no device chosen.
        /// Record.Exception returns the thrown exception, or null when nothing throws.
        /// </summary>
        static Exception Write(XlStatus status, ConnectionType connection, bool select = true)
        {
            var backend = new FailingWriteBackend(status, new[] { new DeviceInfo { Id = Guid.NewGuid(), Type = 3, SerialNumber = 1, ConnectionType = connection } });
            var service = new PrototypeXlApiService(backend, new PluginApiService(new[]
            {
                new HwTypeDefinition { Name = "VN5640", HWType = 3, Variants = { new HwVariant { DefaultConfig = new Config() } } }
            }));
            if (select)
            {
                service.SetHwTypeAndIndex(1);
            }
            return Record.Exception(() => service.WriteGpbConfiguration(new Config { Host = new Host() }));
        }

        [Fact]
        public void MapsBackendStatusToMessages()
        {
            Assert.Contains("another application", Write(XlStatus.Busy, ConnectionType.Usb).Message);
            // On an Ethernet-only device the disconnect is expected as
            // ExpectedDisconnectException. On USB it is expected as a plain Exception, since
            // IsType requires the exact type.
            Assert.IsType<ExpectedDisconnectException>(Write(XlStatus.DisconnectedForConfiguration, ConnectionType.EthernetOnly));
            Assert.Contains("default configuration", Assert.IsType<Exception>(Write(XlStatus.DisconnectedForConfiguration, ConnectionType.Usb)).Message);
            Assert.Contains("fallback configuration", Write(XlStatus.DeviceConfigurationError, ConnectionType.Usb).Message);
            Assert.EndsWith(": device said no", Write(XlStatus.Error, ConnectionType.Usb).Message);
            // With nothing selected, DeviceNotFoundException is expected whatever status the
            // backend would give.
            Assert.IsType<DeviceNotFoundException>(Write(XlStatus.Busy, ConnectionType.Usb, select: false));
        }
    }
}
