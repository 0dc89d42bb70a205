/*
 * Holds the time of the previous scan; the parameterless constructor leaves it at
 * DateTime.MinValue.
 */
using System;

namespace jp.ac.vallano.pepm.entity
{
	public class ScanHistory
	{
		private DateTime _previousScanTime;

		public ScanHistory()
		{
		}

		public ScanHistory(DateTime scanTime)
		{
			_previousScanTime = scanTime;
		}

		public DateTime PreviousScanTime
		{
			get
			{
				return _previousScanTime;
			}
			set
			{
				_previousScanTime = value;
			}
		}
	}
}
