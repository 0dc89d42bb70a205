/*
 * Checks that scanner plugins are loaded while the program runs. The test compiles a scanner
 * assembly from source, copies it into the plugin folder in two halves while another scan is still
 * running, and waits until PluginManager's folder watcher registers it. It then runs a scan by
 * hand and checks that the new scanner ran exactly once, that the analysis window opens with it
 * loaded, and that the scanner configuration form shows it with the form's defaults while still
 * saving an edit made for FileSizeScanner. The finally block stops the watcher and removes the
 * file and both added scanners.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using jp.ac.vallano.pepm.engine;
using jp.ac.vallano.pepm.engine.ui;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.scan;
using Microsoft.CSharp;
using Xunit;

namespace jp.ac.vallano.pepm.tests
{
	public class PluginTests
	{
		// A third party's timer-based scanner with an interface before it: it records one LOC metric named after itself each run
		// and saves no parameters.
		private const string DROPPED_SCANNER = @"
using System;
using System.Collections;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;
public interface IDroppedOption {}
public class DroppedScanner : jp.ac.vallano.pepm.scan.ITimerBasedScanner
{
	private string _filename;
	public void Execute(TargetFile targetFile, IScannerDataManager dataManager, DateTime runDate)
	{
		MetricsData data = new MetricsData();
		data.Creator = Name;
		data.FilePath = Name;
		data.Value = ""1"";
		data.RunDate = data.ActualTime = runDate;
		data.MetricsDataType = MetricsDataType.TYPE_INTEGER_LOC;
		dataManager.Add(data);
	}
	public void Suspend() {}
	public void ShowConfigurationDialog() {}
	public bool HasConfigrationDialog() { return false; }
	public string Name { get { return ""DroppedScanner""; } set {} }
	public string Filename { get { return _filename; } set { _filename = value; } }
	public ICollection SupportedFileExtensions { get { return new ArrayList(); } set {} }
	public ScannerParameters DefaultParameters { get { return null; } set {} }
	public int TimeInterval { get { return 5; } set {} }
}";

		// A timer-based scanner whose run lasts until DroppedScanner is loaded.
		private class WaitingScanner : ITimerBasedScanner
		{
			/// <summary>
			/// Execute sets the flag on the scan's thread while the test thread polls it, so the
			/// field is volatile to make the write visible there.
			/// </summary>
			public volatile bool Running;
			public void Execute(TargetFile targetFile, IScannerDataManager dataManager, DateTime runDate)
			{
				Running = true;
				// Blocking here keeps the scan running until the dropped scanner is registered, so
				// the drop lands in the middle of a scan.
				Place.Until(() => PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Cast<IScanner>().Any(s => s.Name == "DroppedScanner"));
			}
			public void Suspend() {}
			public void ShowConfigurationDialog() {}
			public bool HasConfigrationDialog() { return false; }
			public string Name { get { return "WaitingScanner"; } set {} }
			public string Filename { get; set; }
			public ICollection SupportedFileExtensions { get; set; }
			public ScannerParameters DefaultParameters { get; set; }
			public int TimeInterval { get; set; }
		}

		[Fact]
		public void AScannerDroppedIntoThePluginFolderIsLoadedAndRunByTheNextScan()
		{
			Place.Enter();
			// The assembly is built outside the plugin folder and then copied in, so the watcher
			// only ever sees the copy.
			string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dropped", "DroppedScanner.dll");
			string dropped = Path.Combine(PluginManager.GetPluginFolder(), "DroppedScanner.dll");
			Directory.CreateDirectory(Path.GetDirectoryName(built));
			// Files left by an earlier run are deleted so that both the compile and the copy start
			// from nothing.
			File.Delete(built);
			File.Delete(dropped);
			// The source needs System.dll and the assembly that defines IScanner, the one that
			// declares the scan interfaces.
			CompilerParameters options = new CompilerParameters(new[] { "System.dll", typeof(IScanner).Assembly.Location }, built);
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, DROPPED_SCANNER);
			Assert.Empty(results.Errors);

			// Starts PluginManager's watcher on the plugin folder; without it the dropped file
			// would never be picked up.
			PluginManager.StartObservation();
			WaitingScanner waiting = new WaitingScanner();
			try
			{
				// dropped while a scan runs
				PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Add(waiting);
				DataManager dataManager = new DataManager();
				// Building the Scheduler starts a scan at once, which WaitingScanner then holds
				// open.
				Scheduler scheduler = new Scheduler(dataManager);
				Place.Until(() => waiting.Running);
				// copied slowly: the first half, then the rest
				byte[] image = File.ReadAllBytes(built);
				using (FileStream copy = File.Create(dropped))
				{
					// For two seconds the plugin folder holds only half of the assembly, so
					// loading has to wait until the file is whole.
					copy.Write(image, 0, image.Length / 2);
					copy.Flush();
					Thread.Sleep(2000);
					copy.Write(image, image.Length / 2, image.Length - image.Length / 2);
				}
				// The scanner is found by its file name, which PluginManager sets when it loads
				// the assembly.
				Place.Until(() => PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Cast<IScanner>().Any(s => s.Filename == "DroppedScanner.dll"));
				// This waits for the held scan, which WaitingScanner releases once the new scanner
				// is registered, and stops the scheduler's timer.
				Place.AwaitScan(scheduler);

				// Only a scan started after loading runs the new scanner; its metric is stored
				// under the path "DroppedScanner", which the next line waits for.
				scheduler.Scan();
				Place.Until(() => dataManager.Get(new DateTime(2000, 1, 1), DateTime.Now.AddDays(1), "DroppedScanner", MetricsDataType.TYPE_INTEGER_LOC).Count > 0 && !scheduler.IsRunning);
				// Although the file was written in two steps, the scanner is registered once and
				// its single run stored one value.
				Assert.Single(PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Cast<IScanner>(), s => s.Filename == "DroppedScanner.dll");
				Assert.Single(dataManager.Get(new DateTime(2000, 1, 1), DateTime.Now.AddDays(1), "DroppedScanner", MetricsDataType.TYPE_INTEGER_LOC));
				// Opening and closing the window shows that it copes with a loaded scanner whose
				// DefaultParameters are null.
				Place.OpenAnalysisWindow(dataManager).Dispose();

				// Scanners ... sorted by name: the first row is DroppedScanner, shown with the form's defaults, not FileSizeScanner's;
				// OK saves the interval edited for FileSizeScanner before
				ScannerConfigurationForm form = ScannerConfigurationTests.OpenFileSizeScanner(dataManager);
				((Control)Place.Get(form, "_intervalComboBox")).Text = "20";
				// Sorting the grid's view by the Scanner column puts DroppedScanner in row 0.
				DataGrid grid = (DataGrid)Place.Get(form, "_scannersDataGrid");
				((DataView)((CurrencyManager)grid.BindingContext[grid.DataSource, grid.DataMember]).List).Sort = "Scanner";
				Rectangle cell = grid.GetCellBounds(0, 0);
				// The click lands two pixels inside the top-left cell, which selects row 0 through
				// the form's MouseUp handler.
				Place.Call(form, "_scannersDataGrid_MouseUp", grid, new MouseEventArgs(MouseButtons.Left, 1, cell.X + 2, cell.Y + 2, 0));
				Assert.Equal("DroppedScanner [Timer-Based Scanner]", ((Control)Place.Get(form, "_paramGroupBox")).Text);
				Assert.Empty(((ListBox)Place.Get(form, "_selectedTypesListBox")).Items);
				((Button)Place.Get(form, "_okButton")).PerformClick();
				// The interval of 20 typed earlier for FileSizeScanner is saved on OK, even though
				// another row was selected afterwards.
				Assert.Equal(20, dataManager.LoadScannerParameters("FileSizeScanner").ScanInterval);
			}
			finally
			{
				((FileSystemWatcher)Place.Get(typeof(PluginManager), "_watcher")).EnableRaisingEvents = false;
				// The dropped file is deleted after the watcher is stopped, so its removal raises
				// no further plugin event.
				File.Delete(dropped);
				PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Remove(waiting);
				// FirstOrDefault gives null when the scanner never loaded, and removing null from
				// the list changes nothing.
				PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Remove(
					PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Cast<IScanner>().FirstOrDefault(s => s.Name == "DroppedScanner"));
			}
		}
	}
}
