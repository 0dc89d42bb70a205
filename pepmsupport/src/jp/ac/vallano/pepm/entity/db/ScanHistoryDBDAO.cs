using System;
using FirebirdSql.Data.FirebirdClient;

namespace jp.ac.vallano.pepm.entity.db
{
	/// <summary>
	/// Keeps a single row in SCAN_HISTORY. Every read and write uses the fixed key DUMMY_SCAN_NAME,
	/// so the table never holds more than one record from this class.
	/// </summary>
	public class ScanHistoryDBDAO
	{
		public const String TABLE = "SCAN_HISTORY";
		public const String SCAN_NAME = "SCAN_NAME";
		public const String PREVIOUS_SCAN_TIME = "PREVIOUS_SCAN_TIME";

		private const String PARAM_SCAN_NAME = "@scanName";
		private const String PARAM_PREVIOUS_SCANTIME = "@previousRunTime";
		
		/// <summary>
		/// This is the primary-key value for every row this class touches. A ScanHistory passed in
		/// never supplies its own name.
		/// </summary>
		private const String DUMMY_SCAN_NAME = "Scan";

		public ScanHistoryDBDAO ()
		{}

		/// <summary>
		/// Determine whether a table exists in the database
		/// </summary>
		/// <param name="conn">DB connection to check</param>
		/// <returns>true if exists; otherwise false</returns>
		public bool IsTableExist(FbConnection conn)
		{
			bool rs = false;
			// RDB$RELATIONS is Firebird's list of relations. RDB$VIEW_SOURCE IS NULL leaves views
			// out, so only a real table counts. The name is upper case because unquoted
			// identifiers are stored that way.
			String sql = "SELECT COUNT(RDB$RELATION_NAME)" +
						 "FROM RDB$RELATIONS " +
						 "WHERE (RDB$RELATION_NAME = " +
						 "'SCAN_HISTORY')" +
						 "AND RDB$VIEW_SOURCE IS NULL";

			try {
				FbCommand cmd = new FbCommand(sql, conn);
				int num = Convert.ToInt32(cmd.ExecuteScalar());
				if (num > 0) {
					rs = true;
				}
			} catch (Exception e) {
				// Any error reports false, the same as a missing table.
				rs = false;
				System.Console.WriteLine("ScannerHistDBDAO.isTableExists: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}

			return rs;
		}

		/// <summary>
		/// Create table
		/// </summary>
		/// <param name="conn">DB connection to use</param>
		public void CreateTable(FbConnection conn)
		{
			String sql = "CREATE TABLE SCAN_HISTORY (" +
						 SCAN_NAME + "  VARCHAR(250) NOT NULL, " +	// SCAN_NAME
						 PREVIOUS_SCAN_TIME + "  TIMESTAMP, " + // PREVIOUS_SCAN_TIME
						 "PRIMARY KEY (" + SCAN_NAME + ")" +
						 ")";
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.ExecuteNonQuery();
			} catch (Exception e) {
				System.Console.WriteLine("ScanHistoryDBDAO.createTable: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// update the record of last time scanned
		///  if the record does not exist then insert
		/// </summary>
		/// <param name="history">information to store/update</param>
		/// <param name="conn">the database connection to use</param>
		public void UpdateScanHistory(ScanHistory history, FbConnection conn)
		{
			// FindScanHistory returns null when there is no row and also when its query fails. In
			// both cases an insert is tried instead of an update.
			if (FindScanHistory(conn) == null) {
				InsertScanHistory(history, conn);
				return;
			}

			String sql = "UPDATE " + TABLE + " SET " +
						 PREVIOUS_SCAN_TIME + "=" + PARAM_PREVIOUS_SCANTIME +
						 " WHERE " + SCAN_NAME + "=" + PARAM_SCAN_NAME;
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(PARAM_PREVIOUS_SCANTIME, FbDbType.TimeStamp).Value = history.PreviousScanTime;
				cmd.Parameters.Add(PARAM_SCAN_NAME, FbDbType.VarChar).Value = DUMMY_SCAN_NAME;
				
				cmd.ExecuteNonQuery();
			} catch (Exception e) {
				System.Console.WriteLine("ScanHistoryDBDAO.UpdateScanHistory: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// Find the recore of last time scan
		/// </summary>
		/// <param name="conn">database connection to use</param>
		/// <returns>found record</returns>
		public ScanHistory FindScanHistory(FbConnection conn)
		{
			// Returns null when no row matches or on any error.
			ScanHistory history = new ScanHistory();

			String sql = "SELECT * FROM " + TABLE + " WHERE " + SCAN_NAME + "=" + PARAM_SCAN_NAME;
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(PARAM_SCAN_NAME, FbDbType.VarChar).Value = DUMMY_SCAN_NAME;
				
				using (cmd)
				using (FbDataReader r = cmd.ExecuteReader())
				if (r.Read()) {
					// Index 1 relies on SELECT * returning columns in CREATE TABLE order:
					// SCAN_NAME, then PREVIOUS_SCAN_TIME. A NULL timestamp makes GetDateTime
					// throw, which ends in a null return.
					history.PreviousScanTime = r.GetDateTime(1);
				} else {
					history = null;
				}
			} catch (Exception e) {
				history = null;
				System.Console.WriteLine("ScanHistoryDBDAO.FindScannedHistory: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
			return history;
		}

		/// <summary>
		/// insert a new record
		/// </summary>
		/// <param name="history">information to insert</param>
		/// <param name="conn">the database connection to use</param>
		private void InsertScanHistory(ScanHistory history, FbConnection conn)
		{
			String sql = "INSERT INTO " + TABLE + "(" + SCAN_NAME + ", " +
						 							    PREVIOUS_SCAN_TIME +
						 ") VALUES " +
						 " (" + 
						 PARAM_SCAN_NAME + ", " +
						 PARAM_PREVIOUS_SCANTIME +
						 ") ";
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(PARAM_SCAN_NAME, FbDbType.VarChar).Value = DUMMY_SCAN_NAME;
				cmd.Parameters.Add(PARAM_PREVIOUS_SCANTIME, FbDbType.TimeStamp).Value = history.PreviousScanTime;
				cmd.ExecuteNonQuery();
			} catch (Exception e) {
				System.Console.WriteLine("ScanHistoryDBDAO.InsertScannedHistory: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
		}
	}
}
