using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using jp.ac.vallano.pepm.engine;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.scan;
using Microsoft.CSharp;
using Xunit;

namespace jp.ac.vallano.pepm.tests
{
	public class PluginTests
	{
		// A third party's timer-based scanner: it records one LOC metric named after itself each run.
		private const string DROPPED_SCANNER = @"
using System;
using System.Collections;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;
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

		[Fact]
		public void AScannerDroppedIntoThePluginFolderIsLoadedAndRunByTheNextScan()
		{
			Place.Enter();
			string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dropped", "DroppedScanner.dll");
			string dropped = Path.Combine(PluginManager.GetPluginFolder(), "DroppedScanner.dll");
			Directory.CreateDirectory(Path.GetDirectoryName(built));
			File.Delete(built);
			File.Delete(dropped);
			CompilerParameters options = new CompilerParameters(new[] { "System.dll", typeof(IScanner).Assembly.Location }, built);
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, DROPPED_SCANNER);
			Assert.Empty(results.Errors);

			PluginManager.StartObservation();
			try
			{
				File.Move(built, dropped);
				Place.Until(() => PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Cast<IScanner>().Any(s => s.Filename == "DroppedScanner.dll"));

				DataManager dataManager = new DataManager();
				Place.AwaitScan(new Scheduler(dataManager));
				Assert.Single(dataManager.Get(new DateTime(2000, 1, 1), DateTime.Now.AddDays(1), "DroppedScanner", MetricsDataType.TYPE_INTEGER_LOC));
			}
			finally
			{
				((FileSystemWatcher)Place.Get(typeof(PluginManager), "_watcher")).EnableRaisingEvents = false;
				File.Delete(dropped);
				PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Remove(
					PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER).Cast<IScanner>().FirstOrDefault(s => s.Name == "DroppedScanner"));
			}
		}
	}
}
