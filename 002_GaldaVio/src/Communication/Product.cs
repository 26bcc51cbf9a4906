using System;

namespace GaldaVio.Communication
{
  /// <summary>
  /// Defines a GaldaVio product.
  /// </summary>
  [Serializable]
  public struct Product
  {
    /// <summary>
    /// Product string.
    /// </summary>
    public string ProductString;
    /// <summary>
    /// Product family.
    /// </summary>
    public ProductFamily ProductFamily;
    /// <summary>
    /// Product type.
    /// </summary>
    public ProductType ProductType;
    /// <summary>
    /// Product interface.
    /// </summary>
    public ProductInterface ProductInterface;
    /// <summary>
    /// Product configuration.
    /// </summary>
    public UInt16 ProductConfiguration;
    /// <summary>
    /// Board version.
    /// </summary>
    public byte BoardVersion;
  }
}
