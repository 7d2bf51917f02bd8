/*
 * Gives shared code an async SQLite connection to DrateRix.db3 in the app's personal documents
 * folder, registered through DependencyService.
 */
using DrateRix.Helpers;
using SQLite;
using System;
using System.IO;
using Xamarin.Forms;

[assembly: Dependency (typeof(DrateRix.Droid.Helpers.SQLiteServiceDroid))]
namespace DrateRix.Droid.Helpers
{
    public class SQLiteServiceDroid : ISQLiteService
    {
        #region ISQLiteService implementation

        public SQLiteAsyncConnection GetConnection()
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var path = Path.Combine(documentsPath, "DrateRix.db3");

            // Each call creates a new connection object for the same file. The true argument makes
            // sqlite-net store DateTime values as ticks.
            return new SQLiteAsyncConnection(path, true);
        }

        #endregion

    }
}
