namespace TelbeTra.WebService
{
    public static class Constants
    {
        /// <summary>
        /// Base address to which every endpoint name is appended; the ApiHost environment
        /// variable overrides it.
        /// </summary>
        public static string ApiHost => System.Environment.GetEnvironmentVariable("ApiHost") ?? "https://www.logbook-service.example/api/";
        public const string DateTimeFormat = "o";
    }
}
