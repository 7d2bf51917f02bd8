namespace DrateRix.Helpers
{
    /// <summary>
    /// Provide access to memory usage information.
    /// </summary>
    public interface IMemoryUsageService
    {
        /// <summary>
        /// The current memory usage.
        /// </summary>
        uint MemoryUsage();

        /// <summary>
        ///	The maximum amount of memory before warnings are displayed.
        /// </summary>
        uint MemoryLimit();

        /// <summary>
        ///	The amount of memory available.
        /// </summary>
        uint MemoryAvailable();
    }
}
