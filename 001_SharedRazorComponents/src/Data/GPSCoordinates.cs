/*
 * Holds a position in signed decimal degrees, as GetGPSCoordinates fills it from image metadata.
 */
using System.Web;

namespace SharedRazorComponents.Data
{
    public struct GPSCoordinates
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }
}
