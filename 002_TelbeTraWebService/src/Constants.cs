namespace TelbeTra.WebService
{
    public static class Constants
    {
        /// <summary>
        /// Base address to which every endpoint name is appended.
        /// </summary>
        public const string ApiHost = "https://www.logbook-service.example/api/";
        public const string DateTimeFormat = "o";
    }
}
