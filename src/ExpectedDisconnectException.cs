/*
 * Exception thrown when a written configuration makes the device disconnect in a way the service
 * treats as an expected outcome.
 */
using System;
using System.Runtime.Serialization;

namespace Vector.HardwareConfigurator.XLApi
{
    [Serializable]
    public class ExpectedDisconnectException : Exception
    {
        public ExpectedDisconnectException(string message) : base(message) { }
        protected ExpectedDisconnectException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
