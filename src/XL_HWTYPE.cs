using System.Collections.Generic;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    /// <summary>
    /// A hardware type, made from its number and compared by value. ToString gives the name of a
    /// known type and the number of any other.
    /// </summary>
    public readonly struct XL_HWTYPE
    {
        static readonly Dictionary<int, string> Names = new Dictionary<int, string>
        {
            { 1, "VN1640" },
            { 2, "VN5620" },
            { 3, "VN5640" }
        };

        public static readonly XL_HWTYPE XlHwTypeUndefined = new XL_HWTYPE(0);

        readonly int value;

        public XL_HWTYPE(int value)
        {
            this.value = value;
        }

        public override bool Equals(object obj)
        {
            return obj is XL_HWTYPE other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value;
        }

        public static bool operator ==(XL_HWTYPE left, XL_HWTYPE right)
        {
            return left.value == right.value;
        }

        public static bool operator !=(XL_HWTYPE left, XL_HWTYPE right)
        {
            return left.value != right.value;
        }

        public override string ToString()
        {
            return Names.TryGetValue(value, out var name) ? name : value.ToString();
        }
    }
}
