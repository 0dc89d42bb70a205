/*
 * Plain data holder for one measured metric: the value kept as text, who produced it, the file it
 * belongs to, two timestamps and a type saying how to read the value.
 */
using System;

namespace jp.ac.vallano.pepm.entity
{
	public class MetricsData
	{
		private string _creator;
		private DateTime _actualTime;
		private string _metricsValue;
		private string _filePath;
		private DateTime _runDate;
		/// <summary>
		/// Starts as an empty type with both names null rather than as null itself, so reading
		/// MetricsDataType.TypeName on a fresh object does not throw.
		/// </summary>
		private MetricsDataType _metricsDataType = new MetricsDataType();

		public MetricsData()
		{
		}

		public string Creator
		{
			get
			{
				return _creator;
			}
			set
			{
				_creator = value;
			}
		}

		public DateTime ActualTime
		{
			get
			{
				return _actualTime;
			}
			set
			{
				_actualTime = value;
			}
		}

		public string Value
		{
			get
			{
				return _metricsValue;
			}
			set
			{
				_metricsValue = value;
			}
		}

		public string FilePath
		{
			get
			{
				return _filePath;
			}
			set
			{
				_filePath = value;
			}
		}

		public DateTime RunDate
		{
			get
			{
				return _runDate;
			}
			set
			{
				_runDate = value;
			}
		}

		public MetricsDataType MetricsDataType
		{
			get
			{
				return _metricsDataType;
			}
			set
			{
				_metricsDataType = value;
			}
		}
	}
}
