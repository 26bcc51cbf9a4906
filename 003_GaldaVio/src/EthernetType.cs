using System;

namespace GaldaVio;

/// <summary>
///     Addressing mode of network communication.
/// </summary>
[Serializable]
public enum EthernetType
{
    /// <summary>
    ///     Unicast addressing.
    /// </summary>
    Unicast = 0,

    /// <summary>
    ///     Multicast addressing.
    /// </summary>
    Multicast = 1
}
