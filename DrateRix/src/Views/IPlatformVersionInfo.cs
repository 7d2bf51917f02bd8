namespace DrateRix.Views
{
    /// <summary>
    /// Interface to access OS version code for platforms with more that one version (android for instance)
    /// </summary>
    public interface IPlatformVersionInfo
    {
        /// <summary>
        /// Returns the OS version as a string.
        /// </summary>
        string GetOSVersion();
    }
}
