using System;
using System.Collections;
using FirebirdSql.Data.FirebirdClient;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.entity.db;
using jp.ac.vallano.pepm.entity.xml;

namespace jp.ac.vallano.pepm.manager
{
	/// <summary>
	/// Provides DB and XML operations for cilents.
	/// </summary>
	public class DataManager : IScannerDataManager, IVisualizerDataManager
	{				
		/// <summary>
		/// Holds no state. Each call builds its own DAO, and the overloads without a connection
		/// open and close one per call.
		/// </summary>
		public DataManager()
		{		
		}

		// XML Operations

		/// <summary>
		/// Loads scanner parameters with a given name.
		/// </summary>
		/// <returns>Scanner parameters.</returns>
		public ScannerParameters LoadScannerParameters(string name)
		{			
			ScannerParametersXMLDAO scannerDAO = new ScannerParametersXMLDAO();
			// Null when no parameters were ever saved under this name.
			return scannerDAO.Load(name);
		}

		/// <summary>
		/// Saves scanner parameters with a default name provided in the parameter object
		/// </summary>
		/// <param name="parameters">Scanner parameters including its name.</param>
		public void SaveScannerParameters(ScannerParameters parameters)
		{				
			ScannerParametersXMLDAO scannerDAO = new ScannerParametersXMLDAO();
			scannerDAO.Save(parameters);
		}
		
		public VisualizationParameters LoadVisualizationParameters(string name)
		{			
			VisualizationParametersXMLDAO vParamDAO = new VisualizationParametersXMLDAO();
			// Never null. Missing dates come back as the current time.
			return vParamDAO.Load(name);
		}

		public void SaveVisualizationParameters(VisualizationParameters parameters)
		{			
			VisualizationParametersXMLDAO vParamDAO = new VisualizationParametersXMLDAO();
			vParamDAO.Save(parameters);
		}

		/// <summary>
		/// Loads scanner history with a given name from DB
		/// </summary>
		/// <param name="name">Name of the scanner.</param>
		/// <returns>Scanner history.</returns>
		public ScannerHistory LoadScannerHistory(string name)
		{	
			// The connection is closed in finally even if the lookup throws.
			FbConnection conn = DBManager.GetFbConnection();
			ScannerHistoryDBDAO scannerDAO = new ScannerHistoryDBDAO();
			ScannerHistory history;
			try
			{
				history = scannerDAO.FindScannerHistory(name, conn);
			}
			finally
			{
				DBManager.CloseDBConnection(conn);
			}

			return history;
		}

		/// <summary>
		/// Saves scanner history to DB, inserting it if it does not exist yet
		/// </summary>
		/// <param name="history">Scanner history to be saved.</param>
		public void SaveScannerHistory(ScannerHistory history)
		{
			FbConnection conn = DBManager.GetFbConnection();
			ScannerHistoryDBDAO scannerDAO = new ScannerHistoryDBDAO();

			try
			{
				// Whether a row exists decides between insert and update. Both steps use the same
				// connection, keyed by ScannerName.
				if (scannerDAO.FindScannerHistory(history.ScannerName, conn) == null)
				{
					scannerDAO.InsertScannerHistory(history, conn);
				}
				else
				{
					scannerDAO.UpdateScannerHistory(history, history.ScannerName, conn);
				}
			}
			finally
			{
				DBManager.CloseDBConnection(conn);
			}

		}
		
		// DB Operations

		/// <summary>
		/// Adds metrics data to DB			
		/// </summary>
		/// <param name="metric">The instance of MetricsData</param>
		public void Add(MetricsData metric)
		{
			FbConnection myConnection = DBManager.GetFbConnection();
			MetricsDataDBDAO metricsDataDb = new MetricsDataDBDAO();
			try
			{
				metricsDataDb.InsertMetricsData(metric, myConnection);
			}
			finally
			{
				DBManager.CloseDBConnection( myConnection );
			}
		}

		/// <summary>
		/// Gets metrics data depending on the parameters.
		/// </summary>
		/// <param name="startDate">Specifies the beginning of the interval</param>
		/// <param name="endDate">Specifies the end of the interval</param>
		/// <param name="path">The parant path where results are gathered</param>
		/// <param name="type">Type of metrics data</param>
		/// <returns>A collection of MetricsData instances in the given range, in the given path and of the given type.</returns>
		public ICollection Get(DateTime startDate, DateTime endDate, string path, MetricsDataType type)
		{			
			// Opens its own connection, delegates to the overload below, and closes the connection
			// even on failure.
			FbConnection myConnection = DBManager.GetFbConnection();
			ICollection data;
			try
			{
				data = Get(startDate, endDate, path, type, myConnection);
			}
			finally
			{
				DBManager.CloseDBConnection( myConnection );
			}

			return data;		
		}

		/// <summary>
		/// The caller owns conn: it is neither opened nor closed here. This lets one connection
		/// serve many queries, as in the methods below.
		/// </summary>
		public ICollection Get(DateTime startDate, DateTime endDate, string path, MetricsDataType type, FbConnection conn)
		{					
			return (new MetricsDataDBDAO()).FindMetricsData(startDate, endDate, path, type, conn);		
		}
				
		public ICollection GetSupportedExtensions(DateTime startDate, DateTime endDate, MetricsDataType type, FbConnection conn)
		{					
			return (new MetricsDataDBDAO()).FindSupportedExtentions(startDate, endDate, type, conn);		
		}

		public MetricsData FindFirstMetricsDataAfterDate(DateTime date, string path, MetricsDataType metricsType, FbConnection conn)
		{
			return (new MetricsDataDBDAO()).FindFirstMetricsDataAfterDate(date, path, metricsType, conn);
		}

		public MetricsData FindFirstMetricsDataBeforeDate(DateTime date, string path, MetricsDataType metricsType, FbConnection conn)
		{
			return (new MetricsDataDBDAO()).FindFirstMetricsDataBeforeDate(date, path, metricsType, conn);
		}		
	}	
}
