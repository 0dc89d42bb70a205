/*
 * Loads plug-in assemblies from a "plugin" folder under the current directory and sorts every
 * instantiable type into static lists of timer-based scanners, real-time scanners and visualizers.
 * The static constructor creates the folder and loads all DLLs on first use of the class.
 * StartObservation then watches the folder so that DLLs created or changed later are loaded too. A
 * type implementing several plug-in interfaces lands in each matching list.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections;
using jp.ac.vallano.pepm.scan;
using jp.ac.vallano.pepm.visualization;

namespace jp.ac.vallano.pepm.manager
{	
	public class PluginManager
	{

		public const string PLUGIN_FOLDER = "plugin";				
	
		public const int REAL_TIME_SCANNER = 0;
		public const int TIMER_BASED_SCANNER = 1;
		
		private static ArrayList _realTimeScanners;
		private static ArrayList _timerBasedScanners;			
		private static ArrayList _visualizers;

		private static string _pluginFolder;

		private static IPluginManagerObserver _observer;
		private static FileSystemWatcher _watcher;

		private static PluginManager instance = new PluginManager();
		/// <summary>
		/// The lists are created before LoadAll, which needs them and the _pluginFolder path that
		/// CreatePluginFolder sets.
		/// </summary>
		static PluginManager()
		{
			_timerBasedScanners = new ArrayList();
			_realTimeScanners = new ArrayList();
			_visualizers = new ArrayList();

			CreatePluginFolder();
			LoadAll();			
		}

		public static PluginManager Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Returns the live list, not a copy; any type other than TIMER_BASED_SCANNER yields the
		/// real-time list.
		/// </summary>
		public ArrayList GetScanners(int type)
		{
			if(type == TIMER_BASED_SCANNER)
				return _timerBasedScanners;
			return _realTimeScanners;
		}

		/// <summary>
		/// A new list, with the real-time scanners first and then the timer-based ones.
		/// </summary>
		public ArrayList GetScanners()
		{			
			ArrayList scanners = new ArrayList();
			if(_realTimeScanners != null)
				for(int i=0; i<_realTimeScanners.Count; i++)
					scanners.Add(_realTimeScanners[i]);

			if(_timerBasedScanners != null)
				for(int i=0; i<_timerBasedScanners.Count; i++)
					scanners.Add(_timerBasedScanners[i]);

			return scanners;
		}

		public ArrayList GetVisualizers()
		{
			// Each call hands out fresh clones, so each caller gets its own visualizer instances.
			ArrayList visualizers = new ArrayList();
			for(int i=0; i<_visualizers.Count; i++)
				visualizers.Add(((IVisualizer)_visualizers[i]).Clone());

			return visualizers;
		}
	
		public static IPluginManagerObserver Observer
		{
			get{ return _observer;}
			set{ _observer = value; }
		}

		public static void StartObservation()
		{
			_watcher = new FileSystemWatcher();			
			_watcher.Path = PluginManager.GetPluginFolder();
			_watcher.NotifyFilter =  NotifyFilters.FileName
									| NotifyFilters.DirectoryName
									| NotifyFilters.LastAccess
									| NotifyFilters.LastWrite
									| NotifyFilters.LastAccess;

			// Only .dll files raise events. Created and Changed both go to PluginFolderUpdated;
			// deletions and renames are ignored.
			_watcher.Filter = "*.dll";
			_watcher.Created += new FileSystemEventHandler(PluginFolderUpdated);
			_watcher.Changed += new FileSystemEventHandler(PluginFolderUpdated);
			_watcher.EnableRaisingEvents = true;				
		}

		
		
		private static void LoadAll()
		{			
			DirectoryInfo di = new DirectoryInfo( _pluginFolder );
			FileInfo[] pluginDlls = di.GetFiles("*.dll");
			for(int i=0; i<pluginDlls.Length; i++)			
			{
				// Strips the extension to get the assembly name, e.g. "Metrics.dll" becomes
				// "Metrics", which Load resolves through the private path.
				LoadDll(pluginDlls[i].Name.Replace(pluginDlls[i].Extension, ""), false);						
			}			
		}

		private static void LoadDll(string filename, bool sendUpdate)
		{			
			try
			{				
				AppDomain.CurrentDomain.AppendPrivatePath(PLUGIN_FOLDER);
				Assembly assembly = AppDomain.CurrentDomain.Load(filename);
				Type [] types = assembly.GetTypes();
		
				foreach(Type type in types)
				{
					// Abstract types and types with no public parameterless constructor cannot be
					// created by Activator, so they are skipped.
					if(type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
						continue;

					object pluginObject = Activator.CreateInstance(type);

					if(pluginObject is ITimerBasedScanner)
					{
						ITimerBasedScanner tbs = (ITimerBasedScanner)pluginObject;
						tbs.Filename = filename+".dll";
						// Membership is judged by the plug-in's Equals.
						lock(_timerBasedScanners.SyncRoot)
							if(!_timerBasedScanners.Contains(tbs))
								_timerBasedScanners.Add(tbs);
					}

					if(pluginObject is IRealTimeScanner)
					{
						IRealTimeScanner rts = (IRealTimeScanner)pluginObject;
						rts.Filename = filename+".dll";
						if(!_realTimeScanners.Contains(rts))
						{
							_realTimeScanners.Add(rts);
							// The observer hears only of scanners loaded through the watcher, not
							// of those found at startup.
							if(sendUpdate)
								if(_observer != null)
									_observer.UpdateRealTimeScanners();
						}
					}

					if(pluginObject is IVisualizer)
					{
						IVisualizer v = (IVisualizer)pluginObject;
						if(!_visualizers.Contains(v))
							_visualizers.Add(v);						
					}
				}			
			}
			catch(Exception e)
			{
				// A failing assembly is logged and skipped; any types created before the failure
				// stay registered.
				Console.WriteLine("PluginManager.LoadDll: "+e);
			}
		}

		public static string GetPluginFolder()
		{
			return _pluginFolder;
		}

		private static void CreatePluginFolder()
		{
			_pluginFolder = Directory.GetCurrentDirectory()+"/"+PLUGIN_FOLDER; 
						
			if(!Directory.Exists( _pluginFolder ))
			{
				Directory.CreateDirectory( _pluginFolder );	
			}
		}

		/// <summary>
		/// Synchronized on the type, so watcher events arriving on different threads load one DLL
		/// at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void PluginFolderUpdated(Object source, System.IO.FileSystemEventArgs e)
		{							
			Console.WriteLine("PluginFolderUpdated -> File: " +  e.FullPath + " " + e.ChangeType);			

			FileInfo fi = new FileInfo(e.FullPath);
			string filename = fi.Name.Replace(fi.Extension, "");
			// a file still being copied fails to load; a later Changed event loads it once
			foreach(Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
				if(loaded.GetName().Name == filename)
					return;
			LoadDll(filename, true);
		}	
	}
}
