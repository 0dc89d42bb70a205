using FirebirdSql.Data.FirebirdClient;
using jp.ac.vallano.pepm.manager;

namespace jp.ac.vallano.pepm.scan
{
	/// <summary>
	/// Extends IScanner interface 
	/// </summary>
	public interface IRealTimeScanner: IScanner
	{
		/// <summary>
		/// Starts this scanner.
		/// </summary>
		void Execute(IScannerDataManager dataManager);

		/// <summary>
		/// Tells whether its current status is running.
		/// </summary>		
		bool IsRunning();
	}
}
