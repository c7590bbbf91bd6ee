/*
 * Implements IXlApiService over an IDeviceBackend and addresses one current device through the
 * settable HwType and DevIndex pair. Single-device methods find that device by scanning the
 * backend's device details for a matching type and hardware index, and most of them throw
 * DeviceNotFoundException when nothing matches. SetHwTypeAndIndex or direct assignment selects the
 * device; until then DevIndex is null. Configurations are exchanged as protobuf Config messages:
 * reads parse the backend's byte model, and writes merge the caller's config with sections taken
 * from the device or the plugin default before writing. Hardware types and variants come from
 * IPluginApiService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Plugins;
using Google.Protobuf;
using Vector.Networkinterfaces.ConfigData.Device;
using Vector.Networkinterfaces.ConfigData.Uplink;
using XlDeviceAccess.Api;
using XlDeviceAccess.Contracts;
using XlDeviceAccess.Shared.DeviceCommands;

using HW_TYPE = Vector.HardwareConfigurator.ConfigurationCommon.XL_HWTYPE;

namespace Vector.HardwareConfigurator.XLApi
{
    public class PrototypeXlApiService : MarshalByRefObject, IXlApiService
    {
        /// <summary>
        /// Source of all device lists, models and commands; this class caches nothing, so each call
        /// queries the backend again.
        /// </summary>
        readonly IDeviceBackend backend;
        readonly IPluginApiService pluginApiService;
        /// <summary>
        /// How long SwitchEthernetVersion keeps polling for the new access mode before giving up.
        /// </summary>
        readonly TimeSpan switchEthernetVersionTimeout = TimeSpan.FromMinutes(1);

        public PrototypeXlApiService(IDeviceBackend backend, IPluginApiService pluginApiService)
        {
            this.backend = backend;
            this.pluginApiService = pluginApiService;
        }

        /// <summary>
        /// Together with DevIndex, selects the device that the parameterless methods act on;
        /// SetHwTypeAndIndex sets both.
        /// </summary>
        public HW_TYPE HwType { get; set; }

        public int? DevIndex { get; set; }

        /// <summary>
        /// Returns the first device detail whose type, converted to HW_TYPE, and hardware index
        /// both match, or null if none does; the list is fetched again on every call.
        /// </summary>
        DeviceInfo GetInfo(HW_TYPE type, int? hwIndex)
        {
            return backend.GetDeviceDetails().FirstOrDefault(info => new HW_TYPE((int)info.Type) == type && info.HardwareIndex == hwIndex);
        }

        DeviceInfo GetInfo()
        {
            return GetInfo(HwType, DevIndex);
        }

        /// <summary>
        /// Null when the selected device is not listed. Callers use it both as a presence test and
        /// as the id the backend expects.
        /// </summary>
        Guid? GetGuid()
        {
            return GetInfo()?.Id;
        }

        /// <summary>
        /// Keeps only devices that support XL Access V3 and pairs each with whether V3 is its
        /// active mode. The supported flag from InfoToTuple is dropped because this filter makes it
        /// always true.
        /// </summary>
        public List<Tuple<XL_DEVICE, bool>> GetAllV3CapableDevices()
        {
            return backend.GetDeviceDetails().Where(info => info.SupportedEthernetAccessModes.Contains(EthernetAccessMode.XlAccessV3)).Select(InfoToTuple).Select(t => new Tuple<XL_DEVICE, bool>(t.Item1, t.Item3)).ToList();
        }

        /// <summary>
        /// Lists every device with some Ethernet access mode active, as (device, V3 supported, V3
        /// active).
        /// </summary>
        public List<Tuple<XL_DEVICE, bool, bool>> GetAllEthernetDevices()
        {
            return backend.GetDeviceDetails().Where(info => info.EthernetAccessMode != EthernetAccessMode.None).Select(InfoToTuple).ToList();
        }

        public IEnumerable<DeviceInfo> GetAllDevices()
        {
            return backend.GetDeviceDetails();
        }

        /// <summary>
        /// The XL_DEVICE carries only type, hardware index and serial number. The first flag comes
        /// from the supported-mode list and the second from the current mode.
        /// </summary>
        Tuple<XL_DEVICE, bool, bool> InfoToTuple(DeviceInfo info)
        {
            return new Tuple<XL_DEVICE, bool, bool>(new XL_DEVICE
            {
                HwType = new HW_TYPE((int)info.Type),
                DevIndex = (int)info.HardwareIndex,
                SerialNumber = (int)info.SerialNumber
            }, info.SupportedEthernetAccessModes.Contains(EthernetAccessMode.XlAccessV3), info.EthernetAccessMode == EthernetAccessMode.XlAccessV3);
        }

        /// <summary>
        /// Any exception from the call is replaced by DeviceNotFoundException, so the original
        /// cause is lost. If the backend returns a lazily evaluated sequence, errors raised during
        /// enumeration reach the caller unchanged.
        /// </summary>
        public IEnumerable<DeviceInfo> GetConnectedDevices(int hwType, int hwIndex)
        {
            try
            {
                return backend.ConnectedDevices(hwType, hwIndex);
            }
            catch (Exception)
            {
                throw new DeviceNotFoundException("Could not find device.");
            }
        }

        /// <summary>
        /// Same list as GetAllV3CapableDevices, restricted to devices whose HwType equals type.
        /// </summary>
        public List<Tuple<XL_DEVICE, bool>> GetAllV3DevicesSameType(HW_TYPE type)
        {
            return GetAllV3CapableDevices().Where(d => d.Item1.HwType == type).ToList();
        }

        /// <summary>
        /// Resolves a type name through the plugin service; an unknown name yields
        /// XlHwTypeUndefined instead of an exception.
        /// </summary>
        public HW_TYPE ToHwTypeNum(string value)
        {
            var hwType = pluginApiService.GetHWType(value);
            if (hwType == null) return HW_TYPE.XlHwTypeUndefined;

            return new HW_TYPE((int)hwType.HWType);
        }

        /// <summary>
        /// Returns (transceiver type, transceiver hardware revision) for each channel of the
        /// selected device, in the backend's channel order.
        /// </summary>
        public List<Tuple<uint, uint>> GetHWRevision()
        {
            var info = backend.GetDeviceDetails().FirstOrDefault(d => new HW_TYPE((int)d.Type) == HwType && d.HardwareIndex == DevIndex);
            if (info == null)
            {
                throw new DeviceNotFoundException("Device not found.");
            }
            return info.Channels.Select(c => new Tuple<uint, uint>(c.TransceiverType, c.TransceiverHardwareRevision)).ToList();
        }

        /// <summary>
        /// Finds the device by type and serial number instead of hardware index, so it works
        /// without selecting a device first.
        /// </summary>
        public List<Tuple<uint, uint>> GetHWRevision(HW_TYPE hwType, int serialNumber)
        {
            var info = backend.GetDeviceDetails().FirstOrDefault(b => new HW_TYPE((int)b.Type) == hwType && b.SerialNumber == serialNumber);
            if (info == null)
            {
                throw new DeviceNotFoundException("Device not found.");
            }
            return info.Channels.Select(c => new Tuple<uint, uint>(c.TransceiverType, c.TransceiverHardwareRevision)).ToList();
        }

        /// <summary>
        /// A missing device maps to ConnectionType.Unknown rather than throwing.
        /// </summary>
        public ConnectionType GetConnectionInfo()
        {
            var info = GetInfo();
            if (info == null)
            {
                return ConnectionType.Unknown;
            }
            return info.ConnectionType;
        }

        /// <summary>
        /// Fetches the selected device's model by id and parses it as a Config; parse errors from
        /// malformed bytes propagate.
        /// </summary>
        public Config ReadGpbConfiguration()
        {
            var guid = GetGuid();
            if (!guid.HasValue)
            {
                throw new DeviceNotFoundException("Could not read configuration. Device not found.");
            }
            var buffer = backend.GetGpbModel(guid.Value);
            return Config.Parser.ParseFrom(buffer);
        }

        /// <summary>
        /// Matches on serial number alone, whatever the type, among discovered devices, and leaves
        /// HwType and DevIndex unchanged.
        /// </summary>
        public Config ReadGpbConfiguration(int serialNumber)
        {
            var device = backend.DiscoverDevices().FirstOrDefault(b => b.SerialNumber == serialNumber);

            if (device == null)
            {
                throw new DeviceNotFoundException(
                    $"Could not read configuration. No device with serial number {serialNumber:d6}' found.");
            }

            var buffer = backend.GetGpbModel(device.Id);
            return Config.Parser.ParseFrom(buffer);
        }

        /// <summary>
        /// Goes through ReadGpbConfiguration, so a missing device still throws. The result is the
        /// re-serialized Config, not the raw backend bytes.
        /// </summary>
        public byte[] ReadGpbConfigurationAsBuffer()
        {
            var config = ReadGpbConfiguration();
            if (config == null)
            {
                return null;
            }
            return config.ToByteArray();
        }

        /// <summary>
        /// Every write overload goes through InternalWriteGpbConfiguration with the selected
        /// DevIndex; only the hardware type can be overridden.
        /// </summary>
        public void WriteGpbConfiguration(Config gpbConfiguration)
        {
            InternalWriteGpbConfiguration(gpbConfiguration, HwType);
        }

        public void WriteGpbConfiguration(Config gpbConfiguration, HW_TYPE hwType)
        {
            InternalWriteGpbConfiguration(gpbConfiguration, hwType);
        }

        /// <summary>
        /// Parses the buffer first, so malformed bytes fail before any device lookup.
        /// </summary>
        public void WriteGpbConfiguration(byte[] gpbBuffer)
        {
            var gpbConfiguration = Config.Parser.ParseFrom(gpbBuffer);
            InternalWriteGpbConfiguration(gpbConfiguration, HwType);
        }

        /// <summary>
        /// Writes a config to the device of hwType at DevIndex. A null config writes the plugin
        /// default unchanged. Otherwise the sync, IEEE 1588 and monitor sections and the Ethernet
        /// uplink's address and service lists are replaced with the device's current values, so the
        /// caller's other settings, such as the bus setup, are what really changes. Backend
        /// XlExceptions become exceptions with user-facing messages.
        /// </summary>
        void InternalWriteGpbConfiguration(Config gpbConfiguration, HW_TYPE hwType)
        {
            var info = GetInfo(hwType, DevIndex);
            if (info == null)
            {
                throw new DeviceNotFoundException("Could not write configuration. Device not found.");
            }

            var isEthernetOnly = info.ConnectionType == ConnectionType.EthernetOnly;
            // True only for an Ethernet-only device given a config with no Ethernet uplink whose
            // AdminMode is set; a missing Host counts as none. It is computed from the caller's
            // config before merging, and it decides below whether a disconnect becomes
            // ExpectedDisconnectException.
            var isEthernetActive = isEthernetOnly && gpbConfiguration != null && gpbConfiguration.Host?.Uplink.Any(up => up.Type == UplinkType.Ethernet && up.AdminMode) != true;

            // we want only to keep the bus configuration, all the other configurations will be read from the device
            var defaultConfig = pluginApiService.GetHWVariants(hwType.ToString()).First().DefaultConfig;

            // defaultConfig comes from the first hardware variant of the type, and First throws if
            // the plugin lists none. It is fetched even when a config is given because it is the
            // fallback if the current model cannot be read.
            if (gpbConfiguration != null)
            {
                Config currentConfig = null;
                try
                {
                    // Any failure while reading or parsing the current model falls back to the
                    // default config instead of aborting the write.
                    currentConfig = Config.Parser.ParseFrom(backend.GetGpbModel(info.Id));
                }
                catch (Exception)
                {
                    currentConfig = defaultConfig;
                }

                // These three sections always come from the device or the default, overwriting
                // whatever the caller supplied.
                gpbConfiguration.TimeSynchronisation = currentConfig.TimeSynchronisation;
                gpbConfiguration.Ieee1588 = currentConfig.Ieee1588;
                gpbConfiguration.Monitor = currentConfig.Monitor;

                if (gpbConfiguration.Host != null && currentConfig.Host != null)
                {
                    var nextUplink = gpbConfiguration.Host.Uplink.FirstOrDefault(u => u.Type == UplinkType.Ethernet);
                    var currentUplink = currentConfig.Host.Uplink.FirstOrDefault(u => u.Type == UplinkType.Ethernet);
                    // Only the first Ethernet uplink on each side is used. Each list is cleared
                    // before copying, so entries are replaced rather than appended.
                    if (nextUplink != null && currentUplink != null)
                    {
                        //keep IP settings from currently configured device - 'gpbConfiguration' contains the default IP settings
                        nextUplink.Ethernet.Ipv4Config.Clear();
                        nextUplink.Ethernet.Ipv4Config.Add(currentUplink.Ethernet.Ipv4Config);
                        nextUplink.Ethernet.Service.Clear();
                        nextUplink.Ethernet.Service.Add(currentUplink.Ethernet.Service);
                        nextUplink.Ethernet.ServiceExtended.Clear();
                        nextUplink.Ethernet.ServiceExtended.Add(currentUplink.Ethernet.ServiceExtended);
                    }
                    // VN5620 doesn't have an uplink in the default config
                    else if (hwType.ToString() == "VN5620" && currentUplink != null)
                    {
                        // Reached when the outgoing config has no Ethernet uplink but the device
                        // has one; for this type the device's uplink is carried over with
                        // AdminMode switched off.
                        nextUplink = currentUplink;
                        nextUplink.AdminMode = false;
                        gpbConfiguration.Host.Uplink.Add(nextUplink);
                    }
                }
            }
            else
            {
                // A null input writes the unmodified default config, which is what FactoryReset
                // relies on.
                gpbConfiguration = defaultConfig;
            }

            try
            {
                // Only XlException is translated; other exceptions from serialization or the
                // backend propagate unchanged.
                backend.WriteGpbModel(info.Id, gpbConfiguration.ToByteArray());
            }
            catch (XlException e)
            {
                // Each status becomes a plain Exception with a user-readable message, except a
                // disconnect flagged by isEthernetActive, which gets the distinct
                // ExpectedDisconnectException type.
                switch (e.Status)
                {
                    case XlStatus.Busy:
                        throw new Exception(
                            "Device cannot be configured as another application uses the device already. "
                            + "Please close the other application and try again.");
                    case XlStatus.DisconnectedForConfiguration:
                        if (isEthernetActive)
                        {
                            throw new ExpectedDisconnectException(
                                "The written configuration does not support the devices ethernet connection. "
                                + "The device has been disconnected.\n"
                                + "In order to connect to this device again remove and reattach the power cable and then connect via USB.");
                        }
                        throw new Exception(
                            "The device could not activate the written configuration and has "
                            + "activated its default configuration instead.");
                    case XlStatus.DeviceConfigurationError:
                        throw new Exception(
                            "An error occurred while writing the configuration to the device. "
                            + "The device has loaded its fallback configuration.");
                    default:
                        // Keeps the backend's message text but not the exception object, so no
                        // inner exception is attached.
                        throw new Exception(
                            "An exception occurred while trying to write the configuration to the device: " + e.Message);
                }
            }

        }

        /// <summary>
        /// Sends an LED command for one port of the selected device; this method does not check
        /// portIndex.
        /// </summary>
        public void TwinklePort(int portIndex)
        {
            var guid = GetGuid();
            if (!guid.HasValue)
            {
                throw new DeviceNotFoundException("Could not twinkle port. Device not found.");
            }
            backend.ExecuteCommand(new TwinklePortLedCommand { DeviceId = guid.Value, PortIndex = portIndex });
        }

        /// <summary>
        /// Issues the switch command, then blocks the calling thread and polls once a second until
        /// the selected device reports the requested mode. A missing device entry just keeps the
        /// loop waiting. Because the deadline is checked before each poll, the TimeoutException
        /// comes up to about a second after the minute has passed.
        /// </summary>
        public void SwitchEthernetVersion(bool switchToV3Version)
        {
            var guid = GetGuid();
            if (!guid.HasValue)
            {
                throw new DeviceNotFoundException("Could not switch driver. Device not found.");
            }

            var accessMode = switchToV3Version ? EthernetAccessMode.XlAccessV3 : EthernetAccessMode.XlAccessV2;
            backend.ExecuteCommand(new SwitchEthernetVersionCommand { DeviceId = guid.Value, EthernetAccessMode = accessMode });
            var timeoutTime = DateTime.Now.Add(switchEthernetVersionTimeout);
            while (true)
            {
                if (DateTime.Now > timeoutTime)
                {
                    throw new TimeoutException("Switch driver timed out");
                }
                var info = GetInfo();
                if (info != null && info.EthernetAccessMode == accessMode)
                {
                    break;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// True only means the selected device currently appears in the device details.
        /// </summary>
        public bool IsDeviceConnected()
        {
            return GetGuid().HasValue;
        }

        /// <summary>
        /// With the default serialNumber of -1, any discovered device of the type counts; otherwise
        /// type and serial number must both match.
        /// </summary>
        public bool IsDeviceConnected(HW_TYPE hwType, int serialNumber = -1)
        {
            if (serialNumber != -1)
            {
                return backend.DiscoverDevices()
                    .FirstOrDefault(b => new HW_TYPE((int)b.Type) == hwType && b.SerialNumber == serialNumber) != null;
            }

            return backend.DiscoverDevices()
                .FirstOrDefault(b => new HW_TYPE((int)b.Type) == hwType) != null;
        }

        public int GetArticleNumber()
        {
            var info = GetInfo();
            if (info == null)
            {
                throw new DeviceNotFoundException("Could not get article number. Device not found.");
            }
            // Convert.ToInt32 throws rather than wraps when the value is outside the int range;
            // the same holds for GetSerialNumber.
            return Convert.ToInt32(info.ArticleNumber);

        }

        public int GetSerialNumber()
        {
            var info = GetInfo();
            if (info == null)
            {
                throw new DeviceNotFoundException("Could not get serial number. Device not found.");
            }
            return Convert.ToInt32(info.SerialNumber);
        }

        /// <summary>
        /// Selects the first discovered device with this serial number, whatever its type, and
        /// returns false without changing the selection if none exists. For example, serial 1234
        /// found as type 5 at index 0 sets HwType to 5 and DevIndex to 0.
        /// </summary>
        public bool SetHwTypeAndIndex(int serialNumber)
        {
            var device = backend.DiscoverDevices().FirstOrDefault(b => b.SerialNumber == serialNumber);
            if (device == null)
            {
                return false;
            }
            HwType = new HW_TYPE((int)device.Type);
            DevIndex = (int)device.HardwareIndex;
            return true;
        }

        /// <summary>
        /// Returns the major, minor and build parts of the selected device's driver version.
        /// </summary>
        public (uint Major, uint Minor, uint Build) GetDriverVersion()
        {
            var info = GetInfo();
            if (info == null)
            {
                throw new DeviceNotFoundException("Could not get driver version. Device not found.");
            }
            return ((uint)info.DriverVersion.Major, (uint)info.DriverVersion.Minor, (uint)info.DriverVersion.Build);
        }

        /// <summary>
        /// One backend command covers the backup, and no device has to be selected.
        /// </summary>
        public void BackUpAllV2Devices()
        {
            backend.ExecuteCommand(new BackupChannelbasedDevicesCommand());
        }

        public List<string> GetBackupVasetContents()
        {
            return backend.GetBackupVasetContents().ToList();
        }

        /// <summary>
        /// Writing a null config makes InternalWriteGpbConfiguration send the plugin default for
        /// HwType to the selected device. The cast selects the Config overload, because a bare null
        /// would also fit the byte[] overload.
        /// </summary>
        public void FactoryReset()
        {
            WriteGpbConfiguration((Config)null);
        }

        /// <summary>
        /// Selects the device by serial number, which changes HwType and DevIndex for all later
        /// calls, then signals ports 0 through 29 in turn.
        /// </summary>
        public void TwinklePorts(XL_DEVICE device)
        {
            if (!SetHwTypeAndIndex(device.SerialNumber))
            {
                throw new DeviceNotFoundException("Could not twinkle ports. Device not found.");
            }
            
            // Ports are identified one by one, up to a fixed number of ports.
            const int MAX_IDENTIFIABLE_PORTS = 30;
            
            // Failures on individual ports are swallowed, so the loop always tries all 30 indices.
            for (int i = 0; i < MAX_IDENTIFIABLE_PORTS; i++)
            {
                try
                {
                    TwinklePort(i);
                }
                catch (Exception)
                {
                    //ignored
                }
            }
        }
    }
}
