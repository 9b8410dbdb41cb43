/*
 * Yacht details returned by YachtProperties.Get. The home location coordinates and Length are
 * nullable doubles, so they are null when the body omits them, while CallSign and Mmsi arrive as
 * strings.
 */
using System;

namespace TelbeTra.WebService
{
    public class YachtPropertiesGetResponseModel
    {
        public string YachtName { get; set; }
        public string Description { get; set; }
        public string HomeLocationName { get; set; }
        public double? HomeLocationLatitude { get; set; }
        public double? HomeLocationLongitude { get; set; }
        public string CallSign { get; set; }
        public string Mmsi { get; set; }
        public string Brand { get; set; }
        public string ModelName { get; set; }
        public string BoatType { get; set; }
        public string HullType { get; set; }
        public string EngineBrand { get; set; }
        public Double? Length { get; set; }
    }
}
