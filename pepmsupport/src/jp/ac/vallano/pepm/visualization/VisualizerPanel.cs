using System.Collections;
using System.Windows.Forms;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;

namespace jp.ac.vallano.pepm.visualization
{
	/// <summary>
	/// Visualizer Panel. VisualzerPanel is used to generate plugins.
	/// In order to create a visualizer one has to extend VisualizerPanel class 
	/// and you have to create a constructor which calls one of the constructor of this class.
	/// The abstract members must be implemented by the extending class.
	/// These methods are part of the interface IVisualizer.
	/// </summary>
	public abstract class VisualizerPanel : Panel, IVisualizer
	{		
        public VisualizerPanel()
        {
            // Fills the host container so the visualizer takes the whole area it is inserted into.
            this.Dock = DockStyle.Fill;
            // Shows scroll bars when the drawn content exceeds the visible area.
            this.AutoScroll = true; 
        }

		/// <summary>
		/// Hides Component.Dispose with new to satisfy IVisualizer.Dispose. The base call runs the
		/// standard Dispose(true) path, so subclasses free resources by overriding Dispose(bool).
		/// </summary>
		public new void Dispose()
		{
			base.Dispose();				
		}

		/// <summary>
		/// Shows information based on the parameters
		/// </summary>
		/// <param name="dataManager">DataManager object.</param>
		/// <param name="targetFiles">The target files whose data is shown.</param>
		/// <param name="metricDataTypes">Metric data types for visualization.</param>
		public abstract void Show(IVisualizerDataManager dataManager, ArrayList targetFiles, ArrayList metricDataTypes);
		/// <summary>
		/// The supported metric file extensions
		/// </summary>
		public abstract ICollection GetSupportedTypes();
		/// <summary>
		/// Returns default MetricsDataType to be used for subsequent calls of Show()
		/// </summary>
		/// <param name="type">Default metric data type</param>
		public abstract void GetProperties(MetricsDataType type);

		/// <summary>
		/// Opens the configuration dialog of the plugin.
		/// </summary>
		public abstract void ShowConfigurationDialog();

		/// <summary>
		/// Tells whether the plugin has a configuration dialog
		/// </summary>
		/// <returns>false if no configuration is defined.</returns>
		public abstract bool HasConfigurationDialog();

		/// <summary>
		/// The name of the plugin
		/// </summary>
		public abstract string Name {set; get;}
		/// <summary>
		/// Required by ICloneable through IVisualizer; each subclass decides how to copy itself.
		/// </summary>
		public abstract object Clone();
	}	
}
