/*
 * Declares what a configuration tool calls to list interface devices, choose one, read and write
 * its protobuf Config, and run jobs such as twinkling, backup, version switch and factory reset.
 * As the tests use it, the parameterless members act on the device chosen by SetHwTypeAndIndex.
 * The overloads taking a type or serial number name their device directly.
 */
using System;
using System.Collections.Generic;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.Networkinterfaces.ConfigData.Device;
using XlDeviceAccess.Contracts;

namespace Vector.HardwareConfigurator.XLApi
{
    /// <summary>
    /// What a configuration tool calls to act on interface hardware.
    /// </summary>
    public interface IXlApiService
    {
        XL_HWTYPE HwType { get; set; }

        int? DevIndex { get; set; }

        /// <summary>
        /// The tests expect Item2 to be true when the device currently runs in XlAccessV3; a device
        /// that only supports V3 is listed with false.
        /// </summary>
        List<Tuple<XL_DEVICE, bool>> GetAllV3CapableDevices();

        List<Tuple<XL_DEVICE, bool, bool>> GetAllEthernetDevices();

        IEnumerable<DeviceInfo> GetAllDevices();

        /// <summary>
        /// The tests expect DeviceNotFoundException when no device has this type and hardware
        /// index.
        /// </summary>
        IEnumerable<DeviceInfo> GetConnectedDevices(int hwType, int hwIndex);

        List<Tuple<XL_DEVICE, bool>> GetAllV3DevicesSameType(XL_HWTYPE type);

        /// <summary>
        /// A name the plugins do not know is expected to give XlHwTypeUndefined.
        /// </summary>
        XL_HWTYPE ToHwTypeNum(string value);

        /// <summary>
        /// One (transceiver type, hardware revision) pair per channel; two channels of type 100 and
        /// 101 at revision 2 give (100, 2), (101, 2).
        /// </summary>
        List<Tuple<uint, uint>> GetHWRevision();

        List<Tuple<uint, uint>> GetHWRevision(XL_HWTYPE hwType, int serialNumber);

        ConnectionType GetConnectionInfo();

        Config ReadGpbConfiguration();

        Config ReadGpbConfiguration(int serialNumber);

        byte[] ReadGpbConfigurationAsBuffer();

        void WriteGpbConfiguration(Config gpbConfiguration);

        void WriteGpbConfiguration(Config gpbConfiguration, XL_HWTYPE hwType);

        void WriteGpbConfiguration(byte[] gpbBuffer);

        void TwinklePort(int portIndex);

        void SwitchEthernetVersion(bool switchToV3Version);

        bool IsDeviceConnected();

        bool IsDeviceConnected(XL_HWTYPE hwType, int serialNumber = -1);

        int GetArticleNumber();

        int GetSerialNumber();

        /// <summary>
        /// Returns false for an unknown serial number, and the previous selection stays in place.
        /// </summary>
        bool SetHwTypeAndIndex(int serialNumber);

        (uint Major, uint Minor, uint Build) GetDriverVersion();

        void BackUpAllV2Devices();

        List<string> GetBackupVasetContents();

        /// <summary>
        /// Expected to write the default configuration of the first variant of the selected
        /// device's type.
        /// </summary>
        void FactoryReset();

        /// <summary>
        /// Only SerialNumber is expected to matter; every port of that device twinkles, in port
        /// order.
        /// </summary>
        void TwinklePorts(XL_DEVICE device);
    }
}
