/*
 * Records the byte length of source files as metrics, scanning a tree of target files only when a
 * run is due. Execute loads stored parameters and run history through the data manager, falling
 * back to built-in defaults. It then decides from an interval or a daily clock time whether this
 * run is due. If so, it walks the tree recursively with ScanTargetFile and saves the new run time.
 * ScanTargetFile reads fields that Execute sets, so Execute must set them before any scan.
 */
using System;
using System.IO;
using System.Collections;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;

namespace jp.ac.vallano.pepm.scan
{
    public class FileSizeScanner : ITimerBasedScanner, IScanner
    {
        private const string NAME = "FileSizeScanner";
        private const int DEFAULT_SCAN_TIME = 5;

        private TargetFile _targetFile;
        private ScannerParameters _scannerParams;
        private ArrayList _fileExtList;
        private IScannerDataManager _dataManager;

        // ITimeBasedScanner
        private int _timeInterval;
        private ICollection _supportedFileExtensions;

        // IScanner
        private DateTime _runDate;
        private ScannerParameters _defaultParameters;
        private ScannerHistory _scannerHistory;
        private string _fileName;

        /// <summary>
        /// Previous run time used when no history exists, so the first interval check sees a very
        /// large elapsed time and the run is due.
        /// </summary>
        private static DateTime INIT_RUN_TIME = DateTime.Parse("1900-01-01");

        /// <summary>
        /// Extensions must be set before the defaults, because the default parameters take that
        /// same collection as their target types.
        /// </summary>
        public FileSizeScanner()
        {
            InitSupportedFileExtensions();
            InitDefaultParameters();
        }

        #region IScanner Members
        public void Execute(TargetFile targetFile, IScannerDataManager scannerDataManager, DateTime runDate)
        {
            // Null inputs end the call at once, leaving parameters and history untouched.
            if (targetFile == null || scannerDataManager == null) return;

            _targetFile = targetFile;
            _dataManager = scannerDataManager;
            _runDate = runDate;

            _scannerParams = scannerDataManager.LoadScannerParameters(Name);

            // When nothing is stored, the defaults are used and also persisted, so later runs load
            // them from the data manager.
            if (_scannerParams == null)
            {
                _scannerParams = _defaultParameters;
                _dataManager.SaveScannerParameters(_defaultParameters);
            }

            _scannerHistory = _dataManager.LoadScannerHistory(FileSizeScanner.NAME);
            if (_scannerHistory == null)
            {
                _scannerHistory = new ScannerHistory();
                _scannerHistory.ScannerName = FileSizeScanner.NAME;
                _scannerHistory.PreviousRunTime = INIT_RUN_TIME;
            }

            InitFileExtList();
            // ScanInterval counts minutes, and elapsed time is rounded to whole seconds first.
            // With the default 5, a previous run at 10:00:00 and a run at 10:04:59.6 give 299.6 s,
            // which rounds to 300 s, so the run is due.
            TimeSpan scanInterval = new TimeSpan(0, _scannerParams.ScanInterval, 0);
            TimeSpan elapsedTime = TimeSpan.FromSeconds(Math.Round((runDate - _scannerHistory.PreviousRunTime).TotalSeconds));
            bool isScanTime = elapsedTime >= scanInterval;
            // Daily mode replaces the interval result: a run is due only once runDate reaches
            // today's Hour:Minutes and the previous run came before that moment. With 02:30, a run
            // at 03:00 after a previous run of yesterday 02:31 is due, while a later run at 04:00
            // is not.
            if (_scannerParams.TimedScannerType == ScannerParameters.TIMED_SCANNER_DAILY_TYPE)
            {
                DateTime dailyRunTime = runDate.Date.AddHours(_scannerParams.Hour).AddMinutes(_scannerParams.Minutes);
                isScanTime = runDate >= dailyRunTime && _scannerHistory.PreviousRunTime < dailyRunTime;
            }

            Console.WriteLine("FileSizeScanner.elapsedTime: " + elapsedTime);
            if (isScanTime)
            {
                Console.WriteLine("FileSizeScanner scanning files ...");
                ScanTargetFile(targetFile);
                // History advances only after a scan, so runs that are not due leave the previous
                // run time as it was.
                _scannerHistory.PreviousRunTime = runDate;
                _dataManager.SaveScannerHistory(_scannerHistory);
                Console.WriteLine("FileSizeScanner finished scanning files.");
            }
        }

        public void Suspend()
        {
        }

        public void ShowConfigurationDialog()
        {
        }

        public bool HasConfigrationDialog()
        {
            return false;
        }
        #endregion

        #region IScanner Properties
        public string Name
		{
			get
			{
				return NAME;
			}
			// Assigned values are discarded, and Name stays NAME.
			set{}
		}

        public string Filename
        {
            get{return _fileName;}
            set{_fileName = value;}
        }

		public ICollection SupportedFileExtensions
		{
			get
			{
				return _supportedFileExtensions;
			}
			set{_supportedFileExtensions = value;}
		}

        public ScannerParameters DefaultParameters
        {
            get{return _defaultParameters;}
            set{_defaultParameters= value;}
        }
		#endregion

        #region ITimedScanner Properties
        public int TimeInterval
        {
            get{return _timeInterval;}
            set{_timeInterval = value;}
        }
        #endregion

        // Initialize supported file extensions.
        private void InitSupportedFileExtensions()
        {
            ArrayList fileExtensions = new ArrayList();
            fileExtensions.Add(".java");
            fileExtensions.Add(".c");
            fileExtensions.Add(".cpp");
            fileExtensions.Add(".h");

            _supportedFileExtensions = fileExtensions;
        }

        private void InitDefaultParameters()
        {
            _defaultParameters = new ScannerParameters();
            _defaultParameters.Owner = this.Name;
            _defaultParameters.ScanInterval = DEFAULT_SCAN_TIME;
            _defaultParameters.TargetTypes = this._supportedFileExtensions;
            _defaultParameters.IsValid = true;
            _defaultParameters.TimedScannerType = ScannerParameters.TIMED_SCANNER_INTERVAL_TYPE;
            _defaultParameters.Hour = 0;
            _defaultParameters.Minutes = 0;
        }

        // Initialize file extension list that contains file extension filter uses for file checking in the analyzer.
        private void InitFileExtList()
        {
            // Rebuilt on each Execute from the loaded TargetTypes, so stored filters, not the
            // built-in list, decide which extensions are measured.
            _fileExtList = new ArrayList();
            IEnumerator fileExtEnumerator = _scannerParams.TargetTypes.GetEnumerator();
            if (fileExtEnumerator != null)
            {
                while (fileExtEnumerator.MoveNext())
                {
                    _fileExtList.Add(fileExtEnumerator.Current);
                }
            }
        }

        private void ScanTargetFile(TargetFile targetFile)
        {
            long size = 0;
            FileInfo fileInfo = new FileInfo(targetFile.AbsolutePath);
            // Only valid, existing, non-directory entries are measured, and only if they were
            // written or added after the previous run.
            if (!targetFile.IsDirectory && targetFile.IsValid && fileInfo.Exists
                && (fileInfo.LastWriteTime > _scannerHistory.PreviousRunTime
                    || targetFile.AddedDate > _scannerHistory.PreviousRunTime)
                )
            {
                try
                {
                    // ArrayList.Contains compares with string equality, so the extension must
                    // match a stored entry exactly, including case and the leading dot.
                    if (_fileExtList.Contains(targetFile.Extension))
                    {
                        size = new FileInfo(targetFile.AbsolutePath).Length;

                        // then save to metricsdata
                        MetricsData metricsData = new MetricsData();
                        metricsData.Creator = Name;
                        // ActualTime is the wall clock when the value is taken, while RunDate is
                        // the time passed to Execute and is shared by all entries of one run.
                        metricsData.ActualTime = DateTime.Now;
                        metricsData.Value = size.ToString();
                        metricsData.FilePath = targetFile.AbsolutePath;
                        metricsData.RunDate = _runDate;
                        metricsData.MetricsDataType = MetricsDataType.TYPE_INTEGER_FILE_SIZE;

                        _dataManager.Add(metricsData);
                        Console.WriteLine("FileSizeScanner." + targetFile.AbsolutePath + ": " + size + " isValid: " + targetFile.IsValid);
                    }
                }
                catch (Exception e)
                {
                    // Errors while measuring or storing one file are only printed, so the walk
                    // goes on and the history is still saved.
                    Console.WriteLine("FileSizeScanner.scanTargetFile: " + e);
                }
            }

            // Directories are never measured, only descended into, and each child is cast to
            // TargetFile and checked by the same rules.
            if (targetFile.IsDirectory)
            {
                IEnumerator files = targetFile.Children.GetEnumerator();
                if (files != null)
                {
                    while (files.MoveNext())
                    {
                        this.ScanTargetFile((TargetFile)files.Current);
                    }
                }
            }
        }
    }
}
