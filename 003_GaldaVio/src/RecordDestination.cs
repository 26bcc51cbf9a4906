using System;
using System.Runtime.Serialization;
using GaldaVio.Common;

namespace GaldaVio;

/// <summary>
///     Collection of classes defining external target of downloaded punches.
/// </summary>
[Serializable]
[DataContract]
public struct RecordDestination
{
    /// <summary>
    ///     Type of target device where record data are expected to be delivered.
    /// </summary>
    [DataMember(IsRequired = false)]
    public ReaderDeviceType Type;
    /// <summary>
    ///     Optional and supplementary description of external device.
    ///     - device name for hardware device,
    ///     - file path and name for text file,
    ///     - dll file name for plugin, ...
    /// </summary>
    [DataMember(IsRequired = false)]
    public string Description;
}
