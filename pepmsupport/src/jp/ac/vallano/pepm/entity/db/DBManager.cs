using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;

namespace jp.ac.vallano.pepm.entity.db
{

	/// <summary>
	/// Creates and opens connections to the embedded Firebird database file, and closes connections
	/// on a background thread.
	/// </summary>
	public class DBManager
	{
		private const String DB_NAME = "PEPM.fdb";
		private const String USER = "SYSDBA";
		private const String PASSWORD = "masterkey";
		private const String DB_DIR = "db";

		// DB connection to close
		private static FbConnection _connToClose = null;
		// flag whether a db connection is closing
		private static volatile bool _closingConnection = false;

		public DBManager ()
		{
		}

		/// <summary>
		/// Create the database file (if it does not exist)
		/// Create the tables that store data (if they do not exist)
		/// </summary>
		public void CreateDataBase()
		{
			System.Console.WriteLine("Creating DB.....");
			CreateDataFile();
			CreateTables();
		}

		private void CreateDataFile()
		{
			try {
				// The path is built from the current directory, so a different working directory
				// finds or creates a different database.
				String dbDir = Directory.GetCurrentDirectory() + "/" + DB_DIR;
				if (!Directory.Exists(dbDir)) {
					Directory.CreateDirectory(dbDir);
				}

				String dbPath = dbDir + "/" + DB_NAME;
				if (!File.Exists(dbPath)) {
					FbConnection.CreateDatabase(GetConnectionString());
				}
			} catch (Exception e) {
				System.Console.WriteLine(e.Message);
			}
		}

		private void CreateTables()
		{
			// One connection serves all four table checks and is closed asynchronously at the end.
			FbConnection conn = GetFbConnection();

			// create table METRIC_DATA
			MetricsDataDBDAO metricsDataDao = new MetricsDataDBDAO();
			if (!metricsDataDao.IsTableExist(conn)) {
				metricsDataDao.CreateTable(conn);
			}
			
			// create table SCANNER_HISTORY
			ScannerHistoryDBDAO scanHistDao = new ScannerHistoryDBDAO();
			if (!scanHistDao.IsTableExist(conn)) {
				scanHistDao.CreateTable(conn);
			}
			
			// create table TARGET_FILE
			TargetFileDBDAO targetFileDao = new TargetFileDBDAO();
			if (!targetFileDao.IsTableExist(conn)) {
				targetFileDao.CreateTable(conn);
			}
			
			// create table SCAN_HISTORY
			ScanHistoryDBDAO scanDao = new ScanHistoryDBDAO();
			if (!scanDao.IsTableExist(conn)) {
				scanDao.CreateTable(conn);
			}

			// close the connection
			CloseDBConnection(conn);
		}

		/// <summary>
		/// get the connection string to access database
		/// not store the connection string as static variable
		/// because Directory.GetCurrentDirectory() method offen cause
		/// an expection error
		/// </summary>
		/// <returns>the connection string</returns>
		public static String GetConnectionString()
		{
			FbConnectionStringBuilder sb = new FbConnectionStringBuilder();
			sb.UserID = USER;
			sb.Password = PASSWORD;
			// Must name the same db/PEPM.fdb that CreateDataFile checks for.
			sb.Database = DB_DIR + "/" + DB_NAME;
			sb.ServerType = FbServerType.Embedded;
			// With pooling off, Close releases the connection instead of returning it to a pool.
			sb.Pooling = false;
			sb.ClientLibrary = "fbclient";
			return sb.ToString();
		}

		public static FbConnection GetFbConnection()
		{
			FbConnection conn = new FbConnection(GetConnectionString());
			conn.Open();
			return conn;
		}

		/// <summary>
		/// Close a database connection using the other thread
		/// This makes the closing operation faster
		/// </summary>
		/// <param name="conn">connection to close</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void CloseDBConnection(FbConnection conn)
		{
			// Only one pending connection is held in _connToClose. Callers are serialized by the
			// Synchronized attribute and wait here until the previous close has finished.
			Wait();
			// Set before the thread starts, so the next caller waits even if the closer thread has
			// not begun yet.
			_closingConnection = true;
			_connToClose = conn;
			Thread closer = new Thread(new ThreadStart(CloseConnection));
			closer.Start();
		}
		
		private static void CloseConnection()
		{
			_closingConnection = true;
			try {
				_connToClose.Close();
			} catch (Exception e) {
				System.Console.WriteLine("DBManager.CloseConnection: " + e.StackTrace);
			} finally {
				// Cleared even when Close throws; otherwise Wait would spin forever.
				_closingConnection = false;
			}
		}

		/// <summary>
		/// Busy-wait on a volatile flag, so the loop sees the closer thread's write.
		/// </summary>
		private static void Wait()
		{
			while (_closingConnection) ;
		}

	}
}
