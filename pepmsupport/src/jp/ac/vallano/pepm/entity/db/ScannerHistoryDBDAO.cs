/*
 * Keeps one timestamp per scanner in the SCANNER_HISTORY table, keyed by scanner name, recording
 * when that scanner last ran. DBManager.CreateTables checks for the table and creates it through
 * IsTableExist and CreateTable. FindScannerHistory returns null for a name with no row, which is
 * the case for InsertScannerHistory; an existing row must go through UpdateScannerHistory, because
 * a second insert of the same name breaks the primary key. Every method uses the open connection
 * passed in and prints database errors instead of raising them.
 */
using System;
using FirebirdSql.Data.FirebirdClient;

namespace jp.ac.vallano.pepm.entity.db
{
	public class ScannerHistoryDBDAO
	{
		public const String TABLE = "SCANNER_HISTORY";
		public const String SCANNER_NAME = "SCANNER_NAME";
		public const String PREVIOUS_RUN_TIME = "PREVIOUS_RUN_TIME";

		private const String PARAM_SCANNER_NAME = "@scannerName";
		private const String PARAM_PREVIOUS_RUNTIME = "@previousRunTime";

		public ScannerHistoryDBDAO ()
		{}

		/// <summary>
		/// Determine whether a table exists in the database
		/// </summary>
		/// <param name="conn">DB connection to check</param>
		/// <returns>true if exists; otherwise false</returns>
		public bool IsTableExist(FbConnection conn)
		{
			// Runs the same system-table check as MetricsDataDBDAO, here for SCANNER_HISTORY; an
			// error counts as the table being absent.
			bool rs = false;
			String sql = "SELECT COUNT(RDB$RELATION_NAME)" +
						 "FROM RDB$RELATIONS " +
						 "WHERE (RDB$RELATION_NAME = " +
						 "'SCANNER_HISTORY')" +
						 "AND RDB$VIEW_SOURCE IS NULL";

			try {
				FbCommand cmd = new FbCommand(sql, conn);
				int num = Convert.ToInt32(cmd.ExecuteScalar());
				if (num > 0) {
					rs = true;
				}
			} catch (Exception e) {
				rs = false;
				System.Console.WriteLine("ScannerHistoryDBDAO.isTableExists: " + e.Message);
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
			// SCANNER_NAME is the primary key, so names are unique and required, while
			// PREVIOUS_RUN_TIME may be null.
			String sql = "CREATE TABLE SCANNER_HISTORY (" +
						 SCANNER_NAME + "  VARCHAR(250) NOT NULL, " +	// SCANNER_NAME
						 PREVIOUS_RUN_TIME + "  TIMESTAMP, " + // PREVIOUS_RUN_TIME
						 "PRIMARY KEY (" + SCANNER_NAME + ")" +
						 ")";
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.ExecuteNonQuery();
			} catch (Exception e) {
				System.Console.WriteLine("ScannerHistoryDBDAO.createTable: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// insert a new record
		/// </summary>
		/// <param name="history">information to insert</param>
		/// <param name="conn">the database connection to use</param>
		public void InsertScannerHistory(ScannerHistory history, FbConnection conn)
		{
			String sql = "INSERT INTO " + TABLE + "(" + SCANNER_NAME + ", " +
						 							    PREVIOUS_RUN_TIME +
						 ") VALUES " +
						 " (" + 
						 PARAM_SCANNER_NAME + ", " +
						 PARAM_PREVIOUS_RUNTIME +
						 ") ";
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				// If the name already has a row, the insert fails on the primary key; the error is
				// printed and the stored row stays as it was.
				cmd.Parameters.Add(PARAM_SCANNER_NAME, FbDbType.VarChar).Value = history.ScannerName;
				cmd.Parameters.Add(PARAM_PREVIOUS_RUNTIME, FbDbType.TimeStamp).Value = history.PreviousRunTime;
				cmd.ExecuteNonQuery();
			} catch (Exception e) {
				System.Console.WriteLine("ScannerHistoryDBDAO.InsertScannedHistory: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// Find the record of a scanner
		/// </summary>
		/// <param name="name">scanner name</param>
		/// <param name="conn">database connection to use</param>
		/// <returns>found record</returns>
		public ScannerHistory FindScannerHistory(String name, FbConnection conn)
		{
			// history starts as an empty object and becomes null when no row matches or when the
			// query fails, so null stands for both cases.
			ScannerHistory history = new ScannerHistory();

			String sql = "SELECT * FROM SCANNER_HISTORY WHERE " + SCANNER_NAME + "=" + PARAM_SCANNER_NAME;
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(PARAM_SCANNER_NAME, FbDbType.VarChar).Value = name;
				
				using (cmd)
				using (FbDataReader r = cmd.ExecuteReader())
				if (r.Read()) {
					history.ScannerName = r.GetString(0);
					history.PreviousRunTime = r.GetDateTime(1);
				} else {
					history = null;
				}
			} catch (Exception e) {
				history = null;
				System.Console.WriteLine("ScannerHistoryDBDAO.FindScannedHistory: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
			return history;
		}

		/// <summary>
		/// update a scanner record
		/// </summary>
		/// <param name="history">information to store</param>
		/// <param name="scannerName">name of the scanner record to update</param>
		/// <param name="conn">the database connection to use</param>
		public void UpdateScannerHistory(ScannerHistory history, string scannerName, FbConnection conn)
		{

			// The row is matched on scannerName through @scannerName2, while @scannerName1 sets
			// the stored name, so one call can rename a scanner and set its time; passing the same
			// name keeps the key.
			String param1 = "@scannerName1";
			String param2 = "@scannerName2";
			String sql = "UPDATE " + TABLE + " SET " +
						 SCANNER_NAME + "=" + param1 + ", " +
						 PREVIOUS_RUN_TIME + "=" + PARAM_PREVIOUS_RUNTIME +
						 " WHERE " + SCANNER_NAME + "=" + param2;
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(param1, FbDbType.VarChar).Value = history.ScannerName;
				cmd.Parameters.Add(PARAM_PREVIOUS_RUNTIME, FbDbType.TimeStamp).Value = 
										history.PreviousRunTime;
				cmd.Parameters.Add(param2, FbDbType.VarChar).Value = scannerName;
				// If no row has scannerName, the update changes nothing, and the affected-row
				// count is not checked.
				cmd.ExecuteNonQuery();
			} catch (Exception e) {
				System.Console.WriteLine("ScannerHistoryDBDAO.UpdateScannedHistory: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
		}
	}
}
