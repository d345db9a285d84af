namespace RevitPlugin.Utility
{
    /// <summary>
    /// Deserialized from manifest.json. DllLatestVersion is a zip name such as dlls.2.5.1.zip.
    /// </summary>
    internal class ManifestData
    {
        public string DllLatestVersion { get; set; }
        public string DllPreviousVersion { get; set; }
        public string MsiLatestVersion { get; set; }
        public string MsiPreviousVersion { get; set; }
    }
}
