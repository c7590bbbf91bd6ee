/*
 * Exercises the service against a simulated backend holding three devices: a VN5640 on USB in
 * XlAccessV2 that can switch to V3, an Ethernet-only VN5620 in V3, and a type-1 device with no
 * Ethernet mode. xUnit builds a new class instance for each test, so every test gets fresh
 * devices, Guids and an empty backend. Tests seed stored configurations straight into the backend,
 * select a device by serial number and call the service. They then check its answers or the
 * backend's recorded state.
 */
using Google.Protobuf;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Plugins;
using Vector.HardwareConfigurator.XLApi;
using Vector.Networkinterfaces.ConfigData.Device;
using Vector.Networkinterfaces.ConfigData.Uplink;
using XlDeviceAccess.Api;
using XlDeviceAccess.Contracts;
using Xunit;
using Monitor = Vector.Networkinterfaces.ConfigData.Device.Monitor;

namespace XLApi.Tests
{
    public class DeviceJobTests
    {
        /// <summary>
        /// These numbers match the Type values passed to Device below and XL_HWTYPE's names for 2
        /// and 3.
        /// </summary>
        static readonly XL_HWTYPE VN5620 = new XL_HWTYPE(2), VN5640 = new XL_HWTYPE(3);

        readonly DeviceInfo usbV2 = Device(3, 1001, ConnectionType.Usb, EthernetAccessMode.XlAccessV2, 4, EthernetAccessMode.XlAccessV2, EthernetAccessMode.XlAccessV3);
        readonly DeviceInfo ethernetV3 = Device(2, 1002, ConnectionType.EthernetOnly, EthernetAccessMode.XlAccessV3, 2, EthernetAccessMode.XlAccessV3);
        /// <summary>
        /// With mode None and no supported modes, this device is expected to be left out of the
        /// Ethernet and V3 lists.
        /// </summary>
        readonly DeviceInfo canOnly = Device(1, 1003, ConnectionType.Usb, EthernetAccessMode.None, 1);
        readonly SimulatedDeviceBackend backend;
        readonly PrototypeXlApiService service;

        public DeviceJobTests()
        {
            // The backend's ToList copies references, so it keeps these same DeviceInfo objects,
            // and changes it makes show on the fields above.
            backend = new SimulatedDeviceBackend(new[] { usbV2, ethernetV3, canOnly });
            // VN5620 gets two variants with domains 1 and 2, so FactoryReset's choice of the first
            // one is observable.
            service = new PrototypeXlApiService(backend, new PluginApiService(new[]
            {
                new HwTypeDefinition { Name = "VN5620", HWType = 2, Variants = { Variant(1), Variant(2) } },
                new HwTypeDefinition { Name = "VN5640", HWType = 3, Variants = { Variant(3) } }
            }));
        }

        /// <summary>
        /// Derived values: the article number is serial + 7000, so 1002 gives 8002, and the driver
        /// build equals the serial. Port i gets transceiver type 100 + i at revision 2.
        /// HardwareIndex is left at 0 for every device.
        /// </summary>
        static DeviceInfo Device(uint type, uint serial, ConnectionType connection, EthernetAccessMode mode, int ports, params EthernetAccessMode[] supported)
        {
            return new DeviceInfo
            {
                Id = Guid.NewGuid(), Type = type, SerialNumber = serial, ArticleNumber = serial + 7000,
                DriverVersion = new Version(25, 10, (int)serial), ConnectionType = connection, EthernetAccessMode = mode,
                SupportedEthernetAccessModes = supported.ToList(),
                Channels = Enumerable.Range(0, ports).Select(i => new ChannelInfo { TransceiverType = 100 + (uint)i, TransceiverHardwareRevision = 2 }).ToList()
            };
        }

        static HwVariant Variant(int domain)
        {
            return new HwVariant { DefaultConfig = new Config { Ieee1588 = new Ieee1588 { Domain = domain } } };
        }

        static Uplink EthernetUplink(bool enabled, string address)
        {
            return new Uplink { Type = UplinkType.Ethernet, AdminMode = enabled, Ethernet = new Ethernet { Ipv4Config = { new Ipv4Config { Address = address } } } };
        }

        /// <summary>
        /// Writes the bytes straight into the backend, so the service's own write rules do not
        /// touch the seeded configuration.
        /// </summary>
        void Store(DeviceInfo device, Config config)
        {
            backend.WriteGpbModel(device.Id, config.ToByteArray());
        }

        [Fact]
        public void ListsDevices()
        {
            Assert.Equal(3, service.GetAllDevices().Count());
            Assert.Equal(new[] { 1001, 1002 }, service.GetAllEthernetDevices().Select(t => t.Item1.SerialNumber));
            // 1001 supports V3 but runs V2, so it is listed with false, while 1002 already runs
            // V3.
            Assert.Equal(new[] { (1001, false), (1002, true) }, service.GetAllV3CapableDevices().Select(t => (t.Item1.SerialNumber, t.Item2)));
            Assert.Equal(1002, Assert.Single(service.GetAllV3DevicesSameType(VN5620)).Item1.SerialNumber);
        }

        [Fact]
        public void GetConnectedDevicesFindsOrThrows()
        {
            // All devices have HardwareIndex 0, so type 3 with index 0 finds usbV2. Index 1 makes
            // the backend throw XlException, which the service is expected to report as
            // DeviceNotFoundException.
            Assert.Equal(usbV2.Id, Assert.Single(service.GetConnectedDevices(3, 0)).Id);
            Assert.Throws<DeviceNotFoundException>(() => service.GetConnectedDevices(3, 1));
        }

        [Fact]
        public void SelectsBySerialAndTellsFacts()
        {
            Assert.True(service.SetHwTypeAndIndex(1002));
            // The failed selection keeps 1002 selected, which the following checks rely on.
            Assert.False(service.SetHwTypeAndIndex(9999));
            Assert.Equal(1002, service.GetSerialNumber());
            Assert.Equal(8002, service.GetArticleNumber());
            Assert.Equal((25u, 10u, 1002u), service.GetDriverVersion());
            Assert.Equal(ConnectionType.EthernetOnly, service.GetConnectionInfo());
            Assert.True(service.IsDeviceConnected());
            Assert.True(service.IsDeviceConnected(VN5620));
            // Serial 1001 belongs to a VN5640, so asking for it as a VN5620 fails.
            Assert.False(service.IsDeviceConnected(VN5620, 1001));
            // 1002 has two ports, giving transceiver types 100 and 101, each at revision 2.
            Assert.Equal(new[] { Tuple.Create(100u, 2u), Tuple.Create(101u, 2u) }, service.GetHWRevision());
            Assert.Equal(4, service.GetHWRevision(VN5640, 1001).Count);
        }

        [Fact]
        public void ReadsConfiguration()
        {
            var stored = new Config { Monitor = new Monitor { Enabled = true } };
            Store(usbV2, stored);
            service.SetHwTypeAndIndex(1001);
            // Protobuf messages compare by value, so this checks the parsed contents rather than
            // the instance.
            Assert.Equal(stored, service.ReadGpbConfiguration());
            Assert.Equal(stored, service.ReadGpbConfiguration(1001));
            Assert.Equal(stored.ToByteArray(), service.ReadGpbConfigurationAsBuffer());
            Assert.Throws<DeviceNotFoundException>(() => service.ReadGpbConfiguration(9999));
        }

        [Fact]
        public void WriteKeepsDeviceSettings()
        {
            var uplink = EthernetUplink(true, "device-ip");
            uplink.Ethernet.Service.Add(new Service { Name = "device-service" });
            Store(usbV2, new Config
            {
                TimeSynchronisation = new TimeSynchronisation { Enabled = true }, Ieee1588 = new Ieee1588 { Domain = 5 },
                Monitor = new Monitor { Enabled = true }, Host = new Host { Uplink = { uplink } }
            });
            service.SetHwTypeAndIndex(1001);
            // The caller sends domain 9 and a different address to see which values survive.
            service.WriteGpbConfiguration(new Config { Ieee1588 = new Ieee1588 { Domain = 9 }, Host = new Host { Uplink = { EthernetUplink(true, "caller-ip") } } });

            // The read-back is expected to keep the stored time synchronisation, domain 5,
            // monitor, address and service, dropping the caller's domain and address.
            var written = service.ReadGpbConfiguration();
            Assert.True(written.TimeSynchronisation.Enabled);
            Assert.Equal(5, written.Ieee1588.Domain);
            Assert.True(written.Monitor.Enabled);
            var ethernet = Assert.Single(written.Host.Uplink).Ethernet;
            Assert.Equal(new[] { new Ipv4Config { Address = "device-ip" } }, ethernet.Ipv4Config);
            Assert.Equal(new[] { new Service { Name = "device-service" } }, ethernet.Service);
        }

        [Fact]
        public void WriteGivesVN5620TheDeviceUplinkDisabled()
        {
            Store(ethernetV3, new Config { Host = new Host { Uplink = { EthernetUplink(true, "device-ip") } } });
            service.SetHwTypeAndIndex(1002);
            service.WriteGpbConfiguration(new Config { Host = new Host() });

            // The caller sent no uplink, yet the stored VN5620 uplink is expected back with
            // AdminMode false.
            Assert.Equal(EthernetUplink(false, "device-ip"), Assert.Single(service.ReadGpbConfiguration().Host.Uplink));

            service.SetHwTypeAndIndex(1001);
            // With 1001 selected, the type argument is expected to send the write to the VN5620,
            // serial 1002.
            service.WriteGpbConfiguration(new Config { Host = new Host() }, VN5620);
            Assert.Equal(EthernetUplink(false, "device-ip"), Assert.Single(service.ReadGpbConfiguration(1002).Host.Uplink));
        }

        [Fact]
        public void FactoryResetWritesFirstVariantDefault()
        {
            service.SetHwTypeAndIndex(1002);
            // 1002 is a VN5620, so the first variant's domain 1 is expected, not 2.
            service.FactoryReset();
            Assert.Equal(1, service.ReadGpbConfiguration().Ieee1588.Domain);
        }

        [Fact]
        public void TwinklesPortsOfDevice()
        {
            service.SetHwTypeAndIndex(1001);
            // Port 3 is the last of the four ports of 1001.
            service.TwinklePort(3);
            // Only the serial number is given; both ports of 1002 are expected, 0 then 1.
            service.TwinklePorts(new XL_DEVICE { SerialNumber = 1002 });
            Assert.Equal(new[] { (usbV2.Id, 3), (ethernetV3.Id, 0), (ethernetV3.Id, 1) }, backend.TwinkledPorts);
        }

        [Fact]
        public void SwitchesEthernetVersion()
        {
            service.SetHwTypeAndIndex(1001);
            service.SwitchEthernetVersion(true);
            // Checked on the test's own DeviceInfo because the backend changed that shared object.
            Assert.Equal(EthernetAccessMode.XlAccessV3, usbV2.EthernetAccessMode);
        }

        [Fact]
        public void BacksUpV2Devices()
        {
            service.BackUpAllV2Devices();
            // Only usbV2 runs XlAccessV2, and d6 pads 1001 to 001001.
            Assert.Equal(new[] { "type 3, serial number 001001" }, service.GetBackupVasetContents());
        }
    }
}
