// Stand-in for the XlDeviceAccess.Shared.DeviceCommands library, which cannot be had: only what src calls.
using System;
using XlDeviceAccess.Contracts;

namespace XlDeviceAccess.Shared.DeviceCommands
{
    /// <summary>
    /// Makes the LED of one port of a device twinkle.
    /// </summary>
    public class TwinklePortLedCommand : IXlCommand
    {
        public Guid DeviceId { get; set; }
        public int PortIndex { get; set; }
    }

    /// <summary>
    /// Switches a device to another Ethernet access mode.
    /// </summary>
    public class SwitchEthernetVersionCommand : IXlCommand
    {
        public Guid DeviceId { get; set; }
        public EthernetAccessMode EthernetAccessMode { get; set; }
    }

    /// <summary>
    /// Backs up every channel-based (XlAccessV2) device.
    /// </summary>
    public class BackupChannelbasedDevicesCommand : IXlCommand
    {
    }
}
