using System;
using System.Collections;
using jp.ac.vallano.pepm.entity;

namespace jp.ac.vallano.pepm.scan
{
	/// <summary>
	/// Base interface for the scanner plugin.
	/// </summary>
	public interface IScanner
	{	
		/// <summary>
		/// Stops the execution of the scanner.
		/// </summary>
		void Suspend();

		/// <summary>
		/// Opens the configuration dialog of the scanner.
		/// </summary>
		void ShowConfigurationDialog();

		/// <summary>
		/// Tells whether the plugin has a configuration dialog
		/// </summary>
		/// <returns>false if no configuration is defined.</returns>
		bool HasConfigrationDialog();
		
		/// <summary>
		/// Attribute for the name of the scanner. Enforced by the GUI without any logical control. 
		/// Is not necessarily unique. It is used within the PluginManager to show supported scanners.
		/// </summary>
		string Name {set; get;}		
	
		/// <summary>
		/// Attribute for the filename of the dll file of the scanner
		/// This attribute is required by GUI and the dll file is dynamically loaded. 
		/// This information is then used in the scanner configuration to determine which scanners were used in the scanning process.
		/// </summary>
		string Filename {set; get;}

		/// <summary>
		/// An ICollection attribute containing the file extensions supported by this scanner.
		/// These extensions are used by scanner to filter the related files. 
		/// TargetFiles that are not related with this list are not to be scanned. 
		/// </summary>
		ICollection SupportedFileExtensions {set; get;}		

		/// <summary>
		/// Default command line parameters to be included with the command line execution of the scanner.
		/// These parameters are used by scanner to determine further information about the scan.
		/// </summary>
		ScannerParameters DefaultParameters {set; get;}		
	}
}
