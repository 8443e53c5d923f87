/*
 * Generic asynchronous CRUD over the SQLite table mapped to T, built on sqlite-net's
 * SQLiteAsyncConnection. Every call reads the connection from the injected factory, so the
 * factory's Init must have completed first: Connection is assigned only there and is null before
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace Ralvolix.Core.Data
{
    public class Repository<T> : IRepository<T> where T : class, new()
    {
        private readonly ISqliteConnectionFactory _connectionFactory;

        /// <summary>
        /// Read through the factory on each use rather than cached in the constructor, so a
        /// repository made before Init still sees the connection once Init assigns it.
        /// </summary>
        protected SQLiteAsyncConnection Db { get => _connectionFactory.Connection; }

        public Repository(ISqliteConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public AsyncTableQuery<T> AsQueryable() => Db.Table<T>(); // Not Async because the async return value is used in a nonasync context - LINQ

        public async Task<List<T>> GetAsync()
        {
            return await Db.Table<T>().ToListAsync();
        }

        /// <summary>
        /// Both arguments are optional and are translated to SQL by sqlite-net. With both null it
        /// returns the whole table. The caller must still name TValue, because the compiler cannot
        /// infer it from a null orderBy.
        /// </summary>
        public async Task<List<T>> GetAsync<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null)
        {
            var query = Db.Table<T>();

            if (predicate != null)
            {
                query = query.Where(predicate);
            }

            if (orderBy != null)
            {
                query = query.OrderBy(orderBy);
            }
            
            return await query.ToListAsync();
        }

        /// <summary>
        /// Looks the row up by primary key. The result is null when no row matches.
        /// </summary>
        public async Task<T> GetAsync(int id)
        {
            return await Db.FindAsync<T>(id) ;
        }

        /// <summary>
        /// Returns the first row that matches the predicate, or null when none does.
        /// </summary>
        public async Task<T> GetAsync(Expression<Func<T, bool>> predicate)
        {
            return await Db.FindAsync(predicate);
        }

        public async Task<int> InsertAsync(T entity)
        {
            return await Db.InsertAsync(entity);
        }

        public async Task<int> UpdateAsync(T entity)
        {
            return await Db.UpdateAsync(entity);
        }

        public async Task<int> DeleteAsync(T entity)
        {
            return await Db.DeleteAsync(entity);
        }

        public async Task<int> CountAsync()
        {
            // Uses the CLR type name as the table name. This matches sqlite-net's mapping only
            // while T keeps its default table name.
            return await Db.ExecuteScalarAsync<int>($"select count(*) from {typeof(T).Name}");
        }

        public async Task<int> DeleteAll()
        {
            return await Db.DeleteAllAsync<T>();
        }

        /// <summary>
        /// Runs raw SQL with positional arguments. Columns map onto TQ's properties by name, so TQ
        /// need not be T.
        /// </summary>
        public async Task<List<TQ>> QueryAsync<TQ>(string sqlQuery, params object[] args) where TQ : class, new()
        {
            return await Db.QueryAsync<TQ>(sqlQuery, args);
        }

    }
}
