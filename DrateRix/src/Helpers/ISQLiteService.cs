using SQLite;

namespace DrateRix.Helpers
{
    /// <summary>
    /// Provides SQLite driver and database engine instances.
    /// </summary>
    public interface ISQLiteService
    {
        /// <summary>
        /// Returns a new instance of the device SQLite driver.
        /// </summary>
        SQLiteAsyncConnection GetConnection();
    }
}
