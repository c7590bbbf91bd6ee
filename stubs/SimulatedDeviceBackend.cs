// Stand-in for the device driver and the devices attached to it, which these machines lack. It
// simulates the devices it is constructed with; all it returns comes from them and from its calls.
using System;
using System.Collections.Generic;
using System.Linq;
using XlDeviceAccess.Contracts;
using XlDeviceAccess.Shared.DeviceCommands;

namespace XlDeviceAccess.Api
{
    /// <summary>
    /// Simulates the devices handed to it: keeps written configurations, twinkled ports, Ethernet
    /// access modes and backups.
    /// </summary>
    public class SimulatedDeviceBackend : ILocalDeviceBackend
    {
        readonly List<DeviceInfo> devices;
        readonly Dictionary<Guid, byte[]> models = new Dictionary<Guid, byte[]>();
        readonly List<string> backups = new List<string>();

        public SimulatedDeviceBackend(IEnumerable<DeviceInfo> devices)
        {
            this.devices = devices.ToList();
        }

        /// <summary>
        /// Each port that twinkled, in order.
        /// </summary>
        public List<(Guid DeviceId, int PortIndex)> TwinkledPorts { get; } = new List<(Guid, int)>();

        DeviceInfo Find(Guid id)
        {
            return devices.FirstOrDefault(d => d.Id == id) ?? throw new XlException(XlStatus.Error, $"No device {id}.");
        }

        public IEnumerable<DeviceBrief> DiscoverDevices()
        {
            return devices.Select(d => new DeviceBrief { Id = d.Id, Type = d.Type, HardwareIndex = d.HardwareIndex, SerialNumber = d.SerialNumber }).ToList();
        }

        public IEnumerable<DeviceInfo> GetDeviceDetails()
        {
            return devices.ToList();
        }

        public IEnumerable<DeviceInfo> ConnectedDevices(int hwType, int hwIndex)
        {
            var found = devices.Where(d => d.Type == hwType && d.HardwareIndex == hwIndex).ToList();
            if (found.Count == 0)
            {
                throw new XlException(XlStatus.Error, $"No device of type {hwType} with index {hwIndex} connected.");
            }
            return found;
        }

        public byte[] GetGpbModel(Guid deviceUid)
        {
            Find(deviceUid);
            return models.TryGetValue(deviceUid, out var data) ? data : new byte[0];
        }

        public void WriteGpbModel(Guid deviceUid, byte[] data)
        {
            Find(deviceUid);
            models[deviceUid] = data;
        }

        public void ExecuteCommand(IXlCommand command)
        {
            switch (command)
            {
                case TwinklePortLedCommand twinkle:
                    var device = Find(twinkle.DeviceId);
                    if (twinkle.PortIndex < 0 || twinkle.PortIndex >= device.Channels.Count)
                    {
                        throw new XlException(XlStatus.Error, $"Device {device.SerialNumber} has no port {twinkle.PortIndex}.");
                    }
                    TwinkledPorts.Add((device.Id, twinkle.PortIndex));
                    break;
                case SwitchEthernetVersionCommand switchVersion:
                    device = Find(switchVersion.DeviceId);
                    if (!device.SupportedEthernetAccessModes.Contains(switchVersion.EthernetAccessMode))
                    {
                        throw new XlException(XlStatus.Error, $"Device {device.SerialNumber} does not support {switchVersion.EthernetAccessMode}.");
                    }
                    device.EthernetAccessMode = switchVersion.EthernetAccessMode;
                    break;
                case BackupChannelbasedDevicesCommand _:
                    backups.Clear();
                    backups.AddRange(devices.Where(d => d.EthernetAccessMode == EthernetAccessMode.XlAccessV2)
                        .Select(d => $"type {d.Type}, serial number {d.SerialNumber:d6}"));
                    break;
                default:
                    throw new XlException(XlStatus.Error, $"Unknown command {command}.");
            }
        }

        public IEnumerable<string> GetBackupVasetContents()
        {
            return backups.ToList();
        }
    }
}
