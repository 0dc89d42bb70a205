/*
 * Reads and writes metric rows in the METRIC_DATA table of the Firebird database. Each row holds
 * one measured value with its creator, its actual and run timestamps, its target file path and a
 * metric name and type pair. Every method works on an already open FbConnection from its caller
 * and leaves closing it to that caller, as DBManager.CreateTables does when it checks for the
 * table and creates it. The queries filter on run date, metric name and type, and file path, all
 * bound as named parameters. Rows are read back by column position, in the order CreateTable
 * declares the columns.
 */
using System;
using System.Collections;
using FirebirdSql.Data.FirebirdClient;

namespace jp.ac.vallano.pepm.entity.db
{
	public class MetricsDataDBDAO
	{
		/// <summary>
		/// These column names are spliced into the SQL text below, so renaming one changes the SQL
		/// but not the schema of a table that already exists; VALUE maps to the column M_VALUE.
		/// </summary>
		public const String TABLE = "METRIC_DATA";
		public const String CREATOR = "CREATOR";
		public const String ACTUAL_TIME = "ACTUAL_TIME";
		public const String VALUE = "M_VALUE";
		public const String FILE_PATH = "FILE_PATH";
		public const String RUN_DATE = "RUN_DATE";
		public const String METRICS_NAME = "METRICS_NAME";
		public const String METRICS_TYPE = "METRICS_TYPE";

		private const String PARAM_ACTUAL_TIME = "@ACTUAL_TIME";
		private const String PARAM_VALUE = "@M_VALUE";
		private const String PARAM_FILE_PATH = "@FILE_PATH";
		private const String PARAM_RUN_DATE = "@RUN_DATE";
		private const String PARAM_CREATOR = "@CREATOR";
		private const String PARAM_METRICS_NAME = "@METRICS_NAME";
		private const String PARAM_METRICS_TYPE = "@METRICS_TYPE";

		public MetricsDataDBDAO()
		{}

		/// <summary>
		/// Determine whether a table exists in the database
		/// </summary>
		/// <param name="conn">DB connection to check</param>
		/// <returns>true if exists; otherwise false</returns>
		public bool IsTableExist(FbConnection conn)
		{
			// Counts the non-view entries named METRIC_DATA in the Firebird system table
			// RDB$RELATIONS, where unquoted identifiers are stored in uppercase. A count of 0, or
			// any error during the query, yields false, and DBManager.CreateTables then calls
			// CreateTable.
			bool rs = false;
			String sql = "SELECT COUNT(RDB$RELATION_NAME)" +
						 "FROM RDB$RELATIONS " +
						 "WHERE (RDB$RELATION_NAME = " +
						 "'METRIC_DATA')" +
						 "AND RDB$VIEW_SOURCE IS NULL";

			try {
				FbCommand cmd = new FbCommand(sql, conn);
				int num = Convert.ToInt32(cmd.ExecuteScalar());
				if (num > 0) {
					rs = true;
				}
			} catch (Exception e) {
				rs = false;
				System.Console.WriteLine("MetricsDataDBDAO.isTableExists: " + e.Message);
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
			// This column order fixes the ordinals 0 to 6 that the Find methods read after SELECT
			// *, so inserting or reordering a column shifts every reader. CREATOR, ACTUAL_TIME and
			// FILE_PATH are NOT NULL, and no primary key is declared, so duplicate rows are
			// accepted.
			String sql = "CREATE TABLE METRIC_DATA (" +
						 CREATOR + "  VARCHAR(250) NOT NULL, " +	// Creator
						 ACTUAL_TIME + "  TIMESTAMP NOT NULL, " +	// ActualTime
						 VALUE + "  VARCHAR(250), " +					// Value
						 FILE_PATH + "  VARCHAR(260) NOT NULL, " +	// FilePath
						 RUN_DATE + "  TIMESTAMP, " +					// RunDate
						 METRICS_NAME + "  VARCHAR(250), " +			// MetricsName
						 METRICS_TYPE + "  VARCHAR(250) " +			// MetricsType
						 ")";
			// Errors, such as the table already existing, are only printed, and the caller is not
			// told that the create failed.
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.ExecuteNonQuery();
			} catch (Exception e) {
				System.Console.WriteLine("MetricsDataDBDAO.createTable: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// Insert data
		/// </summary>
		/// <param name="data">the data to store</param>
		/// <param name="conn">DB connection to use</param>
		public void InsertMetricsData(MetricsData data, FbConnection conn)
		{
			// The column list and the VALUES list must stay in the same order; each column pairs
			// with the PARAM_ constant of the same name.
			String sql = "INSERT INTO " +
						 "METRIC_DATA(" + CREATOR + ", " +
						 				  ACTUAL_TIME + ", " +
										  VALUE + ", " +
										  FILE_PATH + ", " +
										  RUN_DATE + ", " +
										  METRICS_NAME + ", " +
										  METRICS_TYPE +
						") VALUES " +
						" (" +
						PARAM_CREATOR + ", " +
						PARAM_ACTUAL_TIME + ", " +
						PARAM_VALUE + ", " +
						PARAM_FILE_PATH + ", " +
						PARAM_RUN_DATE + ", " +
						PARAM_METRICS_NAME + ", " +
						PARAM_METRICS_TYPE + 
						") ";
			
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				// METRICS_NAME and METRICS_TYPE both come from data.MetricsDataType, so a null
				// there raises an exception inside the try, which is logged and rethrown.
				cmd.Parameters.Add(PARAM_CREATOR, FbDbType.VarChar).Value = data.Creator;
				cmd.Parameters.Add(PARAM_ACTUAL_TIME, FbDbType.TimeStamp).Value = data.ActualTime;
				cmd.Parameters.Add(PARAM_VALUE, FbDbType.VarChar).Value = data.Value;
				cmd.Parameters.Add(PARAM_FILE_PATH, FbDbType.VarChar).Value = data.FilePath;
				cmd.Parameters.Add(PARAM_RUN_DATE, FbDbType.TimeStamp).Value = data.RunDate;
				cmd.Parameters.Add(PARAM_METRICS_NAME, FbDbType.VarChar).Value = data.MetricsDataType.MetricsName;
				cmd.Parameters.Add(PARAM_METRICS_TYPE, FbDbType.VarChar).Value = data.MetricsDataType.TypeName;
				cmd.ExecuteNonQuery();
			} catch (Exception e) {
				System.Console.WriteLine("MetricsDataDBDAO.InsertMetricsData: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
				// This is the only method here that rethrows after logging, so a failed insert
				// reaches the caller instead of being lost.
				throw;
			}
		}

		/// <summary>
		/// Find metrics data
		/// </summary>
		/// <param name="start">start date</param>
		/// <param name="end">end date</param>
		/// <param name="filePath">target file</param>
		/// <param name="metricsType">metrics type</param>
		/// <param name="conn">DB connection to use</param>
		/// <returns>list of metrics data found</returns>
		public ICollection FindMetricsData(DateTime start, DateTime end, String filePath, MetricsDataType metricsType, FbConnection conn)
		{
			// Both bounds of the range are inclusive, so a row whose RUN_DATE equals end is still
			// returned. On an error the method returns the rows collected before the failure,
			// possibly an empty list; it never returns null.
			ArrayList list = new ArrayList();
			// Two distinct parameter names are needed because the one RUN_DATE column is compared
			// against two different values.
			String param1 = "@RUN_DATE1";
			String param2 = "@RUN_DATE2";
			
			String sql = "SELECT * FROM METRIC_DATA WHERE RUN_DATE>=" + param1 +
						 " AND RUN_DATE<=" + param2 + " AND METRICS_NAME=" + PARAM_METRICS_NAME +
						 " AND METRICS_TYPE=" + PARAM_METRICS_TYPE + " AND FILE_PATH=" + PARAM_FILE_PATH;
			
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(param1, FbDbType.TimeStamp).Value = start;
				cmd.Parameters.Add(param2, FbDbType.TimeStamp).Value = end;
				cmd.Parameters.Add(PARAM_METRICS_NAME, FbDbType.VarChar).Value = metricsType.MetricsName;
				cmd.Parameters.Add(PARAM_METRICS_TYPE, FbDbType.VarChar).Value = metricsType.TypeName;
				cmd.Parameters.Add(PARAM_FILE_PATH, FbDbType.VarChar).Value = filePath;
				
				// The using statements dispose the reader and the command after the loop, while
				// the connection stays open for the caller.
				using (cmd)
				using (FbDataReader r = cmd.ExecuteReader())
				while (r.Read()) {
					MetricsData data = new MetricsData();
					// Columns are read by ordinal in CreateTable order: 0 creator, 1 actual time,
					// 2 value, 3 file path, 4 run date, 5 metric name, 6 metric type.
					data.Creator = r.GetString(0);
					data.ActualTime = r.GetDateTime(1);
					data.Value = r.GetString(2);
					data.FilePath = r.GetString(3);
					data.RunDate = r.GetDateTime(4);
					data.MetricsDataType.MetricsName = r.GetString(5);
					data.MetricsDataType.TypeName = r.GetString(6);
					list.Add(data);
				}
			} catch (Exception e) {
				System.Console.WriteLine("MetricsDataDBDAO.FindMetricsData: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
			return list;
		}

		/// <summary>
		/// Find metrics data of the target file that has the newest runDate
		/// but not new than "date"
		/// Used to get 前回の測定値
		/// </summary>
		/// <param name="date">base date</param>
		/// <param name="filePath">target file</param>
		/// <param name="conn">the database connection to use</param>
		/// <returns>metrics data</returns>
		public MetricsData FindFirstMetricsDataBeforeDate(DateTime date, String filePath, MetricsDataType metricsType, FbConnection conn)
		{
			
			// Sorting by RUN_DATE descending and reading only the first row picks the latest run
			// at or before date. For rows at run dates t1 < t2 < t3 and a date between t2 and t3,
			// the row at t2 is returned; null is returned when no row matches or the query fails.
			MetricsData data = null;
			
			String sql = "SELECT * FROM METRIC_DATA WHERE RUN_DATE<=" + PARAM_RUN_DATE +
						 " AND METRICS_NAME=" + PARAM_METRICS_NAME +
						 " AND METRICS_TYPE=" + PARAM_METRICS_TYPE + " AND FILE_PATH=" + PARAM_FILE_PATH +
						 " ORDER BY RUN_DATE DESC";
			
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(PARAM_RUN_DATE, FbDbType.TimeStamp).Value = date;
				cmd.Parameters.Add(PARAM_METRICS_NAME, FbDbType.VarChar).Value = metricsType.MetricsName;
				cmd.Parameters.Add(PARAM_METRICS_TYPE, FbDbType.VarChar).Value = metricsType.TypeName;
				cmd.Parameters.Add(PARAM_FILE_PATH, FbDbType.VarChar).Value = filePath;
				
				using (cmd)
				using (FbDataReader r = cmd.ExecuteReader())
				if (r.Read()) {
					data = new MetricsData();
					data.Creator = r.GetString(0);
					data.ActualTime = r.GetDateTime(1);
					data.Value = r.GetString(2);
					data.FilePath = r.GetString(3);
					data.RunDate = r.GetDateTime(4);
					data.MetricsDataType.MetricsName = r.GetString(5);
					data.MetricsDataType.TypeName = r.GetString(6);
				}
			} catch (Exception e) {
				System.Console.WriteLine("MetricsDataDBDAO.FindFirstMetricsDataBeforeDate: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
			
			return data;
		}
		
		/// <summary>
		/// Find metrics data of the target file that hase the oldest runDate
		/// but not old than "date"
		/// </summary>
		/// <param name="date">base date</param>
		/// <param name="filePath">target file</param>
		/// <param name="conn">the database connection to use</param>
		/// <returns>metrics data</returns>
		public MetricsData FindFirstMetricsDataAfterDate(DateTime date, String filePath, MetricsDataType metricsType, FbConnection conn)
		{
			
			// This is the mirror of FindFirstMetricsDataBeforeDate: the >= filter and ascending
			// order pick the earliest run at or after date. For rows at t1 < t2 < t3 and a date
			// between t1 and t2, the row at t2 is returned, or null when none matches.
			MetricsData data = null;
			
			String sql = "SELECT * FROM METRIC_DATA WHERE RUN_DATE>=" + PARAM_RUN_DATE +
						 " AND METRICS_NAME=" + PARAM_METRICS_NAME +
						 " AND METRICS_TYPE=" + PARAM_METRICS_TYPE + " AND FILE_PATH=" + PARAM_FILE_PATH +
						 " ORDER BY RUN_DATE ASC";

			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(PARAM_RUN_DATE, FbDbType.TimeStamp).Value = date;
				cmd.Parameters.Add(PARAM_METRICS_NAME, FbDbType.VarChar).Value = metricsType.MetricsName;
				cmd.Parameters.Add(PARAM_METRICS_TYPE, FbDbType.VarChar).Value = metricsType.TypeName;
				cmd.Parameters.Add(PARAM_FILE_PATH, FbDbType.VarChar).Value = filePath;
				
				using (cmd)
				using (FbDataReader r = cmd.ExecuteReader())
				if (r.Read()) {
					data = new MetricsData();
					data.Creator = r.GetString(0);
					data.ActualTime = r.GetDateTime(1);
					data.Value = r.GetString(2);
					data.FilePath = r.GetString(3);
					data.RunDate = r.GetDateTime(4);
					data.MetricsDataType.MetricsName = r.GetString(5);
					data.MetricsDataType.TypeName = r.GetString(6);
				}
			} catch (Exception e) {
				System.Console.WriteLine("MetricsDataDBDAO.FindFirstMetricsDataAfterDate: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
			
			return data;
		}

		/// <summary>
		/// Delete the metricsdata of a file
		/// </summary>
		/// <param name="path">file path</param>
		/// <param name="conn">DB connection to use</param>
		public void DeleteMetricsData(string path, FbConnection conn)
		{
			// Removes every row for the path, across all run dates and metric types; a failure is
			// only printed.
			var sql = "DELETE FROM " + TABLE + " WHERE " + FILE_PATH + "=" + PARAM_FILE_PATH;
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(PARAM_FILE_PATH, FbDbType.VarChar).Value = path;
				cmd.ExecuteNonQuery();
			} catch (Exception e) {
				System.Console.WriteLine("MetricsDataDBDAO.DeleteMetricsData: " + e.Message);
			}
		}

		/// <summary>
		/// Find target files extentions
		/// </summary>
		/// <param name="start">start date</param>
		/// <param name="end">end date</param>
		/// <param name="metricsType">metrics type</param>
		/// <param name="conn">DB connection to use</param>
		/// <returns>list of target files extentions</returns>
		public ICollection FindSupportedExtentions(DateTime start, DateTime end, MetricsDataType metricsType, FbConnection conn)
		{
			// Joins METRIC_DATA to TARGET_FILE by matching FILE_PATH to ABSOLUTE_PATH, which keeps
			// only the files that have a metric of the given name and type in the inclusive
			// run-date range.
			ArrayList list = new ArrayList();
			String param1 = "@RUN_DATE1";
			String param2 = "@RUN_DATE2";
			String sql = "SELECT TARGET_FILE.EXTENSION FROM METRIC_DATA, TARGET_FILE WHERE RUN_DATE>=" + param1 +
						 " AND RUN_DATE<=" + param2 + " AND METRICS_NAME=" + PARAM_METRICS_NAME +
						 " AND METRICS_TYPE=" + PARAM_METRICS_TYPE + " AND METRIC_DATA.FILE_PATH=ABSOLUTE_PATH";
			
			try {
				FbCommand cmd = new FbCommand(sql, conn);
				cmd.Parameters.Add(param1, FbDbType.TimeStamp).Value = start;
				cmd.Parameters.Add(param2, FbDbType.TimeStamp).Value = end;
				cmd.Parameters.Add(PARAM_METRICS_NAME, FbDbType.VarChar).Value = metricsType.MetricsName;
				cmd.Parameters.Add(PARAM_METRICS_TYPE, FbDbType.VarChar).Value = metricsType.TypeName;
				
				using (cmd)
				using (FbDataReader r = cmd.ExecuteReader())
				while (r.Read()) {
					// Duplicates are dropped in memory with ArrayList.Contains, a linear scan, so
					// each extension appears once in first-seen order; rows cs, cs, java give [cs,
					// java].
					if (!list.Contains(r.GetString(0))) {
						list.Add(r.GetString(0));
					}
				}
			} catch (Exception e) {
				System.Console.WriteLine("MetricsDataDBDAO.FindSupportedExtentions: " + e.Message);
				System.Console.WriteLine(e.StackTrace);
			}
			return list;
		}
	}
}
