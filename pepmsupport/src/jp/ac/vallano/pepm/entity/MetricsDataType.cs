/*
 * Pairs a value type name (Integer or Double) with a metric name (LOC or FileSize) and offers
 * three shared ready-made pairs. Equals is not overridden, so two instances with the same names
 * are equal only when they are the same object.
 */
using System;

namespace jp.ac.vallano.pepm.entity
{
	/// <summary>
	/// Summary description for MetricsDataType.
	/// </summary>
	public class MetricsDataType
	{
		private const string INTEGER = "Integer";
		private const string DOUBLE = "Double";
		private const string LOC = "LOC";
		private const string FILE_SIZE = "FileSize";

		public static MetricsDataType TYPE_INTEGER_LOC = new MetricsDataType(INTEGER, LOC);
		public static MetricsDataType TYPE_DOUBLE_LOC = new MetricsDataType(DOUBLE, LOC);
		public static MetricsDataType TYPE_INTEGER_FILE_SIZE = new MetricsDataType(INTEGER, FILE_SIZE);
		
		private string _typeName;
		private string _metricsName;

		/// <summary>
		/// Leaves both names null; MetricsData starts from this form.
		/// </summary>
		public MetricsDataType()
		{
		}

		public MetricsDataType(string typeName, string metricsName)
		{
			TypeName = typeName;
			MetricsName = metricsName;
		}

		public string TypeName
		{
			get
			{
				return _typeName;
			}
			set
			{
				_typeName = value;
			}
		}

		public string MetricsName
		{
			get
			{
				return _metricsName;
			}
			set
			{
				_metricsName = value;
			}
		}
	}
}
