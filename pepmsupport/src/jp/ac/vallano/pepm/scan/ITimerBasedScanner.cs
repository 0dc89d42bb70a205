using System;
using FirebirdSql.Data.FirebirdClient;
using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.entity;

namespace jp.ac.vallano.pepm.scan
{
	/// <summary>
	/// Extends IScanner interface 
	/// </summary>
	public interface ITimerBasedScanner : IScanner
	{
		/// <summary>
		/// Starts the scanner.
		/// </summary>
		/// <param name="targetFile">Target Directory to execute the scanner</param>
		/// <param name="dataManager">Data manager used to store the results</param>
		/// <param name="runDate">Date of this run</param>
		void Execute(TargetFile targetFile, IScannerDataManager dataManager, DateTime runDate);

		/// <summary>
		/// Interval between two execution of the scanner.
		/// </summary>
		int TimeInterval
		{set; get;}
	}
}
