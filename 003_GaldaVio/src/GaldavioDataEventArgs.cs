using System.Collections.Generic;
using GaldaVio.Reader;

namespace GaldaVio;

/// <summary>
///     Class providing downloaded data and requested operation status.
/// </summary>
public sealed class GaldavioDataEventArgs : DataIoEventArgs
{
    /// <summary>
    ///     Container for downloaded card / control records.
    /// </summary>
    public new List<GaldavioDataList> DataList;
    /// <summary>
    ///     List of optional filenames, where downloaded records will be saved.
    /// </summary>
    public new List<string> FileName;

    /// <summary>
    ///     Constructor of a new object.
    /// </summary>
    public GaldavioDataEventArgs()
    {
        // Both lists start empty rather than null, so handlers can add to or enumerate them
        // without a null check.
        DataList = new List<GaldavioDataList>();
        FileName = new List<string>();
    }

    /// <summary>
    ///     Assignment operator.
    /// </summary>
    /// <param name="e">object to be copied into this instance.</param>
    public void Assign(GaldavioDataEventArgs e)
    {
        // Builds new lists from the source, so later adds or removes on either object do not
        // affect the other; the list items themselves stay shared.
        DataList = new List<GaldavioDataList>(e.DataList);
        FileName = new List<string>(e.FileName);
    }
}
