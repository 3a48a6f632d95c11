namespace AlsaNix
{
    /// <summary>
    /// Where the app finds its back-end and the PubNub channel it listens and registers pushes on.
    /// </summary>
    public static class AppSettings
    {
        public static string ServerAddress { get; set; } = "http://localhost:5080/";
        public static string PubNubChannel { get; set; } = "alsanix";
    }
}
