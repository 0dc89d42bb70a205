using System;
using System.Collections;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;

namespace jp.ac.vallano.pepm.visualization
{
	/// <summary>
	/// Visualizer plug-ins are to present a certain information. This information can be a figure, a diagram or a text description.
	/// Since they need to present informaitons, visualizers are represented by a Panel class (VisualizerPanel by abstracting the basic stuff), 
	/// because they must provide a graphical user interface and are to be inserted into a userform. 
	/// Visualizers colud query the metric data from the database, provide calculation and present the result. 
	/// Also each visualizer are to specify which metric data they support and on what kind of metric data they provide visualization capacity and/or calculation.
	/// </summary>
	public interface IVisualizer: System.ICloneable
	{
		/// <summary>
		/// Shows information based on the parameters
		/// </summary>
		/// <param name="dataManager">DataManager object.</param>
		/// <param name="targetFiles">The target files whose data is shown.</param>
		/// <param name="metricDataTypes">Metric data types for visualization.</param>
		void Show(IVisualizerDataManager dataManager, ArrayList targetFiles, ArrayList metricDataTypes);
		/// <summary>
		/// The supported metric file extensions
		/// </summary>
		ICollection GetSupportedTypes();		

		/// <summary>
		/// Returns default MetricsDataType to be used for subsequent calls of Show()
		/// </summary>
		/// <param name="type">Default metric data type</param>
		void GetProperties(MetricsDataType type);

		/// <summary>
		/// Can be used for liberating some resource
		/// </summary>
		void Dispose();

		/// <summary>
		/// Opens the configuration dialog of the plugin.
		/// </summary>
		void ShowConfigurationDialog();

		/// <summary>
		/// Tells whether the plugin has a configuration dialog
		/// </summary>
		/// <returns>false if no configuration is defined.</returns>
		bool HasConfigurationDialog();

		/// <summary>
		/// The name of the plugin
		/// </summary>
		string Name {set; get;}
	}				
}
