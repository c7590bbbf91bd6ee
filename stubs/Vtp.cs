// Stand-in for the XlDeviceAccess.Vtp library, which cannot be had: only what src calls.
using System;
using System.Threading.Tasks;

namespace XlDeviceAccess.Vtp
{
    /// <summary>
    /// How to reach a discovered gateway.
    /// </summary>
    public interface IGatewayConnectionInfo
    {
    }

    /// <summary>
    /// Discovers gateways and reports each through GatewayDiscoveredAction.
    /// </summary>
    public interface IVtpDeviceDiscovery
    {
        void Start();
        Func<IGatewayConnectionInfo, Task> GatewayDiscoveredAction { get; set; }
    }
}
