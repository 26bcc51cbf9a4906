using System.IO;

namespace GaldaVio.GPS
{
    /// <summary>
    /// Reads the track points and split times of a recorded route from a file's stream.
    /// </summary>
    public interface IRouteDataReader
    {
        RouteData ReadData(Stream stream);
    }
}
