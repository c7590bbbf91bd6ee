// Stand-in for the XlDeviceAccess.Api library, which cannot be had: only what src calls.
using System;
using System.Collections.Generic;
using XlDeviceAccess.Contracts;

namespace XlDeviceAccess.Api
{
    /// <summary>
    /// Status of a failed device call.
    /// </summary>
    public enum XlStatus
    {
        Error,
        Busy,
        DisconnectedForConfiguration,
        DeviceConfigurationError
    }

    /// <summary>
    /// A device call failed with a status.
    /// </summary>
    public class XlException : Exception
    {
        public XlException(XlStatus status, string message) : base(message)
        {
            Status = status;
        }

        public XlStatus Status { get; }
    }

    /// <summary>
    /// Reaches the devices: discovery, configuration and commands.
    /// </summary>
    public interface IDeviceBackend
    {
        IEnumerable<DeviceBrief> DiscoverDevices();
        IEnumerable<DeviceInfo> GetDeviceDetails();
        IEnumerable<DeviceInfo> ConnectedDevices(int hwType, int hwIndex);
        byte[] GetGpbModel(Guid deviceUid);
        void WriteGpbModel(Guid deviceUid, byte[] data);
        void ExecuteCommand(IXlCommand command);
        IEnumerable<string> GetBackupVasetContents();
    }
}
