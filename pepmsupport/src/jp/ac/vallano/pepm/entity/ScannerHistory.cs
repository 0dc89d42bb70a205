/*
 * Records a scanner's name and when it last ran; a fresh instance has a null name and
 * DateTime.MinValue as the time.
 */
using System;

namespace jp.ac.vallano.pepm.entity
{
	public class ScannerHistory
	{
		private string _scannerName;
		private DateTime _previousRunTime;

		public ScannerHistory()
		{
		}

		public string ScannerName
		{
			get
			{
				return _scannerName;
			}
			set
			{
				_scannerName = value;
			}
		}

		public DateTime PreviousRunTime
		{
			get
			{
				return _previousRunTime;
			}
			set
			{
				_previousRunTime = value;
			}
		}
	}
}
