/*
 * Runs as a hidden tray application: the form stays minimized, disabled and out of the taskbar,
 * and a notify icon with a context menu opens the results, target folder, scanner and version
 * windows. The constructor's startup order matters: it creates the database, then the super root,
 * the data manager, the real-time scanners and the Scheduler, and only then starts the icon timer
 * and plugin observation. The Scheduler reads the last scan time from scan history and scans at
 * once. After that it scans every five minutes on a new thread, giving each enabled timer-based
 * scanner a clone of the super-root tree and then saving the scan time. The form's timer polls
 * Scheduler.IsRunning to blink the tray icon while a scan runs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.scan;
using jp.ac.vallano.pepm.engine.ui;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.entity.db;
using FirebirdSql.Data.FirebirdClient;

namespace jp.ac.vallano.pepm.engine
{
	/// <summary>
	/// EASEのMain。
	/// </summary>
	public class PEPMMain : System.Windows.Forms.Form, IPluginManagerObserver
	{
		private const string	TASK_TRAY_ICON	= "taskTrayIcon.ico";
		private const string	TASK_TRAY_ICON2	= "taskTrayIcon2.ico";
		public const string	VERSION	= "1.0.0.1";
		public const string	RELEASE_DATE	= "May 25, 2006";
		public const string APPLICATION_NAME = "EASE: CORE";

		private System.Drawing.Icon icon1 = null;
		private System.Drawing.Icon icon2 = null;
		private System.Windows.Forms.NotifyIcon _notifyIcon;
		private System.Windows.Forms.ContextMenu _contextMenu;
		private System.Windows.Forms.MenuItem _quitMenuItem;
		private System.Windows.Forms.MenuItem _showResultsMenuItem;
		private System.Windows.Forms.MenuItem _targetFoldersMenuItem;
		private System.Windows.Forms.MenuItem _scannersMenuItem;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.MenuItem _aboutMenuItem;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.Timer _scanTimer;

		private DataManager _dataManager;		
		private Scheduler _scheduler;
		
		private ArrayList _realTimeScanners;

		//Windows
		private AnalysisWindow _analysisWindow;
		private TargetFoldersForm _targetFoldersForm;
		private ScannerConfigurationForm _scannerConfigurationForm;
		private VersionInfoForm _versionInfoForm;

		/// <summary>
		/// 新しいインスタンスの初期化を行います。
		/// </summary>
		public PEPMMain()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
			
			this.WindowState = FormWindowState.Minimized;

			// Both icons come from embedded manifest resources found by exact name; the tick
			// handler compares the current icon with icon1 to pick the next one, so icon1 is the
			// resting icon.
			icon1 = new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(TASK_TRAY_ICON));
			icon2 = new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(TASK_TRAY_ICON2));
			_notifyIcon.Icon = icon1;
			_notifyIcon.Text = APPLICATION_NAME + " " + VERSION;

			//データベース作成
			DBManager manager = new DBManager();
			// The database has to exist before anything that reads it: DataManager, scanner
			// parameter loading and the Scheduler's scan-history lookup all come after this call.
			manager.CreateDataBase();
			
			//スーパールート取得
			InitSuperRoot();

			//DataManagerの取得
			_dataManager = new DataManager();

			//リアルタイムスキャナの起動
			ExecuteRealTimeScanners();

			//スケジューラの取得
			_scheduler = new Scheduler(_dataManager);
			
			//スキャンタイマの起動
			_scanTimer.Start();

			//PluginManagerのObserverをこのクラスに設定し，監視をスタート．
			jp.ac.vallano.pepm.manager.PluginManager.StartObservation();
			// From here on, plugin changes call UpdateRealTimeScanners.
			jp.ac.vallano.pepm.manager.PluginManager.Observer = this;  //これによって変更があった時に通知を受ける．
		}

		//起動時にリアルタイムスキャナを実行
		private void ExecuteRealTimeScanners(){
			// This same list is later given to ScannerConfigurationForm, so the form and this
			// class share the scanner instances.
			_realTimeScanners = PluginManager.Instance.GetScanners(PluginManager.REAL_TIME_SCANNER);
			if( _realTimeScanners != null ){
				for( int i = 0; i < _realTimeScanners.Count ; i++ ){
					IRealTimeScanner irts = (IRealTimeScanner)_realTimeScanners[i];
					
					ScannerParameters sp = _dataManager.LoadScannerParameters(irts.Name);
					// A scanner with no saved parameters runs by default, while one with
					// parameters runs only if IsValid; the IsRunning check stops a repeat call
					// through UpdateRealTimeScanners from starting a running scanner a second
					// time.
					if( sp == null || sp.IsValid ){
						if( !irts.IsRunning() ){
							irts.Execute(_dataManager);
						}
					}
				}
			}
		}
		
		//スーパールートを初期化する。
		private void InitSuperRoot(){
			// A singleton, so the Scheduler's later GetSuperRoot and UpdateTargetFolders calls
			// work on the tree set up here.
			SuperRootManager manager = SuperRootManager.Instance;
			manager.InitSuperRoot();
		}
		/// <summary>
		/// 使用されているすべてのリソースをクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PEPMMain));
			this._notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this._contextMenu = new System.Windows.Forms.ContextMenu();
			this._showResultsMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this._targetFoldersMenuItem = new System.Windows.Forms.MenuItem();
			this._scannersMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this._aboutMenuItem = new System.Windows.Forms.MenuItem();
			this._quitMenuItem = new System.Windows.Forms.MenuItem();
			this._scanTimer = new System.Windows.Forms.Timer(this.components);
			// 
			// _notifyIcon
			// 
			this._notifyIcon.ContextMenu = this._contextMenu;
			this._notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("_notifyIcon.Icon")));
			this._notifyIcon.Text = "";
			this._notifyIcon.Visible = true;
			// 
			// _contextMenu
			// 
			this._contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this._showResultsMenuItem,
																						 this.menuItem2,
																						 this._targetFoldersMenuItem,
																						 this._scannersMenuItem,
																						 this.menuItem3,
																						 this._aboutMenuItem,
																						 this._quitMenuItem});
			// 
			// _showResultsMenuItem
			// 
			this._showResultsMenuItem.Index = 0;
			this._showResultsMenuItem.Text = "Show Results ...";
			this._showResultsMenuItem.Click += new System.EventHandler(this._showResultsMenuItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// _targetFoldersMenuItem
			// 
			this._targetFoldersMenuItem.Index = 2;
			this._targetFoldersMenuItem.Text = "TargetFolders ...";
			this._targetFoldersMenuItem.Click += new System.EventHandler(this._targetFoldersMenuItem_Click);
			// 
			// _scannersMenuItem
			// 
			this._scannersMenuItem.Index = 3;
			this._scannersMenuItem.Text = "Scanners ...";
			this._scannersMenuItem.Click += new System.EventHandler(this._scannersMenuItem_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 4;
			this.menuItem3.Text = "-";
			// 
			// _aboutMenuItem
			// 
			this._aboutMenuItem.Index = 5;
			this._aboutMenuItem.Text = "About ...";
			this._aboutMenuItem.Click += new System.EventHandler(this._aboutMenuItem_Click);
			// 
			// _quitMenuItem
			// 
			this._quitMenuItem.Index = 6;
			this._quitMenuItem.Text = "Quit";
			this._quitMenuItem.Click += new System.EventHandler(this._quitMenuItem_Click);
			// 
			// _scanTimer
			// 
			this._scanTimer.Interval = 500;
			this._scanTimer.Tick += new System.EventHandler(this._scanTimer_Tick);
			// 
			// PEPMMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Enabled = false;
			this.Name = "PEPMMain";
			this.ShowInTaskbar = false;
			this.Text = "PEPMain";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Resize += new System.EventHandler(this.PEPMMain_Resize);
			this.Closed += new System.EventHandler(this.PEPMMain_Closed);
		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The form is not passed to Application.Run, so closing it does not end the message
			// loop; only Application.Exit in the Quit handler does.
			new PEPMMain();
			Application.Run();
		}

		private void PEPMMain_Resize(object sender, System.EventArgs e) {
			// Keeps the form out of sight: whenever it is minimized it is hidden as well.
			if( this.WindowState == FormWindowState.Minimized ){
				this.Hide();
			}
		}

		private void _quitMenuItem_Click(object sender, System.EventArgs e) {
			// Closes the analysis window first, then hides the tray icon so it does not stay in
			// the tray, then disposes the form and ends the message loop started in Main.
			if(_analysisWindow != null && _analysisWindow.IsDisposed == false){
				_analysisWindow.Close();
			}
			this._notifyIcon.Visible = false;
			this.Dispose();			
			Application.Exit();
		}

		//エンジンメニューのリザルト分析画面が押されたら．．．
		private void _showResultsMenuItem_Click(object sender, System.EventArgs e) {
			this.Hide();
			// Each window handler reuses a live instance and builds a new one only when none
			// exists or the old one was disposed after closing, so at most one of each is open.
			if(_analysisWindow == null || _analysisWindow.IsDisposed == true){
				_analysisWindow = new AnalysisWindow(_dataManager);
				_analysisWindow.Show();
				_analysisWindow.WindowState = FormWindowState.Normal;
			}else{
				_analysisWindow.Show();
				if(_analysisWindow.WindowState == FormWindowState.Minimized){
					// Unlike the other windows, a minimized analysis window is restored as
					// maximized.
					_analysisWindow.WindowState = FormWindowState.Maximized;
				}
			}
		}

		//エンジンメニューのターゲットフォルダの設定が押されたら．．．
		private void _targetFoldersMenuItem_Click(object sender, System.EventArgs e) {
			this.Hide();
			if( _targetFoldersForm == null || _targetFoldersForm.IsDisposed == true ){
				_targetFoldersForm = new TargetFoldersForm();
				_targetFoldersForm.Show();
			}else{
				_targetFoldersForm.Show();
				if( _targetFoldersForm.WindowState == FormWindowState.Minimized ){
					_targetFoldersForm.WindowState = FormWindowState.Normal;
				}
			}
		}

		//エンジンメニューのスキャナー設定用ウインドウをオープンする．
		private void _scannersMenuItem_Click(Object sender, EventArgs e){
			this.Hide();
			if( this._scannerConfigurationForm == null || _scannerConfigurationForm.IsDisposed == true ){
				// Passes the real-time scanner list started in ExecuteRealTimeScanners, so the
				// form works on those running instances.
				_scannerConfigurationForm = new ScannerConfigurationForm(_dataManager, this._realTimeScanners);
				_scannerConfigurationForm.Show();
			}else{
				_scannerConfigurationForm.Show();
				if( _scannerConfigurationForm.WindowState == FormWindowState.Minimized ){
					_scannerConfigurationForm.WindowState = FormWindowState.Normal;
				}
			}
		}
		
		//IPluginManagerObserver
		public void UpdateRealTimeScanners(){
			// Re-reads the real-time scanner list and starts any scanner that is not already
			// running.
			ExecuteRealTimeScanners();
		}

		//エンジンメニューのAboutがクリックされたら…
		private void _aboutMenuItem_Click(object sender, System.EventArgs e) {
			// Unlike the other menu handlers, this one does not hide the main form.
			if( this._versionInfoForm == null || _versionInfoForm.IsDisposed == true ){
				_versionInfoForm = new VersionInfoForm(VERSION, RELEASE_DATE);
				_versionInfoForm.Show();
			}else{
				_versionInfoForm.Show();
				if( _versionInfoForm.WindowState == FormWindowState.Minimized ){
					_versionInfoForm.WindowState = FormWindowState.Normal;
				}
			}
		}

		//エンジンがCloseされた時の処理
		private void PEPMMain_Closed(object sender, System.EventArgs e) {
			this._notifyIcon.Visible = false;		
		}

		//アイコンを点滅
		private void _scanTimer_Tick(object sender, System.EventArgs e) {
			// The timer ticks every 500 ms, so during a scan the icon swaps on every tick, a full
			// blink each second; when idle it is set back to icon1, but only if it shows icon2.
			if( this._scheduler.IsRunning){
				if(_notifyIcon.Icon.Equals(icon1)){
					_notifyIcon.Icon = icon2;
				}else{
					_notifyIcon.Icon = icon1;
				}
			}else{
				if(!_notifyIcon.Icon.Equals(icon1)){
					_notifyIcon.Icon = icon1;
				}
			}
		}	
	}

	/// <summary>
	/// スケジューラクラスです。定周期でスキャンを行います。
	/// </summary>
	public class Scheduler{
		/// <summary>
		/// 5.0 × 60 × 1000 gives a timer interval of 300000 ms.
		/// </summary>
		private const double INTERVAL_MINUTES = 5.0;
		private const double MINUTE_SECONDS = 60;
		private const double SECOND_IN_MILLISECONDS = 1000.0;

		IScannerDataManager	_scannerDataManager;
		System.Timers.Timer _timer;
		DateTime			_previousScanTime;
		DateTime			_currentScanTime;
		ArrayList			_scanners;
		/// <summary>
		/// The scan thread sets this at the start of StartScan and clears it at the end;
		/// OnTimedEvent reads it to skip overlapping scans, and the tray timer reads it through
		/// IsRunning.
		/// </summary>
		bool				_isRunning = false;

		public Scheduler(IScannerDataManager scannerDataManager){
			_scannerDataManager = scannerDataManager;

			//Scannerを取得する．
			_scanners = PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER);

			//前回のスキャン時刻を取得する．
			FbConnection fbConnection = DBManager.GetFbConnection();
			ScanHistory sh = new ScanHistoryDBDAO().FindScanHistory(fbConnection);
			DBManager.CloseDBConnection(fbConnection);

			// With no history, the previous scan time is taken as startup time, so the first
			// scan's target folder update starts from now.
			if( sh == null){
				_previousScanTime = DateTime.Now;
			}else{
				_previousScanTime = sh.PreviousScanTime;
			}
			
			//Set logical time
			_currentScanTime = DateTime.Now;

			//Execute scanners at logical time Now.
			Scan();

			// The first scan is already running on its own thread, so the timer's first tick comes
			// five minutes after startup.
			_timer = new System.Timers.Timer();
			_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
			_timer.Interval = INTERVAL_MINUTES * MINUTE_SECONDS * SECOND_IN_MILLISECONDS;
			_timer.Enabled = true;
		}
		
		public void Elapsed(){}

		/// <summary>
		/// スキャンを行います。メインスレッドの処理です。
		/// </summary>
		public void Scan(){
			// Returns at once; StartScan does the work on a new thread.
			Thread thread = new Thread(new ThreadStart(StartScan)); //別スレッドで処理．
			thread.Start();
		}
		
		private ICollection getScanners(){
			//プラグインフォルダの監視スレッドが追加しても，このスキャンはコピーを回す．
			lock(_scanners.SyncRoot){
				// The list is copied under its SyncRoot, so StartScan can iterate the copy while
				// plugin monitoring adds scanners to the original.
				return new ArrayList(_scanners);
			}
		}

		//定周期で呼ばれて，別のスレッドでスキャンを行う．
		private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)	{
			//前回のスキャンがまだ終わっていなければ，このスキャンは行わない．
			if( _isRunning ){
				// A tick that arrives during a scan is dropped, not queued; the next chance is the
				// following tick.
				return;
			}
			// SignalTime, when the timer fired, becomes the logical scan time that is passed to
			// the scanners and stored in the history.
			_currentScanTime = e.SignalTime;
			Scan();
		}

		//スキャンスレッドで実際にスキャンを行います。
		private void StartScan(){
			_isRunning = true;
			Console.WriteLine(">>>>>>>  Scan: " + _currentScanTime + "." + _currentScanTime.Millisecond );
			Console.WriteLine(">>>>>>>  PreviousScan: " + _previousScanTime + "." + _previousScanTime.Millisecond );

			//ターゲットフォルダを前回のスキャン時刻から定める．
			UpdateTargetFolders();

			//スーパールートのクローン（ターゲットフォルダを含む）
			TargetFile cloneTree = TargetFileUtil.CloneTree(null, SuperRootManager.Instance.GetSuperRoot());

			//スキャナの実行
			IEnumerator enumerator = getScanners().GetEnumerator();
			if( enumerator != null ){
				while( enumerator.MoveNext() ) {
					// The cast expects every entry from the timer-based scanner list to implement
					// ITimerBasedScanner.
					ITimerBasedScanner scanner = (ITimerBasedScanner)enumerator.Current;

					ScannerParameters sp = _scannerDataManager.LoadScannerParameters(scanner.Name);
					// Same rule as for real-time scanners: no saved parameters means run, and
					// saved parameters mean run only if IsValid.
					if(sp != null){
						if(sp.IsValid){
							scanner.Execute(cloneTree, _scannerDataManager, _currentScanTime);
						}
					}else{
						scanner.Execute(cloneTree, _scannerDataManager, _currentScanTime);
					}
				}
			}

			//スキャンタイムを更新して，EASEが終了しても，継続して処理が行えるようにする．
			_previousScanTime = _currentScanTime;

			//スキャンの実行時間の保存
			FbConnection fbConnection = DBManager.GetFbConnection();
			// Saving _currentScanTime lets the next start's constructor use it as the previous
			// scan time.
			new ScanHistoryDBDAO().UpdateScanHistory(new ScanHistory( this._currentScanTime ), fbConnection);
			DBManager.CloseDBConnection(fbConnection);
			
			// Cleared only after the history is written, so a tick during the database write still
			// sees a scan in progress.
			_isRunning = false;
		}

		//ターゲットフォルダを更新する．
		private void UpdateTargetFolders(){
			// The target folders are chosen against the previous scan time, which StartScan moves
			// forward only after all scanners finish.
			SuperRootManager.Instance.UpdateTargetFolders(_previousScanTime);
		}	

		public bool IsRunning{
			get{return this._isRunning;}
		}	
	}

	public class ScanTimerEventArgs:EventArgs{
		public bool IsStart;
	}
}
