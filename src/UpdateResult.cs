namespace ExtractGARLALIO
{
    /// <summary>
    /// What the update server's manifest says, compared with the running version.
    /// </summary>
    public class UpdateResult
    {
        public bool IsUpdateAvailable { get; set; }
        public bool Mandatory { get; set; }
        public string LatestVersion { get; set; }
        public string DownloadUrl { get; set; }
        public string Notes { get; set; }
    }
}
