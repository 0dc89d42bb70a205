/*
 * Builds a raw-data table of stored metric records for chosen files and metric types over a date
 * range. Show loads the saved start and end dates, then GetData collects every record for each
 * file and type pair into a shared list, and ShowData renders that list one row per record. The
 * dates must be set before GetData runs, and the list must be filled before ShowData reads it.
 * Only file-size and LOC types are reported as supported.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;

namespace jp.ac.vallano.pepm.visualization
{
	public class RAWDataTableVisualizer : VisualizerPanel

	{
		private const String NAME				= "RAWDataTableVisualizer";
		private const String FILE_PATH			= "File Path";
		private const String FILE_SIZE			= "File Size";
		private const String RUN_DATE			= "Run Date";
		private const String ACTUAL_DATE		= "Actual Date";
		private const String FILE_NAME			= "File Name";

		private ArrayList _supportedTypes;
		private ArrayList _metricsDataList;
		private DateTime _startDate;
		private DateTime _endDate;

		public RAWDataTableVisualizer() 
		{
			BuildSupportedTypesList();
		}

		public override void Show(IVisualizerDataManager dataManager, ArrayList targetFiles, ArrayList metricDataTypes)
		{
			if(dataManager==null || targetFiles == null || metricDataTypes == null)
			{
				return;
			}	
			
			Cursor.Current = Cursors.WaitCursor;
			
			// Parameters are looked up by NAME, so the date range is the one saved for this
			// visualizer.
			VisualizationParameters parameters = dataManager.LoadVisualizationParameters(NAME);

			this._startDate = parameters.StartDate;
			this._endDate = parameters.EndDate;

			GetData(dataManager, targetFiles, metricDataTypes);
			ShowData();

			Cursor.Current = Cursors.Default;
		}

		public override ICollection GetSupportedTypes()
		{
			return this._supportedTypes;
		}
		
		public override void GetProperties(MetricsDataType type)
		{
		}

		public override void ShowConfigurationDialog()
		{
		}

		public override bool HasConfigurationDialog()
		{
			return false;
		}

		public void Dispose()
		{
			base.Dispose();
		}		

		public override String Name
		{
			get
			{
				return NAME;
			}

			set{}
		}
		
		private void BuildSupportedTypesList()
		{
			this._supportedTypes = new ArrayList();

			this._supportedTypes.Add(MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			this._supportedTypes.Add(MetricsDataType.TYPE_DOUBLE_LOC);
		}

		private void GetData(IVisualizerDataManager dataManager, ArrayList targetFiles, ArrayList metricDataTypes)
		{
			_metricsDataList = new ArrayList();

			
			// Records are gathered file by file, and within each file in the order of
			// metricDataTypes; the table keeps this order because sorting is off.
			for(int i=0; i<targetFiles.Count; i++)
			{
				TargetFile file = (TargetFile) targetFiles[i];
								
				for(int j=0; j<metricDataTypes.Count; j++)
				{
					MetricsDataType type = (MetricsDataType) metricDataTypes[j];

					IEnumerator data = dataManager.Get(_startDate, _endDate, file.AbsolutePath, type).GetEnumerator();
					
					if(data!=null)
					{
						while (data.MoveNext())
							_metricsDataList.Add(data.Current);
					}
				}
			}
		}

		private void ShowData()
		{
			// Clearing first drops the table from any earlier Show call, so a repeated call
			// replaces it rather than adding a second ListView.
			this.Controls.Clear();

			ListView listView = new ListView();
			listView.Dock = DockStyle.Fill;
			this.Controls.Add(listView);

			listView.View = View.Details;
			listView.AllowColumnReorder = true;
			listView.FullRowSelect = true;
			
			listView.GridLines = true;
			listView.Sorting = System.Windows.Forms.SortOrder.None;
			listView.Columns.Add(FILE_NAME, 150, System.Windows.Forms.HorizontalAlignment.Left);
			listView.Columns.Add(FILE_SIZE, 80, System.Windows.Forms.HorizontalAlignment.Left);
			listView.Columns.Add(RUN_DATE, 150, System.Windows.Forms.HorizontalAlignment.Left);
			listView.Columns.Add(ACTUAL_DATE, 150, System.Windows.Forms.HorizontalAlignment.Left);
			listView.Columns.Add(FILE_PATH, 200, System.Windows.Forms.HorizontalAlignment.Left);

			for(int i=0; i<this._metricsDataList.Count; i++)
			{
				MetricsData data = (MetricsData) this._metricsDataList[i];
				string name = data.FilePath;
				// Both separator kinds are split so mixed paths work; for example "C:\src/a.cs"
				// gives "C:", "src", "a.cs", and the last part "a.cs" becomes the name.
				string[] nameSplit = data.FilePath.Split('\\', '/');
				
				if(nameSplit.Length > 0)
				{
					name = nameSplit[nameSplit.Length - 1];
				}

				// Cells follow the column order above; the record's Value fills the File Size
				// column whatever its metric type.
				ListViewItem item = new ListViewItem(new string[] {name, data.Value, data.RunDate.ToString(), data.ActualTime.ToString(), data.FilePath});
				listView.Items.Add(item);
			}
		}

		/// <summary>
		/// The copy holds no loaded data or dates, only its own supported-types list.
		/// </summary>
		public override object Clone()
		{
			return new RAWDataTableVisualizer();
		}
    }
}
