/*
 * Settings for one scanner: typed fields for schedule, target types and validity, plus a free-form
 * string table for extra keys. The string constants are the IDs that ScannerParametersXMLDAO
 * writes each typed field under, and Owner names the file it is saved to.
 */
using System.Collections;

namespace jp.ac.vallano.pepm.entity
{
	public class ScannerParameters
	{
		public const string SCAN_INTERVAL = "ScanInterval";
		public const string TARGET_TYPES = "TargetTypes";
		public const string VALID = "Valid";
		public const string TIMED_SCANNER_TYPE = "TimedScannerType";
		public const string HOUR = "Hour";
		public const string MINUTES = "Minutes";

		/// <summary>
		/// Values for TimedScannerType; loading falls back to the interval type when the stored
		/// value can't be parsed.
		/// </summary>
		public const int TIMED_SCANNER_INTERVAL_TYPE = 1;
		public const int TIMED_SCANNER_DAILY_TYPE = 2;

		private ICollection _targetTypes;
		private int _scanInterval;
		private string _owner;
		private bool _isValid;
		private int _timedScannerType;
		private int _hour;
		private int _minutes;
		private Hashtable _paramHashtable = new Hashtable();

		public ScannerParameters()
		{
		}

		public ICollection TargetTypes
		{
			set
			{
				_targetTypes = value;
			}

			get
			{
				return _targetTypes;
			}
		}

		public int ScanInterval
		{
			get
			{
				return _scanInterval;
			}
			set
			{
				_scanInterval = value;
			}
		}

		public string Owner
		{
			get
			{
				return _owner;
			}
			set
			{
				_owner = value;
			}
		}

		public bool IsValid
		{
			get
			{
				return _isValid;
			}
			set
			{
				_isValid = value;
			}
		}

		public int TimedScannerType
		{
			get
			{
				return _timedScannerType;
			}
			set
			{
				_timedScannerType = value;
			}
		}

		public int Hour
		{
			get
			{
				return _hour;
			}
			set
			{
				_hour = value;
			}
		}

		public int Minutes
		{
			get
			{
				return _minutes;
			}
			set
			{
				_minutes = value;
			}
		}
		
		/// <summary>
		/// Hashtable.Add throws on a key already present, so existing keys are overwritten through
		/// the indexer instead; a null key makes ContainsKey throw.
		/// </summary>
		public void SetParameter(string key, string value)
		{
			if (!_paramHashtable.ContainsKey(key))
			{
				_paramHashtable.Add(key, value);
			}
			else 
			{
				_paramHashtable[key] = value;
			}
		}

		/// <summary>
		/// Returns null for an unknown key; values are strings because SetParameter only stores
		/// strings.
		/// </summary>
		public string GetParameter(string key)
		{
			if (_paramHashtable.ContainsKey(key))
			{
				return (string)_paramHashtable[key];
			}
			return null;
		}

		public ICollection GetParameterKeys()
		{
			return _paramHashtable.Keys;
		}

	}
}
