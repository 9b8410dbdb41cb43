/*
 * Location and time sent as parameters alongside an uploaded picture.
 */
namespace TelbeTra.WebService
{
    public class PictureRequestModel
    {
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Timestamp { get; set; }
    }
}
