/*
 * Helpers shared by every test. Each test enters its own temporary working directory, optionally
 * with a new database and super root; Folder creates source trees to watch, and Measure records
 * one metric run. Get and Call reach private fields and methods by reflection, Until polls a
 * condition with a time limit, and AwaitScan waits for a Scheduler's scan to end. Tests run one at
 * a time, as the assembly attribute sets, because the current directory and the PluginManager and
 * SuperRootManager instances are shared by all of them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using jp.ac.vallano.pepm.engine;
using jp.ac.vallano.pepm.engine.ui;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.entity.db;
using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.scan;
using jp.ac.vallano.pepm.visualization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jp.ac.vallano.pepm.tests
{
	/// <summary>
	/// The working directory of one test: its own db/ and xml/, as the program keeps them beside PEPMEngine.exe.
	/// </summary>
	public static class Place
	{
		static Place()
		{
			// PluginManager reads plugin/ of the working directory once, as at the program's start.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			// Reading Instance creates the manager now, while the current directory is still the
			// build output, before any test moves to its own directory.
			PluginManager manager = PluginManager.Instance;
		}

		public static string EnterEmpty()
		{
			// A GUID in the name gives each test a directory no other test has used, so it starts
			// with no database or xml files.
			string dir = Path.Combine(Path.GetTempPath(), "pepm-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Directory.SetCurrentDirectory(dir);
			return dir;
		}

		public static string Enter()
		{
			string dir = EnterEmpty();
			// The database is created in the new working directory, and the super root is set up
			// again so that folders added by earlier tests are gone.
			new DBManager().CreateDataBase();
			SuperRootManager.Instance.InitSuperRoot();
			return dir;
		}

		public static string Folder(string root, params string[] files)
		{
			// The tree sits in its own temporary directory, apart from the working directory, and
			// the returned path is the root folder itself, not its parent.
			string dir = Path.Combine(Path.GetTempPath(), "pepm-src-" + Guid.NewGuid().ToString("N"), root);
			foreach (string file in files)
			{
				string path = Path.Combine(dir, file);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// Each file holds ten x's per character of its name, so "a.c" gets 30 bytes and
				// "c.java" 60.
				File.WriteAllText(path, new string('x', file.Length * 10));
			}
			return dir;
		}

		public static void Measure(DataManager dataManager, string path, DateTime runDate, string value, MetricsDataType type)
		{
			MetricsData data = new MetricsData();
			data.Creator = "FileSizeScanner";
			// The actual time is always one second after the run date, which the rows that
			// AnalysisTests expects rely on.
			data.ActualTime = runDate.AddSeconds(1);
			data.Value = value;
			data.FilePath = path;
			data.RunDate = runDate;
			data.MetricsDataType = type;
			dataManager.Add(data);
		}

		/// <summary>The analysis window with RAWDataTableVisualizer chosen, once FileSizeScanner's first run has saved its parameters.</summary>
		public static AnalysisWindow OpenAnalysisWindow(DataManager dataManager)
		{
			// Saves the first timer-based scanner's default parameters, as its first run would,
			// before the window reads them.
			dataManager.SaveScannerParameters(((IScanner)PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER)[0]).DefaultParameters);
			AnalysisWindow window = new AnalysisWindow(dataManager);
			window.Show();
			((ComboBox)Get(window, "_visualizersComboBox")).SelectedIndex =
				PluginManager.Instance.GetVisualizers().Cast<IVisualizer>().ToList().FindIndex(v => v.Name == "RAWDataTableVisualizer");
			return window;
		}

		public static object Get(object owner, string name)
		{
			// Passing a Type reads a static field, in which case GetValue gets null as its target.
			Type type = owner as Type ?? owner.GetType();
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			return field.GetValue(owner is Type ? null : owner);
		}

		public static object Call(object owner, string name, params object[] args)
		{
			// Only instance methods are searched, and the name must not be overloaded, or
			// GetMethod throws an ambiguous match error.
			MethodInfo method = owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			return method.Invoke(owner, args);
		}

		public static void Until(Func<bool> condition)
		{
			// Up to 300 tries 100 ms apart, about 30 seconds; the final assertion evaluates the
			// condition once more, so a timeout fails the test instead of passing silently.
			for (int i = 0; i < 300 && !condition(); i++)
			{
				Thread.Sleep(100);
			}
			Assert.True(condition());
		}

		/// <summary>Waits for the scan that a Scheduler starts and stops its 5 minute timer.</summary>
		public static void AwaitScan(Scheduler scheduler)
		{
			// The scan counts as done once a scan history row exists and the scheduler is no
			// longer running.
			Until(() => ScanTime() != null && !scheduler.IsRunning);
			((System.Timers.Timer)Get(scheduler, "_timer")).Enabled = false;
		}

		public static ScanHistory ScanTime()
		{
			// Each call opens its own connection and closes it before returning, so polling it
			// through Until leaves no connection open.
			FbConnection conn = DBManager.GetFbConnection();
			ScanHistory history = new ScanHistoryDBDAO().FindScanHistory(conn);
			DBManager.CloseDBConnection(conn);
			return history;
		}
	}
}
