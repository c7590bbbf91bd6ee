/*
 * Local device backend that reports no devices and does nothing. Every query returns an empty
 * sequence or an empty array, and model writes and commands are accepted and ignored without
 * raising an error. Code that consumes ILocalDeviceBackend through this class simply sees zero
 * devices, so lookups by type, index or serial number find nothing.
 */
using System.Collections.Generic;
using System.Linq;
using XlDeviceAccess.Contracts;

namespace Vector.HardwareConfigurator.XLApi
{
    public class DummyLocalDeviceBackend : ILocalDeviceBackend
    {
        public IEnumerable<DeviceBrief> DiscoverDevices()
        {
            return Enumerable.Empty<DeviceBrief>();
        }

        public IEnumerable<DeviceInfo> GetDeviceDetails()
        {
            return Enumerable.Empty<DeviceInfo>();
        }

        public IEnumerable<DeviceInfo> ConnectedDevices(int hwType, int hwIndex)
        {
            return Enumerable.Empty<DeviceInfo>();
        }

        public byte[] GetGpbModel(System.Guid deviceUid)
        {
            // An empty array rather than null, so a caller that parses the model gets a
            // zero-length buffer.
            return new byte[0];
        }

        public void WriteGpbModel(System.Guid deviceUid, byte[] data)
        {
        }

        public void ExecuteCommand(IXlCommand command)
        {
        }

        public IEnumerable<DeviceBrief> GetKnownDevices()
        {
            return Enumerable.Empty<DeviceBrief>();
        }

        public IEnumerable<string> GetBackupVasetContents()
        {
            return Enumerable.Empty<string>();
        }
    }
}
