using System;
using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Key of the hardware configuration matrix: a product type and an operating mode, compared by
    /// value.
    /// </summary>
    internal struct ProductOpModeKey : IEquatable<ProductOpModeKey>
    {
        public ProductOpModeKey(ProductType productType, OperatingMode operatingMode)
        {
            ProductType = productType;
            OperatingMode = operatingMode;
        }

        public ProductType ProductType { get; }

        public OperatingMode OperatingMode { get; }

        public bool Equals(ProductOpModeKey other)
        {
            return ProductType == other.ProductType && OperatingMode == other.OperatingMode;
        }

        public override bool Equals(object obj)
        {
            // Null or a value of another type compares unequal.
            return obj is ProductOpModeKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR keeps swapped values apart. For example, (1,2)
            // hashes to 397^2 = 399, while (2,1) hashes to 794^1 = 795.
            return ((int)ProductType * 397) ^ (int)OperatingMode;
        }

        public override string ToString()
        {
            return $"{ProductType}/{OperatingMode}";
        }
    }
}
