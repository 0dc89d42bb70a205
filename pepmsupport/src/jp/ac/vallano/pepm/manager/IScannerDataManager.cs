using FirebirdSql.Data.FirebirdClient;
using jp.ac.vallano.pepm.entity;

namespace jp.ac.vallano.pepm.manager
{
	/// <summary>
	/// Interface for Scanners to interact with the backend.
	/// </summary>
	public interface IScannerDataManager
	{		
		/// <summary>
		/// Adds a new metric to DB.
		/// </summary>
		/// <param name="metric">Metrics data to be added to the DB.</param>
		void Add(MetricsData metric);		

		/// <summary>
		///  Loads Scanner Parameters with a given name from persistant storage.
		/// </summary>
		/// <returns>Loaded Scanner Parameters</returns>
		ScannerParameters LoadScannerParameters(string name);

		/// <summary>
		/// Saves Scanner Parameters to persistent storage with a given name.  
		/// </summary>		
		/// <param name="parameters">Scanner Parameters to be saved.</param>
		void SaveScannerParameters(ScannerParameters parameters);		

		/// <summary>
		///  Loads Scanner History from persistant storage with a given name.
		/// </summary>
		/// <returns>Loaded Scanner History</returns>
		ScannerHistory LoadScannerHistory(string name);

		/// <summary>
		/// Saves Scanner History to persistant storage.
		/// </summary>
		/// <param name="scannerHistory">Scanner History to be saved.</param>
		void SaveScannerHistory(ScannerHistory scannerHistory);		
	}
}
