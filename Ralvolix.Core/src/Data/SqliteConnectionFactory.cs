/*
 * Opens the app's encrypted SQLite database once and shares it as a single async connection. The
 * key is 32 random bytes kept Base64-encoded in secure storage. It is created on the first run and
 * reused after that, so the same file stays readable across launches. Init must be awaited before
 * Connection is read, and later calls return at once.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SQLite;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.Data
{
	public class SqliteConnectionFactory : ISqliteConnectionFactory
	{
		#region Properties

		public SQLiteAsyncConnection Connection { get; private set; }

		#endregion Properties

		#region Construction

		public SqliteConnectionFactory(ILogger<SqliteConnectionFactory> logger, IFileSystem fileSystem, ISecureStorage secureStorage)
		{
			// Sets up the SQLitePCL native provider before any connection can be opened.
			SQLitePCL.Batteries_V2.Init();
			_logger = logger;
			_fileSystem = fileSystem;
			_secureStorage = secureStorage;
		}

		#endregion Construction

		#region Methods

		public async Task Init()
		{
			// Makes repeated calls cheap no-ops once a connection exists.
			if (Connection != null)
			{
				return;
			}

			try
			{
				var password = await GetPassword(DbName);

				// The file sits in the app data directory and is opened with the key bytes from
				// secure storage, so its contents are encrypted at rest.
				var connectionOptions = new SQLiteConnectionString(System.IO.Path.Combine(_fileSystem.AppDataDirectory, "db.sql3"), Flags, true, password, null, null, null, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff", true);
				Connection = new SQLiteAsyncConnection(connectionOptions);
				// Creates any missing tables, and adds missing columns, for the four model types.
				// Existing rows are kept.
				var result = await Connection.CreateTablesAsync(CreateFlags.None, typeof(Models.ApplicationResultModel), typeof(Models.Batch), typeof(Models.Patient), typeof(Models.PersonalNote));
				_logger.LogInformation("Database created.  Results: {Results}", result.Results);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to construct DB");
				// Rethrown after logging so the caller sees the failure. If the failure came from
				// table creation, Connection is already assigned, so a later Init returns early
				// and does not retry.
				throw;
			}
		}

		private static string CreatePassword()
		{
			// 32 random bytes, which Base64-encode to 44 characters for string storage.
			var bytes = new byte[32];
			var rng = new RNGCryptoServiceProvider();
			rng.GetBytes(bytes);
			return Convert.ToBase64String(bytes);
		}

		private async Task<byte[]> GetPassword(string key)
		{
			// A stored key is reused so the existing database keeps opening. A new key is made and
			// saved only when none is stored.
			var password = await _secureStorage.GetAsync(key);
			if (password != null)
			{
				return Convert.FromBase64String(password);
			}
			else
			{
				password = CreatePassword();
				await _secureStorage.SetAsync(key, password);
				return Convert.FromBase64String(password);
			}
		}

		#endregion Methods

		#region Data

		private readonly ILogger<SqliteConnectionFactory> _logger;
		private readonly IFileSystem _fileSystem;
		private readonly ISecureStorage _secureStorage;
		private const string DbName = "ApplicationRepository";
		private const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;

		#endregion Data
	}
}
