/*
 * Edits one visualizer's saved parameters. The constructor loads them by visualizer name and fills
 * two date and time picker pairs with the start and end. It also fills a two-column Property/Value
 * grid with one row per parameter key. OK builds a new VisualizationParameters from the pickers
 * and the non-blank grid rows, saves it through the data manager and disposes the form; Cancel
 * disposes it without saving.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.visualization;
using jp.ac.vallano.pepm.manager;

namespace jp.ac.vallano.pepm.engine.ui
{
	/// <summary>
	/// 可視化機能パラメータを設定するフォームです。
	/// </summary>
	public class VisualizerConfigurationForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// These names serve as both the DataTable and column names and the DataGrid mapping names,
		/// so binding, style and row access all depend on them matching.
		/// </summary>
		private const string TABLE	 = "PropertyTable";
		private const string PROPERTY = "Property";
		private const string VALUE	 = "Value";

		private System.Windows.Forms.Panel _topPanel;
		private System.Windows.Forms.Panel _bottomPanel;
		private System.Windows.Forms.Panel _rightBottomPanel;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _advancedButton;
		private System.Windows.Forms.Label _dateRangeLabel;
		private System.Windows.Forms.Label _toLabel;
		private System.Windows.Forms.DataGrid _propertyDataGrid;
		private System.Windows.Forms.DateTimePicker _startTimeDateTimePicker;
		private System.Windows.Forms.DateTimePicker _endTimeDateTimePicker;
		private System.Windows.Forms.DateTimePicker _startDateDateTimePicker;
		private System.Windows.Forms.DateTimePicker _endDateDateTimePicker;
		private System.ComponentModel.Container components = null;

		private IVisualizer		 _visualizer;
		private IVisualizerDataManager _dataManager;
		private DataSet			_propertyDataSet;

		/// <summary>
		/// 新しいインスタンスの初期化を行います。
		/// </summary>
		/// <param name="visualizer">IVisualizer</param>
		/// <param name="dataManager">IVisualizerDataManager</param>
		public VisualizerConfigurationForm(IVisualizer visualizer, IVisualizerDataManager dataManager)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			_visualizer = visualizer;
			_dataManager = dataManager;
			this.Text = "Visuallizer Configuration - " + visualizer.Name;

			// Both initializers below use the loaded parameters directly, so the data manager has
			// to return an object here.
			VisualizationParameters vp = _dataManager.LoadVisualizationParameters(_visualizer.Name);

			InitializeDateTimePickers( vp );
			InitializePropertyDataGrid( vp );
		}

		/// <summary>
		/// 使用されているすべてのリソースをクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		private void InitializeComponent()
		{
			this._topPanel = new System.Windows.Forms.Panel();
			this._bottomPanel = new System.Windows.Forms.Panel();
			this._rightBottomPanel = new System.Windows.Forms.Panel();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._advancedButton = new System.Windows.Forms.Button();
			this._dateRangeLabel = new System.Windows.Forms.Label();
			this._startDateDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this._startTimeDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this._toLabel = new System.Windows.Forms.Label();
			this._endTimeDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this._endDateDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this._propertyDataGrid = new System.Windows.Forms.DataGrid();
			this._topPanel.SuspendLayout();
			this._bottomPanel.SuspendLayout();
			this._rightBottomPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._propertyDataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// _topPanel
			// 
			this._topPanel.Controls.Add(this._endTimeDateTimePicker);
			this._topPanel.Controls.Add(this._endDateDateTimePicker);
			this._topPanel.Controls.Add(this._toLabel);
			this._topPanel.Controls.Add(this._startTimeDateTimePicker);
			this._topPanel.Controls.Add(this._startDateDateTimePicker);
			this._topPanel.Controls.Add(this._dateRangeLabel);
			this._topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this._topPanel.Location = new System.Drawing.Point(0, 0);
			this._topPanel.Name = "_topPanel";
			this._topPanel.Size = new System.Drawing.Size(568, 56);
			this._topPanel.TabIndex = 0;
			// 
			// _bottomPanel
			// 
			this._bottomPanel.Controls.Add(this._rightBottomPanel);
			this._bottomPanel.Controls.Add(this._advancedButton);
			this._bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._bottomPanel.Location = new System.Drawing.Point(0, 430);
			this._bottomPanel.Name = "_bottomPanel";
			this._bottomPanel.Size = new System.Drawing.Size(568, 48);
			this._bottomPanel.TabIndex = 3;
			// 
			// _rightBottomPanel
			// 
			this._rightBottomPanel.Controls.Add(this._okButton);
			this._rightBottomPanel.Controls.Add(this._cancelButton);
			this._rightBottomPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this._rightBottomPanel.Location = new System.Drawing.Point(368, 0);
			this._rightBottomPanel.Name = "_rightBottomPanel";
			this._rightBottomPanel.Size = new System.Drawing.Size(200, 48);
			this._rightBottomPanel.TabIndex = 1;
			// 
			// _okButton
			// 
			this._okButton.Location = new System.Drawing.Point(16, 16);
			this._okButton.Name = "_okButton";
			this._okButton.TabIndex = 1;
			this._okButton.Text = "OK";
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// _cancelButton
			// 
			this._cancelButton.Location = new System.Drawing.Point(112, 16);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.TabIndex = 2;
			this._cancelButton.Text = "Cancel";
			this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
			// 
			// _advancedButton
			// 
			this._advancedButton.Enabled = false;
			this._advancedButton.Location = new System.Drawing.Point(16, 16);
			this._advancedButton.Name = "_advancedButton";
			this._advancedButton.TabIndex = 0;
			this._advancedButton.Text = "Advanced...";
			// 
			// _dateRangeLabel
			// 
			this._dateRangeLabel.Location = new System.Drawing.Point(16, 16);
			this._dateRangeLabel.Name = "_dateRangeLabel";
			this._dateRangeLabel.Size = new System.Drawing.Size(72, 24);
			this._dateRangeLabel.TabIndex = 0;
			this._dateRangeLabel.Text = "Date Range:";
			this._dateRangeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// _startDateDateTimePicker
			// 
			this._startDateDateTimePicker.Location = new System.Drawing.Point(96, 16);
			this._startDateDateTimePicker.Name = "_startDateDateTimePicker";
			this._startDateDateTimePicker.Size = new System.Drawing.Size(112, 19);
			this._startDateDateTimePicker.TabIndex = 1;
			// 
			// _startTimeDateTimePicker
			// 
			this._startTimeDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this._startTimeDateTimePicker.Location = new System.Drawing.Point(224, 16);
			this._startTimeDateTimePicker.Name = "_startTimeDateTimePicker";
			this._startTimeDateTimePicker.ShowUpDown = true;
			this._startTimeDateTimePicker.Size = new System.Drawing.Size(72, 19);
			this._startTimeDateTimePicker.TabIndex = 2;
			// 
			// _toLabel
			// 
			this._toLabel.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this._toLabel.Location = new System.Drawing.Point(304, 16);
			this._toLabel.Name = "_toLabel";
			this._toLabel.Size = new System.Drawing.Size(24, 32);
			this._toLabel.TabIndex = 3;
			this._toLabel.Text = "~";
			this._toLabel.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// _endTimeDateTimePicker
			// 
			this._endTimeDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this._endTimeDateTimePicker.Location = new System.Drawing.Point(472, 16);
			this._endTimeDateTimePicker.Name = "_endTimeDateTimePicker";
			this._endTimeDateTimePicker.ShowUpDown = true;
			this._endTimeDateTimePicker.Size = new System.Drawing.Size(72, 19);
			this._endTimeDateTimePicker.TabIndex = 5;
			// 
			// _endDateDateTimePicker
			// 
			this._endDateDateTimePicker.Location = new System.Drawing.Point(344, 16);
			this._endDateDateTimePicker.Name = "_endDateDateTimePicker";
			this._endDateDateTimePicker.Size = new System.Drawing.Size(112, 19);
			this._endDateDateTimePicker.TabIndex = 4;
			// 
			// _propertyDataGrid
			// 
			this._propertyDataGrid.CaptionVisible = false;
			this._propertyDataGrid.DataMember = "";
			this._propertyDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this._propertyDataGrid.Location = new System.Drawing.Point(80, 56);
			this._propertyDataGrid.Name = "_propertyDataGrid";
			this._propertyDataGrid.Size = new System.Drawing.Size(408, 376);
			this._propertyDataGrid.TabIndex = 4;
			// 
			// VisualizerConfigurationForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(568, 478);
			this.Controls.Add(this._propertyDataGrid);
			this.Controls.Add(this._bottomPanel);
			this.Controls.Add(this._topPanel);
			this.Name = "VisualizerConfigurationForm";
			this.Text = "VisualizerConfigurationForm";
			this._topPanel.ResumeLayout(false);
			this._bottomPanel.ResumeLayout(false);
			this._rightBottomPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._propertyDataGrid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		//Private Method
		//DateTimePickerの初期化を行う。
		private void InitializeDateTimePickers(VisualizationParameters vp){
			// Each pair gets the same DateTime: the date picker shows its date part and the
			// Time-format picker shows its time part, and SaveParameters puts the two back
			// together.
			_startDateDateTimePicker.Value = vp.StartDate;
			_startTimeDateTimePicker.Value = vp.StartDate;
			_endDateDateTimePicker.Value = vp.EndDate;
			_endTimeDateTimePicker.Value = vp.EndDate;
		}

		//PropertyDataGridの初期化(InitializeComponentより後に実行。)
		public void InitializePropertyDataGrid(VisualizationParameters vp){
			_propertyDataSet = new DataSet("dataSet");
			
			//Table
			DataTable dt = new DataTable(TABLE);
			DataColumn pColumn = new DataColumn(PROPERTY);
			DataColumn vColumn = new DataColumn(VALUE);

			dt.Columns.Add(pColumn);
			dt.Columns.Add(vColumn);

			_propertyDataSet.Tables.Add(dt);
			
			//DataGrid
			_propertyDataGrid.SetDataBinding(_propertyDataSet, TABLE);
			// The grid is bound before the style is added, so the style's MappingName matches the
			// bound table; indices 0 and 1 are Property and Value, and 202 + 202 fits the grid's
			// 408-pixel width.
			DataGridTableStyle tableStyle = new DataGridTableStyle();
			tableStyle.MappingName = TABLE;
			tableStyle.RowHeadersVisible = false;
			_propertyDataGrid.TableStyles.Add(tableStyle);
			_propertyDataGrid.TableStyles[TABLE].GridColumnStyles[0].Width = 202;
			_propertyDataGrid.TableStyles[TABLE].GridColumnStyles[1].Width = 202;
			
			//Write.
			IEnumerator e = vp.GetParameterKeys().GetEnumerator();

			if( e != null ){
				while( e.MoveNext() ){
					DataRow dtRow	= _propertyDataSet.Tables[TABLE].NewRow();
					dtRow[PROPERTY]	= e.Current.ToString();
					// Both columns hold strings, and the rows follow the order of
					// GetParameterKeys.
					dtRow[VALUE] = vp.GetParameter( e.Current.ToString() );
					_propertyDataSet.Tables[TABLE].Rows.Add(dtRow);
				}
			}
		}

		//SaveVisualizationParameters
		private void SaveParameters(){
			VisualizationParameters vp = new VisualizationParameters();
			vp.Owner = _visualizer.Name;
			// The date comes from the date picker and the time from the time picker, e.g. month 1,
			// day 3, 14:05:09 gives "…/1/3 14:5:9.0000000", which DateTime.Parse reads with the
			// current culture.
			string formatString = _startDateDateTimePicker.Value.Year + "/" 
				+ _startDateDateTimePicker.Value.Month + "/" 
				+ _startDateDateTimePicker.Value.Day + " "
				+ _startTimeDateTimePicker.Value.Hour + ":"
				+ _startTimeDateTimePicker.Value.Minute + ":"
				+ _startTimeDateTimePicker.Value.Second + "."
				+ _startTimeDateTimePicker.Value.ToString("fffffff");
			vp.StartDate = DateTime.Parse(formatString);

			formatString = _endDateDateTimePicker.Value.Year + "/" 
				+ _endDateDateTimePicker.Value.Month + "/" 
				+ _endDateDateTimePicker.Value.Day + " "
				+ _endTimeDateTimePicker.Value.Hour + ":"
				+ _endTimeDateTimePicker.Value.Minute + ":"
				+ _endTimeDateTimePicker.Value.Second + "."
				+ _endTimeDateTimePicker.Value.ToString("fffffff");
			vp.EndDate = DateTime.Parse(formatString);
			
			// Rows whose Property is empty or only whitespace are skipped; each other row is
			// stored with its Value text.
			for( int i = 0; i < _propertyDataSet.Tables[TABLE].Rows.Count; i++){
				if( _propertyDataSet.Tables[TABLE].Rows[i][PROPERTY].ToString() != null
					&&_propertyDataSet.Tables[TABLE].Rows[i][PROPERTY].ToString().Trim().Length > 0
					){
					vp.SetParameter(_propertyDataSet.Tables[TABLE].Rows[i][PROPERTY].ToString(), _propertyDataSet.Tables[TABLE].Rows[i][VALUE].ToString());
				}
			}
			// Saves a newly built object owned by the visualizer's name, not the one loaded in the
			// constructor.
			_dataManager.SaveVisualizationParameters(vp);
		}

		//EventHandler
		//キャンセルボタンがクリックされた時の処理
		private void _cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Dispose();
		}

		//OKボタンがクリックされた時の処理
		private void _okButton_Click(object sender, System.EventArgs e)
		{
			// Saving comes first because SaveParameters reads the controls, which Dispose
			// releases.
			SaveParameters();
			this.Dispose();
		}

	}
}
