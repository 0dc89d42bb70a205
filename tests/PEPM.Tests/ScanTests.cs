/*
 * Tests for the file-size scanner, run either by a Scheduler or by calling Execute directly with
 * chosen run dates. Each test starts from Place.Enter(), builds folders with Place.Folder,
 * registers them with the SuperRootManager singleton and reads stored sizes back through a
 * DataManager. The tests check which files are measured: only target types, only enabled scanners
 * and folders, only after the interval or the daily time has passed, and only files that are new
 * or changed.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using jp.ac.vallano.pepm.engine;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.scan;
using Xunit;

namespace jp.ac.vallano.pepm.tests
{
	public class ScanTests
	{
		/// <summary>
		/// Lower bound for every size query, early enough to include all run dates used below,
		/// including the fixed 2020 dates.
		/// </summary>
		private static readonly DateTime FROM = new DateTime(2000, 1, 1);

		/// <summary>
		/// Returns every file-size record stored for one path, from FROM up to a day ahead of now;
		/// an empty array means the file was never measured.
		/// </summary>
		private static MetricsData[] Sizes(DataManager dataManager, string path)
		{
			return dataManager.Get(FROM, DateTime.Now.AddDays(1), path, MetricsDataType.TYPE_INTEGER_FILE_SIZE).Cast<MetricsData>().ToArray();
		}

		/// <summary>FileSizeScanner over dir, every 5 minutes or once a day at 13:05.</summary>
		private static ITimerBasedScanner FileSizeScannerOver(string dir, DataManager dataManager, int timedScannerType, params string[] types)
		{
			// The folder is registered as enabled before the scanner is fetched, so Run clones a
			// tree that already contains it.
			SuperRootManager.Instance.AddSubTree(dir, true, DateTime.Now);
			ScannerParameters parameters = new ScannerParameters();
			parameters.Owner = "FileSizeScanner";
			parameters.ScanInterval = 5;
			// With no types given, the list is empty, and the test for that case expects an empty
			// list to be saved and loaded back.
			parameters.TargetTypes = new ArrayList(types);
			parameters.IsValid = true;
			parameters.TimedScannerType = timedScannerType;
			// The 13:05 daily time is only used when timedScannerType selects the daily type; the
			// interval type uses the five-minute ScanInterval.
			parameters.Hour = 13;
			parameters.Minutes = 5;
			// The parameters are saved before the scanner runs, so the scanner finds them under
			// the "FileSizeScanner" owner name.
			dataManager.SaveScannerParameters(parameters);
			return PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Cast<ITimerBasedScanner>().Single(s => s.Name == "FileSizeScanner");
		}

		private static void Run(ITimerBasedScanner scanner, DataManager dataManager, DateTime runDate)
		{
			// Each run gets a fresh clone of the super root tree rather than the shared tree
			// itself.
			scanner.Execute(TargetFileUtil.CloneTree(null, SuperRootManager.Instance.GetSuperRoot()), dataManager, runDate);
		}

		[Fact]
		public void ScheduledScanStoresTheSizesOfNewAndChangedFilesOfTheScannersTypes()
		{
			Place.Enter();
			string dir = Place.Folder("proj", "a.c", "b.java", "sub/c.h", "d.txt");
			SuperRootManager.Instance.AddSubTree(dir, true, DateTime.Now);
			DataManager dataManager = new DataManager();

			Scheduler scheduler = new Scheduler(dataManager);
			Place.AwaitScan(scheduler);
			// The run date of the scheduled scan; the manual runs below are placed 1 and 6 minutes
			// after it.
			DateTime run = Place.ScanTime().PreviousScanTime;

			foreach (string file in new[] { "a.c", "b.java", "sub/c.h" })
			{
				MetricsData size = Sizes(dataManager, Path.Combine(dir, file)).Single();
				Assert.Equal(new FileInfo(Path.Combine(dir, file)).Length.ToString(), size.Value);
				Assert.Equal("FileSizeScanner", size.Creator);
				Assert.Equal(run, size.RunDate);
			}
			// d.txt is not among the default target types .java, .c, .cpp and .h checked on the
			// next line, so it gets no size.
			Assert.Empty(Sizes(dataManager, Path.Combine(dir, "d.txt")));
			Assert.Equal(new[] { ".java", ".c", ".cpp", ".h" }, dataManager.LoadScannerParameters("FileSizeScanner").TargetTypes.Cast<string>().ToArray());

			ITimerBasedScanner scanner = PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Cast<ITimerBasedScanner>().Single(s => s.Name == "FileSizeScanner");
			File.AppendAllText(Path.Combine(dir, "a.c"), "int changed;");
			// One minute is inside the five-minute interval, so the changed a.c is not measured
			// again yet.
			Run(scanner, dataManager, run.AddMinutes(1));
			Assert.Single(Sizes(dataManager, Path.Combine(dir, "a.c")));

			// Six minutes is past the interval, so a.c gets a second record, while the unchanged
			// b.java keeps its single one.
			Run(scanner, dataManager, run.AddMinutes(6));
			MetricsData[] sizes = Sizes(dataManager, Path.Combine(dir, "a.c"));
			Assert.Equal(2, sizes.Length);
			Assert.Contains(sizes, s => s.Value == new FileInfo(Path.Combine(dir, "a.c")).Length.ToString() && s.RunDate == run.AddMinutes(6));
			Assert.Single(Sizes(dataManager, Path.Combine(dir, "b.java")));
		}

		[Fact]
		public void ScanSkipsADisabledScannerAndFilesOfFoldersSwitchedOff()
		{
			Place.Enter();
			string on = Place.Folder("on", "a.c");
			string off = Place.Folder("off", "b.c");
			SuperRootManager.Instance.AddSubTree(on, true, DateTime.Now);
			SuperRootManager.Instance.AddSubTree(off, false, DateTime.Now);
			DataManager dataManager = new DataManager();
			ScannerParameters parameters = new ScannerParameters();
			parameters.Owner = "FileSizeScanner";
			parameters.ScanInterval = 5;
			parameters.TargetTypes = new ArrayList(new[] { ".c" });
			// The scanner is saved as disabled, so the first scheduled scan must store nothing.
			parameters.IsValid = false;
			dataManager.SaveScannerParameters(parameters);

			Scheduler scheduler = new Scheduler(dataManager);
			Place.AwaitScan(scheduler);
			Assert.Empty(Sizes(dataManager, Path.Combine(on, "a.c")));

			parameters.IsValid = true;
			dataManager.SaveScannerParameters(parameters);
			scheduler.Scan();
			Place.Until(() => Sizes(dataManager, Path.Combine(on, "a.c")).Length == 1);
			// Waiting until the scheduler stops makes the check on the switched-off folder
			// meaningful, because before that an empty result could just mean the scan had not
			// reached it yet.
			Place.Until(() => !scheduler.IsRunning);
			Assert.Empty(Sizes(dataManager, Path.Combine(off, "b.c")));
		}

		[Fact]
		public void ATypeListSavedEmptyComesBackEmptyAndTheScanMeasuresNothing()
		{
			Place.Enter();
			string dir = Place.Folder("proj", "a.c");
			DataManager dataManager = new DataManager();
			ITimerBasedScanner scanner = FileSizeScannerOver(dir, dataManager, ScannerParameters.TIMED_SCANNER_INTERVAL_TYPE);

			Assert.Empty(dataManager.LoadScannerParameters("FileSizeScanner").TargetTypes);
			// With an empty type list, no extension matches, so a.c gets no size.
			Run(scanner, dataManager, DateTime.Now);
			Assert.Empty(Sizes(dataManager, Path.Combine(dir, "a.c")));
		}

		[Fact]
		public void AScanAFractionOfASecondBeforeTheIntervalEndsStillMeasures()
		{
			Place.Enter();
			string dir = Place.Folder("proj", "a.c");
			DataManager dataManager = new DataManager();
			ITimerBasedScanner scanner = FileSizeScannerOver(dir, dataManager, ScannerParameters.TIMED_SCANNER_INTERVAL_TYPE, ".c");
			DateTime run = new DateTime(2020, 1, 1, 20, 18, 21, 827);

			Run(scanner, dataManager, run);
			// This run is 3530 ticks (0.000353 s) short of five minutes after the first one, and
			// it still counts as a full interval, so two records are expected.
			Run(scanner, dataManager, run.AddMinutes(5).AddTicks(-3530));
			Assert.Equal(2, Sizes(dataManager, Path.Combine(dir, "a.c")).Length);
		}

		[Fact]
		public void OnceADayRunsAtTheFirstScanAtOrAfterItsTimeAndNotAtTheNext()
		{
			Place.Enter();
			string dir = Place.Folder("proj", "a.c");
			DataManager dataManager = new DataManager();
			ITimerBasedScanner scanner = FileSizeScannerOver(dir, dataManager, ScannerParameters.TIMED_SCANNER_DAILY_TYPE, ".c");
			DateTime day = new DateTime(2020, 1, 1);

			// 13:02 is before the daily time 13:05, so nothing is measured.
			Run(scanner, dataManager, day.AddHours(13).AddMinutes(2));
			Assert.Empty(Sizes(dataManager, Path.Combine(dir, "a.c")));
			Run(scanner, dataManager, day.AddHours(13).AddMinutes(7));
			// 13:07 is the first run at or after 13:05 and measures the file, and 13:12 on the
			// same day does not, so the only record is dated 13:07.
			Run(scanner, dataManager, day.AddHours(13).AddMinutes(12));
			Assert.Equal(day.AddHours(13).AddMinutes(7), Sizes(dataManager, Path.Combine(dir, "a.c")).Single().RunDate);
		}
	}
}
