using System.Threading.Tasks;
using SQLite;

namespace Ralvolix.Core.Data
{
    /// <summary>
    /// The app's single database connection.
    /// </summary>
    public interface ISqliteConnectionFactory
    {
        /// <summary>
        /// Null until Init has finished.
        /// </summary>
        SQLiteAsyncConnection Connection { get; }

        /// <summary>
        /// Opens the database and creates its tables; later calls keep the first connection.
        /// </summary>
        Task Init();
    }
}
