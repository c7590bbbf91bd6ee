/*
 * Exception thrown by the XL API service when no device matches the requested type, index or
 * serial number.
 */
using System;
using System.Runtime.Serialization;

namespace Vector.HardwareConfigurator.XLApi
{
    [Serializable]
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException(string message) : base(message) { }
        protected DeviceNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
