/*
 * Checks DataManager's metrics queries against a fresh Firebird database: range lookups by file
 * and type with inclusive bounds, the nearest run before or after a date, and the extensions of
 * watched files that have data in a range. It also checks, through Firebird's MON$ monitoring
 * tables, that a failed write leaves no other attachment open and that the lookups leave no
 * statement or transaction behind on the connection.
 */
using System;
using System.IO;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using jp.ac.vallano.pepm.engine;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.entity.db;
using jp.ac.vallano.pepm.manager;
using Xunit;

namespace jp.ac.vallano.pepm.tests
{
	public class MetricsDataTests
	{
		private static readonly DateTime T1 = new DateTime(2006, 5, 1, 10, 0, 0);
		private static readonly DateTime T2 = new DateTime(2006, 5, 2, 10, 0, 0);
		private static readonly DateTime T3 = new DateTime(2006, 5, 3, 10, 0, 0);

		/// <summary>
		/// Runs one scalar query and converts its result to an int; used here to count rows in the
		/// MON$ tables.
		/// </summary>
		private static int Count(FbConnection conn, string sql)
		{
			using (FbCommand cmd = new FbCommand(sql, conn))
			{
				return Convert.ToInt32(cmd.ExecuteScalar());
			}
		}

		[Fact]
		public void ARangeHoldsTheRunsOnItsBoundsOfTheFileAndTypeAsked()
		{
			Place.Enter();
			DataManager dataManager = new DataManager();
			Place.Measure(dataManager, "/p/a.c", T1, "1", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			Place.Measure(dataManager, "/p/a.c", T2, "2", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			Place.Measure(dataManager, "/p/a.c", T3, "3", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			// The LOC run on a.c and the FileSize run on b.c, both at T2, differ from the wanted
			// data only by type or by path, so a query that ignored either would return them.
			Place.Measure(dataManager, "/p/a.c", T2, "9", MetricsDataType.TYPE_INTEGER_LOC);
			Place.Measure(dataManager, "/p/b.c", T2, "8", MetricsDataType.TYPE_INTEGER_FILE_SIZE);

			// Both bounds are included: [T1, T2] returns the values 1 and 2 but not 3 from T3.
			Assert.Equal(new[] { "1", "2" }, dataManager.Get(T1, T2, "/p/a.c", MetricsDataType.TYPE_INTEGER_FILE_SIZE)
				.Cast<MetricsData>().Select(d => d.Value).OrderBy(v => v).ToArray());
			// Moving each bound one second inward leaves no run inside, so the bounds are compared
			// exactly and not by day.
			Assert.Empty(dataManager.Get(T1.AddSeconds(1), T2.AddSeconds(-1), "/p/a.c", MetricsDataType.TYPE_INTEGER_FILE_SIZE));

			// a path longer than the column is not stored, the caller is told, and the connection opened for it is closed
			Assert.ThrowsAny<FbException>(() => Place.Measure(dataManager, "/p/" + new string('a', 300), T1, "1", MetricsDataType.TYPE_INTEGER_FILE_SIZE));
			FbConnection conn = DBManager.GetFbConnection();
			// MON$SYSTEM_FLAG = 0 leaves out the server's own system attachments and
			// CURRENT_CONNECTION leaves out this one; Until keeps asking until no other attachment
			// remains, or fails.
			Place.Until(() => Count(conn, "SELECT COUNT(*) FROM MON$ATTACHMENTS WHERE MON$ATTACHMENT_ID <> CURRENT_CONNECTION AND MON$SYSTEM_FLAG = 0") == 0);
			DBManager.CloseDBConnection(conn);
		}

		[Fact]
		public void TheFirstRunBeforeAndAfterADateIsTheNearestOneIncludingTheDateItself()
		{
			Place.Enter();
			DataManager dataManager = new DataManager();
			foreach (DateTime run in new[] { T1, T2, T3 })
			{
				// The value stored is the run's day of month, so the three values are 1, 2 and 3.
				Place.Measure(dataManager, "/p/a.c", run, run.Day.ToString(), MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			}
			// This b.c run at T2 plus one hour lies closer to T2 plus three hours than a.c's run
			// at T2, so a lookup that ignored the path would return it instead.
			Place.Measure(dataManager, "/p/b.c", T2.AddHours(1), "0", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			FbConnection conn = DBManager.GetFbConnection();

			Assert.Equal(T2, dataManager.FindFirstMetricsDataBeforeDate(T2.AddHours(3), "/p/a.c", MetricsDataType.TYPE_INTEGER_FILE_SIZE, conn).RunDate);
			Assert.Equal(T3, dataManager.FindFirstMetricsDataAfterDate(T2.AddHours(3), "/p/a.c", MetricsDataType.TYPE_INTEGER_FILE_SIZE, conn).RunDate);
			// A run exactly on the given date counts as the nearest one in both directions.
			Assert.Equal(T2, dataManager.FindFirstMetricsDataBeforeDate(T2, "/p/a.c", MetricsDataType.TYPE_INTEGER_FILE_SIZE, conn).RunDate);
			Assert.Equal(T2, dataManager.FindFirstMetricsDataAfterDate(T2, "/p/a.c", MetricsDataType.TYPE_INTEGER_FILE_SIZE, conn).RunDate);
			// One second before the first run or after the last there is nothing to find, and the
			// lookups return null instead of throwing.
			Assert.Null(dataManager.FindFirstMetricsDataBeforeDate(T1.AddSeconds(-1), "/p/a.c", MetricsDataType.TYPE_INTEGER_FILE_SIZE, conn));
			Assert.Null(dataManager.FindFirstMetricsDataAfterDate(T3.AddSeconds(1), "/p/a.c", MetricsDataType.TYPE_INTEGER_FILE_SIZE, conn));
			Assert.Equal(3, dataManager.Get(T1, T3, "/p/a.c", MetricsDataType.TYPE_INTEGER_FILE_SIZE, conn).Count);

			// the lookups leave no statement or transaction open on the connection, only the count's own
			Assert.Equal(1, Count(conn, "SELECT COUNT(*) FROM MON$STATEMENTS WHERE MON$ATTACHMENT_ID = CURRENT_CONNECTION"));
			Assert.Equal(1, Count(conn, "SELECT COUNT(*) FROM MON$TRANSACTIONS WHERE MON$ATTACHMENT_ID = CURRENT_CONNECTION"));
			DBManager.CloseDBConnection(conn);
		}

		[Fact]
		public void SupportedExtensionsAreThoseOfWatchedFilesWithDataInTheRange()
		{
			Place.Enter();
			// c.java has FileSize data only at T3, outside [T1, T2], and its T2 run is LOC; d.cpp
			// has data at T2 but lies outside any watched folder, so only .c and .h qualify.
			string dir = Place.Folder("exts", "a.c", "b.h", "c.java");
			SuperRootManager.Instance.AddSubTree(dir, true, DateTime.Now);
			DataManager dataManager = new DataManager();
			Place.Measure(dataManager, Path.Combine(dir, "a.c"), T1, "1", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			Place.Measure(dataManager, Path.Combine(dir, "a.c"), T2, "2", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			Place.Measure(dataManager, Path.Combine(dir, "b.h"), T2, "3", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			Place.Measure(dataManager, Path.Combine(dir, "c.java"), T3, "4", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			Place.Measure(dataManager, Path.Combine(dir, "c.java"), T2, "5", MetricsDataType.TYPE_INTEGER_LOC);
			Place.Measure(dataManager, "/unwatched/d.cpp", T2, "6", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			FbConnection conn = DBManager.GetFbConnection();

			Assert.Equal(new[] { ".c", ".h" }, dataManager.GetSupportedExtensions(T1, T2, MetricsDataType.TYPE_INTEGER_FILE_SIZE, conn)
				.Cast<string>().OrderBy(e => e).ToArray());
			DBManager.CloseDBConnection(conn);
		}
	}
}
