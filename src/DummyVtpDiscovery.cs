/*
 * VTP discovery whose Start does nothing, so this class never invokes the settable
 * GatewayDiscoveredAction.
 */
using System;
using System.Threading.Tasks;
using XlDeviceAccess.Vtp;

namespace Vector.HardwareConfigurator.XLApi
{
    public class DummyVtpDiscovery : IVtpDeviceDiscovery
    {
        public void Start()
        {
        }

        public Func<IGatewayConnectionInfo, Task> GatewayDiscoveredAction { get; set; }
    }
}
