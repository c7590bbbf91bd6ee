/*
 * Builds a simulated VN5640 on USB in XlAccessV2 with four channels and an Ethernet-only VN5620 in
 * XlAccessV3 with two. It stores a serialized default Config for each device in the backend, then
 * joins that backend with a plugin list carrying the same defaults into a PrototypeXlApiService.
 * Main runs each job once in a fixed order and prints what comes back. SetHwTypeAndIndex(1001)
 * chooses the device that the later parameterless calls act on. The backup runs before the switch,
 * so the VN5640 is still in XlAccessV2 when it is backed up.
 */
using System;
using System.Linq;
using Google.Protobuf;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Plugins;
using Vector.HardwareConfigurator.XLApi;
using Vector.Networkinterfaces.ConfigData.Device;
using Vector.Networkinterfaces.ConfigData.Uplink;
using XlDeviceAccess.Api;
using XlDeviceAccess.Contracts;

namespace XLApi.Example
{
    /// <summary>
    /// Joins the library's parts over two simulated devices and runs each job once.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// ArticleNumber is 7100 plus the type, so the VN5640 reports 7103. Channel i gets revision
        /// i % 2 + 1, so four channels read 1 2 1 2. The supported modes, not the current one,
        /// decide what the backend accepts on a switch.
        /// </summary>
        static DeviceInfo Device(uint type, uint serial, ConnectionType connection, EthernetAccessMode mode, int channels, params EthernetAccessMode[] supported)
        {
            return new DeviceInfo
            {
                Id = Guid.NewGuid(), Type = type, SerialNumber = serial, ArticleNumber = 7100 + type,
                DriverVersion = new Version(25, 10, 4), ConnectionType = connection, EthernetAccessMode = mode,
                SupportedEthernetAccessModes = supported.ToList(),
                Channels = Enumerable.Range(0, channels).Select(i => new ChannelInfo { TransceiverType = 300, TransceiverHardwareRevision = (uint)i % 2 + 1 }).ToList()
            };
        }

        static Uplink EthernetUplink(string address)
        {
            return new Uplink { Type = UplinkType.Ethernet, AdminMode = true, Ethernet = new Ethernet { Ipv4Config = { new Ipv4Config { Address = address } } } };
        }

        public static void Main()
        {
            var vn5640 = Device(3, 1001, ConnectionType.Usb, EthernetAccessMode.XlAccessV2, 4, EthernetAccessMode.XlAccessV2, EthernetAccessMode.XlAccessV3);
            var vn5620 = Device(2, 1002, ConnectionType.EthernetOnly, EthernetAccessMode.XlAccessV3, 2, EthernetAccessMode.XlAccessV3);
            var vn5640Default = new Config { TimeSynchronisation = new TimeSynchronisation { Enabled = true }, Host = new Host { Uplink = { EthernetUplink("192.168.1.10") } } };
            var vn5620Default = new Config { Ieee1588 = new Ieee1588 { Domain = 1 }, Host = new Host() };

            var backend = new SimulatedDeviceBackend(new[] { vn5640, vn5620 });
            // Seeding the backend before any read gives the reads below a stored model to parse;
            // an unwritten device would return an empty byte array.
            backend.WriteGpbModel(vn5640.Id, vn5640Default.ToByteArray());
            backend.WriteGpbModel(vn5620.Id, vn5620Default.ToByteArray());
            // The plugin names match XL_HWTYPE's names for types 3 and 2. Each type's single
            // variant holds the default that FactoryReset is expected to write back.
            var service = new PrototypeXlApiService(backend, new PluginApiService(new[]
            {
                new HwTypeDefinition { Name = "VN5640", HWType = 3, Variants = { new HwVariant { DefaultConfig = vn5640Default } } },
                new HwTypeDefinition { Name = "VN5620", HWType = 2, Variants = { new HwVariant { DefaultConfig = vn5620Default } } }
            }));

            Console.WriteLine("Devices:");
            foreach (var device in service.GetAllDevices())
            {
                // d6 pads the serial to six digits, so 1001 prints as 001001.
                Console.WriteLine($"  {new XL_HWTYPE((int)device.Type)} {device.SerialNumber:d6}: {device.ConnectionType}, {device.EthernetAccessMode}");
            }

            // The returned bool is ignored here; serial 1001 exists, so the selection succeeds.
            service.SetHwTypeAndIndex(1001);
            Console.WriteLine($"Selected {service.HwType} {service.GetSerialNumber():d6}: article {service.GetArticleNumber()}, driver {service.GetDriverVersion()}, "
                + $"connection {service.GetConnectionInfo()}, transceivers {string.Join(" ", service.GetHWRevision())}");
            Console.WriteLine($"Configuration: {service.ReadGpbConfiguration()}");

            service.WriteGpbConfiguration(new Config { Ieee1588 = new Ieee1588 { Domain = 7 }, Host = new Host { Uplink = { EthernetUplink("10.0.0.2") } } });
            Console.WriteLine($"Written and read back: {service.ReadGpbConfiguration()}");

            // Only SerialNumber is set. The tests expect one twinkle per port in port order, so
            // this prints 0 1 2 3.
            service.TwinklePorts(new XL_DEVICE { SerialNumber = 1001 });
            Console.WriteLine($"Twinkled ports: {string.Join(" ", backend.TwinkledPorts.Select(p => p.PortIndex))}");

            service.BackUpAllV2Devices();
            Console.WriteLine($"Backup: {string.Join("; ", service.GetBackupVasetContents())}");

            // Acts on the selected VN5640, whose supported modes include XlAccessV3; afterwards
            // both devices run in V3.
            service.SwitchEthernetVersion(true);
            Console.WriteLine($"Switched; runs in V3: {string.Join(", ", service.GetAllV3CapableDevices().Select(t => $"{t.Item1.SerialNumber:d6} {t.Item2}"))}");

            // The reset is expected to write the first variant's default, vn5640Default, over the
            // configuration written above.
            service.FactoryReset();
            Console.WriteLine($"After factory reset: {service.ReadGpbConfiguration()}");
        }
    }
}
