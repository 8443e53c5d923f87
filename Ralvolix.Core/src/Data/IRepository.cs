using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace Ralvolix.Core.Data
{
    /// <summary>
    /// One table of the local database.
    /// </summary>
    public interface IRepository<T> where T : class, new()
    {
        /// <summary>
        /// The table query, for composing a query before one async call.
        /// </summary>
        AsyncTableQuery<T> AsQueryable();

        Task<List<T>> GetAsync();

        /// <summary>
        /// Either filter may be null.
        /// </summary>
        Task<List<T>> GetAsync<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null);

        /// <summary>
        /// Null when no row has the primary key.
        /// </summary>
        Task<T> GetAsync(int id);

        Task<T> GetAsync(Expression<Func<T, bool>> predicate);

        Task<int> InsertAsync(T entity);

        Task<int> UpdateAsync(T entity);

        Task<int> DeleteAsync(T entity);

        Task<int> CountAsync();

        Task<int> DeleteAll();

        Task<List<TQ>> QueryAsync<TQ>(string sqlQuery, params object[] args) where TQ : class, new();
    }
}
