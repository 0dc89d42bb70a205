/*
 * Starts the whole engine in an empty working directory and checks what start-up leaves behind:
 * the database file with its four tables, the bundled FileSizeScanner and RAWDataTableVisualizer
 * plugins, a running real-time scanner, and the tray icon with its menu. Choosing Quit must then
 * hide the icon and dispose the main object. A second test opens the About dialog with the
 * program's own version constants and closes it with OK.
 */
using System.Collections;
using System.IO;
using System.Linq;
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

namespace jp.ac.vallano.pepm.tests
{
	public class EngineTests
	{
		// A third party's real-time scanner that has never saved its parameters.
		private class LiveScanner : IRealTimeScanner
		{
			private bool _running;
			/// <summary>
			/// Execute only sets the flag, so IsRunning being true after start-up shows that the
			/// engine called it.
			/// </summary>
			public void Execute(IScannerDataManager dataManager) { _running = true; }
			public bool IsRunning() { return _running; }
			public void Suspend() { _running = false; }
			public void ShowConfigurationDialog() {}
			public bool HasConfigrationDialog() { return false; }
			public string Name { get { return "LiveScanner"; } set {} }
			public string Filename { get; set; }
			public ICollection SupportedFileExtensions { get; set; }
			public ScannerParameters DefaultParameters { get; set; }
		}

		[Fact]
		public void StartCreatesTheDatabaseLoadsThePluginsAndQuitRemovesTheTrayIcon()
		{
			string dir = Place.EnterEmpty();
			LiveScanner live = new LiveScanner();
			// The scanner is registered before PEPMMain is built so that start-up finds it, and it
			// is removed in the finally block so that later tests never see it, even if
			// construction throws.
			PluginManager.Instance.GetScanners(PluginManager.REAL_TIME_SCANNER).Add(live);
			PEPMMain main;
			try
			{
				main = new PEPMMain();
			}
			finally
			{
				PluginManager.Instance.GetScanners(PluginManager.REAL_TIME_SCANNER).Remove(live);
			}
			Assert.True(live.IsRunning());
			// Waits for the first scan to finish and stops the scheduler's timer; turning off
			// PluginManager's watcher afterwards keeps changes in the plugin folder from reloading
			// plugins during later tests.
			Place.AwaitScan((Scheduler)Place.Get(main, "_scheduler"));
			((FileSystemWatcher)Place.Get(typeof(PluginManager), "_watcher")).EnableRaisingEvents = false;

			Assert.True(File.Exists(Path.Combine(dir, "db/PEPM.fdb")));
			FbConnection conn = DBManager.GetFbConnection();
			Assert.True(new MetricsDataDBDAO().IsTableExist(conn));
			Assert.True(new ScannerHistoryDBDAO().IsTableExist(conn));
			Assert.True(new TargetFileDBDAO().IsTableExist(conn));
			Assert.True(new ScanHistoryDBDAO().IsTableExist(conn));
			DBManager.CloseDBConnection(conn);

			Assert.Contains(PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Cast<IScanner>(),
				s => s.Name == "FileSizeScanner" && s.Filename == "FileSizeScanner.dll");
			Assert.Contains(PluginManager.Instance.GetVisualizers().Cast<IVisualizer>(), v => v.Name == "RAWDataTableVisualizer");

			ContextMenu menu = (ContextMenu)Place.Get(main, "_contextMenu");
			Assert.Equal(new[] { "Show Results ...", "TargetFolders ...", "Scanners ...", "About ...", "Quit" },
				menu.MenuItems.Cast<MenuItem>().Select(m => m.Text).Where(t => t != "-").ToArray());
			NotifyIcon icon = (NotifyIcon)Place.Get(main, "_notifyIcon");
			Assert.True(icon.Visible);

			// Separators count toward the index, so Quit, the fifth named item, sits at index 6.
			menu.MenuItems[6].PerformClick();
			Assert.False(icon.Visible);
			Assert.True(main.IsDisposed);
		}

		[Fact]
		public void AboutShowsTheVersionAndReleaseDateAndClosesOnOK()
		{
			// The joined texts must hold the application name label, the Version line and the
			// Release Date line that the constructor builds from these constants.
			VersionInfoForm form = new VersionInfoForm(PEPMMain.VERSION, PEPMMain.RELEASE_DATE);
			form.Show();
			string text = string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text));

			Assert.Contains("EASE: CORE", text);
			Assert.Contains("1.0.0.1", text);
			Assert.Contains("May 25, 2006", text);
			((Button)Place.Get(form, "_okButton")).PerformClick();
			Assert.True(form.IsDisposed);
		}
	}
}
