using System;
using System.Collections;
using FirebirdSql.Data.FirebirdClient;
using jp.ac.vallano.pepm.entity;

namespace jp.ac.vallano.pepm.manager
{
	/// <summary>
	/// Interface for Visualizer plug-ins to interact with the backend.
	/// </summary>
	public interface IVisualizerDataManager
	{		
		/// <summary>
		/// Gets metrics data from DB.
		/// </summary>
		/// <param name="startDate">Minimum date limit for the metrics query.</param>
		/// <param name="endDate">Maximum date limit for the metrics query.</param>
		/// <param name="path">Parent path of the target files.</param>
		/// <param name="type">Metric data type.</param>
		/// <returns>All the metrics data found.</returns>
		ICollection Get(DateTime startDate, DateTime endDate, string path, MetricsDataType type);

		/// <summary>
		/// Gets metrics data from DB with a given firebird connection.
		/// </summary>
		/// <param name="startDate">Minimum date limit for the metrics query.</param>
		/// <param name="endDate">Maximum date limit for the metrics query.</param>
		/// <param name="path">Parent path of the target files.</param>
		/// <param name="type">Metric data type.</param>
		/// <param name="conn">Firebird connection.</param>
		/// <returns>All the metrics data found.</returns>
		ICollection Get(DateTime startDate, DateTime endDate, string path, MetricsDataType type, FbConnection conn);
		
		/// <summary>
		/// Returns supported file extentions by a given metrics data, within a time frame.
		/// </summary>
		/// <param name="startDate">Minimum date limit for the metrics query.</param>
		/// <param name="endDate">Maximum date limit for the metrics query.</param>
		/// <param name="type">Metric data type.</param>
		/// <param name="conn">Fireberd connection.</param>
		/// <returns></returns>
		ICollection GetSupportedExtensions(DateTime startDate, DateTime endDate, MetricsDataType type, FbConnection conn);

		/// <summary>
		/// Return the first metrics data in the past from a given date and a target path.
		/// </summary>
		/// <param name="date">The date in history before which is used as the upper boundery.</param>
		/// <param name="path">The target file path.</param>
		/// <param name="metricsType">Metric data type.</param>
		/// <param name="conn">Firebird connection.</param>
		/// <returns>The last metrics data until first occurrence of a data before a given date and a given target file path.</returns>
		MetricsData FindFirstMetricsDataBeforeDate(DateTime date, string path, MetricsDataType metricsType, FbConnection conn);
		/// <summary>
		/// Return the first metrics data after a given date and a target path.
		/// </summary>
		/// <param name="date">The date after which is used as the lower boundery.</param>
		/// <param name="path">The target file path.</param>
		/// <param name="metricsType">Metric data type.</param>
		/// <param name="conn">Firebird connection.</param>
		/// <returns>The first metrics data until last occurrence of a data in the future of a given date and a given target file path.</returns>
		MetricsData FindFirstMetricsDataAfterDate(DateTime date, string path, MetricsDataType metricsType, FbConnection conn);


		/// <summary>
		/// Saves visualization Parameters
		/// </summary>		
		/// <param name="parameters">Visualizaiton Parameters to be saved.</param>
		void SaveVisualizationParameters(VisualizationParameters parameters);		

		/// <summary>
		///  Loads Visualizaiton Parameters with a given name from persistant storage.
		/// </summary>
		/// <returns>Loaded Visualizaiton Parameters</returns>
		VisualizationParameters LoadVisualizationParameters(string name);
	}
}
