namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    /// <summary>
    /// A device named by its hardware type, hardware index and serial number.
    /// </summary>
    public class XL_DEVICE
    {
        public XL_HWTYPE HwType { get; set; }

        public int DevIndex { get; set; }

        public int SerialNumber { get; set; }
    }
}
