using System;

namespace GaldaVio.Reader;

/// <summary>
///     Event arguments for completion of an instruction execution.
/// </summary>
internal sealed class InstructionEventArgs : EventArgs
{
    /// <summary>
    ///     Identification of station which this instruction referred to.
    /// </summary>
    public string StationNumber;
    /// <summary>
    ///     Identification of card which this instruction referred to.
    /// </summary>
    public string CardNumber;

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    /// <param name="stationNumber">GaldaVio station identification.</param>
    /// <param name="cardNumber">SICard identification.</param>
    public InstructionEventArgs(string stationNumber, string cardNumber)
    {
        // Both values are stored exactly as passed; null or empty numbers are not checked here.
        StationNumber = stationNumber;
        CardNumber = cardNumber;
    }
}
