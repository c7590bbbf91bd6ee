// Stand-in for the XlDeviceAccess.Contracts library, which cannot be had: only what src calls.
using System;
using System.Collections.Generic;

namespace XlDeviceAccess.Contracts
{
    /// <summary>
    /// Ethernet access mode of a device.
    /// </summary>
    public enum EthernetAccessMode
    {
        None,
        XlAccessV2,
        XlAccessV3
    }

    /// <summary>
    /// How a device is connected.
    /// </summary>
    public enum ConnectionType
    {
        Unknown,
        Usb,
        EthernetOnly
    }

    /// <summary>
    /// A command the backend executes on a device.
    /// </summary>
    public interface IXlCommand
    {
    }

    /// <summary>
    /// A backend for the devices attached to this machine.
    /// </summary>
    public interface ILocalDeviceBackend : XlDeviceAccess.Api.IDeviceBackend
    {
    }

    /// <summary>
    /// What discovery tells of a device.
    /// </summary>
    public class DeviceBrief
    {
        public Guid Id { get; set; }
        public uint Type { get; set; }
        public uint HardwareIndex { get; set; }
        public uint SerialNumber { get; set; }
    }

    /// <summary>
    /// The full facts of a device.
    /// </summary>
    public class DeviceInfo : DeviceBrief
    {
        public uint ArticleNumber { get; set; }
        public Version DriverVersion { get; set; }
        public ConnectionType ConnectionType { get; set; }
        public EthernetAccessMode EthernetAccessMode { get; set; }
        public List<EthernetAccessMode> SupportedEthernetAccessModes { get; set; } = new List<EthernetAccessMode>();
        public List<ChannelInfo> Channels { get; set; } = new List<ChannelInfo>();
    }

    /// <summary>
    /// One channel (port) of a device.
    /// </summary>
    public class ChannelInfo
    {
        public uint TransceiverType { get; set; }
        public uint TransceiverHardwareRevision { get; set; }
    }
}
