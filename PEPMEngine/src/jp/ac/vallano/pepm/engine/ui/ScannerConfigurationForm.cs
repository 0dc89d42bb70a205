/*
 * Lets the user pick an installed scanner from a grid and edit its scan settings: whether it is
 * enabled, whether it runs on an interval or once a day, and which of its supported file
 * extensions it targets. Clicking a grid row first stores the settings shown for the previous
 * scanner in a table keyed by scanner name. It then loads the new scanner's settings from that
 * table, else from the data manager, else from defaults. OK stores the shown scanner's settings
 * and writes every stored entry through the XML DAO, while Cancel drops them. Toggling the enable
 * box on a real-time scanner starts or suspends the matching running instance at once, apart from
 * OK or Cancel.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.scan;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.entity.xml;

namespace jp.ac.vallano.pepm.engine.ui
{
	/// <summary>
	/// Summary description for ScannerConfigurationForm.
	/// </summary>
	public class ScannerConfigurationForm : Form
	{
		/// <summary>
		/// Title of the parameter group box until a grid row is clicked.
		/// </summary>
		private const string NO_SCANNER = "No Scanner Selected";
		
		private const int DEFAULT_INTERVAL = 5;
		private const int DEFAULT_HOUR     = 0;
		private const int DEFAULT_MINUTES  = 0;
		/// <summary>
		/// Step that SaveParameters rounds intervals and minutes to, as the nearest multiple of it.
		/// </summary>
		private const int MINUTE_DIVISOR   = 5;

		/// <summary>
		/// Table and column names of the grid's data set, used by the table style, the rows and the
		/// MouseUp lookup; the scanner name must stay in column 0.
		/// </summary>
		private const string TABLE            = "Scanners";
		private const string SCANNER          = "Scanner";
		private const string TYPE             = "Type";
		private const string FILE_NAME        = "FileName";
        private const string REAL_TIME        = "Real-Time";
        private const string TIMER_BASED       = "Timer-Based";

		private System.Windows.Forms.Panel _bottomPanel;
		private System.Windows.Forms.Button _advancedButton;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Panel _rightBottomPanel;
		private System.Windows.Forms.GroupBox _paramGroupBox;
		private System.Windows.Forms.Panel _leftPanel;
        private System.Windows.Forms.Panel _rightPanel;
		private System.Windows.Forms.Label _scanTimingLabel;
		private System.Windows.Forms.RadioButton _intervalRadioButton;
		private System.Windows.Forms.RadioButton _dailyRadioButton;
		private System.Windows.Forms.Label _everyLabel;
		private System.Windows.Forms.Label _minutesLabel;
		private System.Windows.Forms.ComboBox _timeComboBox;
		private System.Windows.Forms.GroupBox _fileTypesGroupBox;
		private System.Windows.Forms.Label _supportedTypesLabel;
		private System.Windows.Forms.Label _selectedTypesLabel;
		private System.Windows.Forms.ListBox _supportedTypesListBox;
		private System.Windows.Forms.ListBox _selectedTypesListBox;
		private System.Windows.Forms.CheckBox _validCheckBox;
		private System.Windows.Forms.Button _addButton;
		private System.Windows.Forms.Button _addAllButton;
		private System.Windows.Forms.Button _deleteButton;
		private System.Windows.Forms.ComboBox _intervalComboBox;

		private System.Windows.Forms.GroupBox _timeingGroupBox;
		private System.Windows.Forms.Panel _validPanel;

		private System.Windows.Forms.GroupBox _installedScannersGroupBox;
		private System.Windows.Forms.DataGrid _scannersDataGrid;

		private System.Data.DataSet _scannersDataSet;
		/// <summary>
		/// Scanners from the plug-in manager; filled before the table is built and searched by name
		/// when a row is clicked.
		/// </summary>
		private System.Collections.ArrayList _scannerList;
		/// <summary>
		/// Kept in the same order as the selected list box, so list-box indices index this list
		/// too.
		/// </summary>
		private System.Collections.ArrayList _selectedFileList;
        /// <summary>
        /// Extensions of the current scanner, in the same order as the supported list box; null
        /// until a scanner is first clicked.
        /// </summary>
        private System.Collections.ArrayList _supportedFileList;
        private IScanner    _currentScanner;
        private DataManager _dataManager;
        /// <summary>
        /// Running real-time scanner instances that the enable box starts or suspends, matched by
        /// Name.
        /// </summary>
        private System.Collections.ICollection _realTimeScanners;
        /// <summary>
        /// Scanner name mapped to the ScannerParameters edited since the form opened; written out
        /// only by OK.
        /// </summary>
        private System.Collections.Hashtable _editedParameters;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Order matters here. The scanner list must exist before the table is filled from it. The
        /// parameter controls also start disabled, so no list handler can run before a scanner
        /// click has set _supportedFileList.
        /// </summary>
        public ScannerConfigurationForm(
            DataManager dataManager, 
            System.Collections.ICollection realTimeScanners)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            _dataManager = dataManager;
            _realTimeScanners = realTimeScanners;
			BuildScannerList();
			BuildScannerTable();
			_selectedFileList = new System.Collections.ArrayList();
			_editedParameters = new System.Collections.Hashtable();
			this._paramGroupBox.Text = NO_SCANNER;
			UpdateParamControls(false);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ScannerConfigurationForm));
			this._bottomPanel = new System.Windows.Forms.Panel();
			this._rightBottomPanel = new System.Windows.Forms.Panel();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._advancedButton = new System.Windows.Forms.Button();
			this._leftPanel = new System.Windows.Forms.Panel();
			this._installedScannersGroupBox = new System.Windows.Forms.GroupBox();
			this._scannersDataGrid = new System.Windows.Forms.DataGrid();
			this._paramGroupBox = new System.Windows.Forms.GroupBox();
			this._fileTypesGroupBox = new System.Windows.Forms.GroupBox();
			this._deleteButton = new System.Windows.Forms.Button();
			this._addAllButton = new System.Windows.Forms.Button();
			this._addButton = new System.Windows.Forms.Button();
			this._selectedTypesListBox = new System.Windows.Forms.ListBox();
			this._supportedTypesListBox = new System.Windows.Forms.ListBox();
			this._selectedTypesLabel = new System.Windows.Forms.Label();
			this._supportedTypesLabel = new System.Windows.Forms.Label();
			this._validPanel = new System.Windows.Forms.Panel();
			this._validCheckBox = new System.Windows.Forms.CheckBox();
			this._timeingGroupBox = new System.Windows.Forms.GroupBox();
			this._scanTimingLabel = new System.Windows.Forms.Label();
			this._intervalRadioButton = new System.Windows.Forms.RadioButton();
			this._dailyRadioButton = new System.Windows.Forms.RadioButton();
			this._timeComboBox = new System.Windows.Forms.ComboBox();
			this._everyLabel = new System.Windows.Forms.Label();
			this._intervalComboBox = new System.Windows.Forms.ComboBox();
			this._minutesLabel = new System.Windows.Forms.Label();
			this._rightPanel = new System.Windows.Forms.Panel();
			this._bottomPanel.SuspendLayout();
			this._rightBottomPanel.SuspendLayout();
			this._leftPanel.SuspendLayout();
			this._installedScannersGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._scannersDataGrid)).BeginInit();
			this._paramGroupBox.SuspendLayout();
			this._fileTypesGroupBox.SuspendLayout();
			this._validPanel.SuspendLayout();
			this._timeingGroupBox.SuspendLayout();
			this._rightPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _bottomPanel
			// 
			this._bottomPanel.Controls.Add(this._rightBottomPanel);
			this._bottomPanel.Controls.Add(this._advancedButton);
			this._bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._bottomPanel.Location = new System.Drawing.Point(0, 446);
			this._bottomPanel.Name = "_bottomPanel";
			this._bottomPanel.Size = new System.Drawing.Size(736, 48);
			this._bottomPanel.TabIndex = 2;
			// 
			// _rightBottomPanel
			// 
			this._rightBottomPanel.Controls.Add(this._okButton);
			this._rightBottomPanel.Controls.Add(this._cancelButton);
			this._rightBottomPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this._rightBottomPanel.Location = new System.Drawing.Point(536, 0);
			this._rightBottomPanel.Name = "_rightBottomPanel";
			this._rightBottomPanel.Size = new System.Drawing.Size(200, 48);
			this._rightBottomPanel.TabIndex = 1;
			// 
			// _okButton
			// 
			this._okButton.Location = new System.Drawing.Point(24, 16);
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
			this._advancedButton.Visible = false;
			// 
			// _leftPanel
			// 
			this._leftPanel.Controls.Add(this._installedScannersGroupBox);
			this._leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this._leftPanel.Location = new System.Drawing.Point(0, 0);
			this._leftPanel.Name = "_leftPanel";
			this._leftPanel.Size = new System.Drawing.Size(336, 446);
			this._leftPanel.TabIndex = 3;
			// 
			// _installedScannersGroupBox
			// 
			this._installedScannersGroupBox.Controls.Add(this._scannersDataGrid);
			this._installedScannersGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this._installedScannersGroupBox.Location = new System.Drawing.Point(0, 0);
			this._installedScannersGroupBox.Name = "_installedScannersGroupBox";
			this._installedScannersGroupBox.Size = new System.Drawing.Size(336, 446);
			this._installedScannersGroupBox.TabIndex = 5;
			this._installedScannersGroupBox.TabStop = false;
			this._installedScannersGroupBox.Text = "Installed Scanners";
			// 
			// _scannersDataGrid
			// 
			this._scannersDataGrid.CaptionVisible = false;
			this._scannersDataGrid.DataMember = "";
			this._scannersDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this._scannersDataGrid.Location = new System.Drawing.Point(8, 24);
			this._scannersDataGrid.Name = "_scannersDataGrid";
			this._scannersDataGrid.ReadOnly = true;
			this._scannersDataGrid.RowHeadersVisible = false;
			this._scannersDataGrid.Size = new System.Drawing.Size(320, 408);
			this._scannersDataGrid.TabIndex = 0;
			this._scannersDataGrid.MouseUp += new System.Windows.Forms.MouseEventHandler(this._scannersDataGrid_MouseUp);
			// 
			// _paramGroupBox
			// 
			this._paramGroupBox.Controls.Add(this._fileTypesGroupBox);
			this._paramGroupBox.Controls.Add(this._validPanel);
			this._paramGroupBox.Controls.Add(this._timeingGroupBox);
			this._paramGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this._paramGroupBox.Location = new System.Drawing.Point(0, 0);
			this._paramGroupBox.Name = "_paramGroupBox";
			this._paramGroupBox.Size = new System.Drawing.Size(400, 446);
			this._paramGroupBox.TabIndex = 4;
			this._paramGroupBox.TabStop = false;
			// 
			// _fileTypesGroupBox
			// 
			this._fileTypesGroupBox.Controls.Add(this._deleteButton);
			this._fileTypesGroupBox.Controls.Add(this._addAllButton);
			this._fileTypesGroupBox.Controls.Add(this._addButton);
			this._fileTypesGroupBox.Controls.Add(this._selectedTypesListBox);
			this._fileTypesGroupBox.Controls.Add(this._supportedTypesListBox);
			this._fileTypesGroupBox.Controls.Add(this._selectedTypesLabel);
			this._fileTypesGroupBox.Controls.Add(this._supportedTypesLabel);
			this._fileTypesGroupBox.Location = new System.Drawing.Point(8, 144);
			this._fileTypesGroupBox.Name = "_fileTypesGroupBox";
			this._fileTypesGroupBox.Size = new System.Drawing.Size(392, 280);
			this._fileTypesGroupBox.TabIndex = 1;
			this._fileTypesGroupBox.TabStop = false;
			this._fileTypesGroupBox.Text = "Target File Types";
			// 
			// _deleteButton
			// 
			this._deleteButton.Location = new System.Drawing.Point(160, 176);
			this._deleteButton.Name = "_deleteButton";
			this._deleteButton.TabIndex = 6;
			this._deleteButton.Text = "Delete";
			this._deleteButton.Click += new System.EventHandler(this._deleteButton_Click);
			// 
			// _addAllButton
			// 
			this._addAllButton.Location = new System.Drawing.Point(160, 112);
			this._addAllButton.Name = "_addAllButton";
			this._addAllButton.TabIndex = 5;
			this._addAllButton.Text = "Add All";
			this._addAllButton.Click += new System.EventHandler(this._addAllButton_Click);
			// 
			// _addButton
			// 
			this._addButton.Location = new System.Drawing.Point(160, 80);
			this._addButton.Name = "_addButton";
			this._addButton.TabIndex = 4;
			this._addButton.Text = "Add";
			this._addButton.Click += new System.EventHandler(this._addButton_Click);
			// 
			// _selectedTypesListBox
			// 
			this._selectedTypesListBox.ItemHeight = 12;
			this._selectedTypesListBox.Location = new System.Drawing.Point(256, 48);
			this._selectedTypesListBox.Name = "_selectedTypesListBox";
			this._selectedTypesListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._selectedTypesListBox.Size = new System.Drawing.Size(120, 220);
			this._selectedTypesListBox.TabIndex = 3;
			// 
			// _supportedTypesListBox
			// 
			this._supportedTypesListBox.ItemHeight = 12;
			this._supportedTypesListBox.Location = new System.Drawing.Point(16, 48);
			this._supportedTypesListBox.Name = "_supportedTypesListBox";
			this._supportedTypesListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._supportedTypesListBox.Size = new System.Drawing.Size(120, 220);
			this._supportedTypesListBox.TabIndex = 2;
			// 
			// _selectedTypesLabel
			// 
			this._selectedTypesLabel.Location = new System.Drawing.Point(280, 24);
			this._selectedTypesLabel.Name = "_selectedTypesLabel";
			this._selectedTypesLabel.Size = new System.Drawing.Size(100, 16);
			this._selectedTypesLabel.TabIndex = 1;
			this._selectedTypesLabel.Text = "Selected Types";
			// 
			// _supportedTypesLabel
			// 
			this._supportedTypesLabel.Location = new System.Drawing.Point(24, 24);
			this._supportedTypesLabel.Name = "_supportedTypesLabel";
			this._supportedTypesLabel.Size = new System.Drawing.Size(100, 16);
			this._supportedTypesLabel.TabIndex = 0;
			this._supportedTypesLabel.Text = "Supported Types";
			// 
			// _validPanel
			// 
			this._validPanel.Controls.Add(this._validCheckBox);
			this._validPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this._validPanel.Location = new System.Drawing.Point(3, 15);
			this._validPanel.Name = "_validPanel";
			this._validPanel.Size = new System.Drawing.Size(394, 33);
			this._validPanel.TabIndex = 0;
			// 
			// _validCheckBox
			// 
			this._validCheckBox.Location = new System.Drawing.Point(16, 8);
			this._validCheckBox.Name = "_validCheckBox";
			this._validCheckBox.Size = new System.Drawing.Size(160, 24);
			this._validCheckBox.TabIndex = 0;
			this._validCheckBox.Text = "Enable This Scanner";
			this._validCheckBox.CheckedChanged += new System.EventHandler(this._validCheckBox_CheckedChanged);
			// 
			// _timeingGroupBox
			// 
			this._timeingGroupBox.Controls.Add(this._scanTimingLabel);
			this._timeingGroupBox.Controls.Add(this._intervalRadioButton);
			this._timeingGroupBox.Controls.Add(this._dailyRadioButton);
			this._timeingGroupBox.Controls.Add(this._timeComboBox);
			this._timeingGroupBox.Controls.Add(this._everyLabel);
			this._timeingGroupBox.Controls.Add(this._intervalComboBox);
			this._timeingGroupBox.Controls.Add(this._minutesLabel);
			this._timeingGroupBox.Location = new System.Drawing.Point(8, 56);
			this._timeingGroupBox.Name = "_timeingGroupBox";
			this._timeingGroupBox.Size = new System.Drawing.Size(392, 80);
			this._timeingGroupBox.TabIndex = 7;
			this._timeingGroupBox.TabStop = false;
			this._timeingGroupBox.Text = "Timing";
			// 
			// _scanTimingLabel
			// 
			this._scanTimingLabel.Location = new System.Drawing.Point(8, 16);
			this._scanTimingLabel.Name = "_scanTimingLabel";
			this._scanTimingLabel.Size = new System.Drawing.Size(72, 16);
			this._scanTimingLabel.TabIndex = 0;
			this._scanTimingLabel.Text = "Scan Timing:";
			// 
			// _intervalRadioButton
			// 
			this._intervalRadioButton.Location = new System.Drawing.Point(88, 16);
			this._intervalRadioButton.Name = "_intervalRadioButton";
			this._intervalRadioButton.Size = new System.Drawing.Size(104, 16);
			this._intervalRadioButton.TabIndex = 1;
			this._intervalRadioButton.Text = "Interval";
			// 
			// _dailyRadioButton
			// 
			this._dailyRadioButton.Location = new System.Drawing.Point(88, 48);
			this._dailyRadioButton.Name = "_dailyRadioButton";
			this._dailyRadioButton.Size = new System.Drawing.Size(104, 16);
			this._dailyRadioButton.TabIndex = 2;
			this._dailyRadioButton.Text = "Once a Day";
			// 
			// _timeComboBox
			// 
			this._timeComboBox.Items.AddRange(new object[] {
															   "0:00",
															   "1:00",
															   "2:00",
															   "3:00",
															   "4:00",
															   "5:00",
															   "6:00",
															   "7:00",
															   "8:00",
															   "9:00",
															   "10:00",
															   "11:00",
															   "12:00",
															   "13:00",
															   "14:00",
															   "15:00",
															   "16:00",
															   "17:00",
															   "18:00",
															   "19:00",
															   "20:00",
															   "21:00",
															   "22:00",
															   "23:00",
															   "24:00"});
			this._timeComboBox.Location = new System.Drawing.Point(200, 48);
			this._timeComboBox.Name = "_timeComboBox";
			this._timeComboBox.Size = new System.Drawing.Size(64, 20);
			this._timeComboBox.TabIndex = 6;
			// 
			// _everyLabel
			// 
			this._everyLabel.Location = new System.Drawing.Point(200, 16);
			this._everyLabel.Name = "_everyLabel";
			this._everyLabel.Size = new System.Drawing.Size(40, 16);
			this._everyLabel.TabIndex = 3;
			this._everyLabel.Text = "every";
			// 
			// _intervalComboBox
			// 
			this._intervalComboBox.Items.AddRange(new object[] {
																   "5",
																   "10",
																   "15",
																   "20",
																   "25",
																   "30",
																   "60",
																   "120",
																   "720",
																   "3600"});
			this._intervalComboBox.Location = new System.Drawing.Point(240, 16);
			this._intervalComboBox.Name = "_intervalComboBox";
			this._intervalComboBox.Size = new System.Drawing.Size(64, 20);
			this._intervalComboBox.TabIndex = 4;
			// 
			// _minutesLabel
			// 
			this._minutesLabel.Location = new System.Drawing.Point(312, 16);
			this._minutesLabel.Name = "_minutesLabel";
			this._minutesLabel.Size = new System.Drawing.Size(56, 16);
			this._minutesLabel.TabIndex = 5;
			this._minutesLabel.Text = "minutes";
			// 
			// _rightPanel
			// 
			this._rightPanel.Controls.Add(this._paramGroupBox);
			this._rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._rightPanel.Location = new System.Drawing.Point(336, 0);
			this._rightPanel.Name = "_rightPanel";
			this._rightPanel.Size = new System.Drawing.Size(400, 446);
			this._rightPanel.TabIndex = 5;
			// 
			// ScannerConfigurationForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(736, 494);
			this.Controls.Add(this._rightPanel);
			this.Controls.Add(this._leftPanel);
			this.Controls.Add(this._bottomPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ScannerConfigurationForm";
			this.Text = "ScannerConfigurationForm";
			this._bottomPanel.ResumeLayout(false);
			this._rightBottomPanel.ResumeLayout(false);
			this._leftPanel.ResumeLayout(false);
			this._installedScannersGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._scannersDataGrid)).EndInit();
			this._paramGroupBox.ResumeLayout(false);
			this._fileTypesGroupBox.ResumeLayout(false);
			this._validPanel.ResumeLayout(false);
			this._timeingGroupBox.ResumeLayout(false);
			this._rightPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void BuildScannerList()
		{
			PluginManager manager = PluginManager.Instance;
            _scannerList = manager.GetScanners();
		}
		
		/// <summary>
		/// Creates the three-column table, fills it, binds it to the grid, then adds a style mapped
		/// to the table. Binding first lets the grid create one column style per column, which the
		/// width lines then index; three columns of 105 pixels fit the 320-pixel grid.
		/// </summary>
		private void BuildScannerTable()
		{
			_scannersDataSet = new DataSet("dataSet");
			DataTable table = new DataTable(TABLE);
			DataColumn nameColumn = new DataColumn(SCANNER);
			DataColumn typeColumn = new DataColumn(TYPE);
			DataColumn filenameColumn = new DataColumn(FILE_NAME);

			table.Columns.Add(nameColumn);
			table.Columns.Add(typeColumn);
			table.Columns.Add(filenameColumn);

			_scannersDataSet.Tables.Add(table);
			UpdateScannerTable();

			_scannersDataGrid.SetDataBinding(_scannersDataSet, TABLE);

			DataGridTableStyle tableStyle = new DataGridTableStyle();
			tableStyle.MappingName = TABLE;
			tableStyle.RowHeadersVisible = false;
			_scannersDataGrid.TableStyles.Add(tableStyle);
			_scannersDataGrid.TableStyles[TABLE].GridColumnStyles[0].Width = 105;
			_scannersDataGrid.TableStyles[TABLE].GridColumnStyles[1].Width = 105;
			_scannersDataGrid.TableStyles[TABLE].GridColumnStyles[2].Width = 105;
		}

		/// <summary>
		/// Adds one row per scanner. A scanner implementing both interfaces is shown as
		/// timer-based, and one implementing neither leaves Type empty.
		/// </summary>
		private void UpdateScannerTable()
		{
			for(int i=0; i<_scannerList.Count; i++)
			{
				IScanner scanner = (IScanner)_scannerList[i];
				DataRow  row = _scannersDataSet.Tables[TABLE].NewRow();
				row[SCANNER] = scanner.Name;

				if(scanner is ITimerBasedScanner)
				{
					row[TYPE] = TIMER_BASED;
				}
				else if(scanner is IRealTimeScanner)
				{
					row[TYPE] = REAL_TIME;
				}

				row[FILE_NAME] = scanner.Filename;
				_scannersDataSet.Tables[TABLE].Rows.Add(row);
			}
		}

		/// <summary>
		/// A null collection leaves the previous list and list box as they are. Otherwise the old
		/// entries are removed from the list box by value, and both the list and the list box are
		/// refilled in the collection's order, so a list index equals its list-box index.
		/// </summary>
		private void BuildSupportedFileList(System.Collections.ICollection fileTypes)
		{
			if(fileTypes == null)
			{
				return;
			}

			if(_supportedFileList != null)
			{
				for(int i=0; i<_supportedFileList.Count; i++)
				{
					this._supportedTypesListBox.Items.Remove(this._supportedFileList[i]);
				}
			}

			_supportedFileList = new System.Collections.ArrayList();
			System.Collections.IEnumerator enumerator = fileTypes.GetEnumerator();
			if(enumerator != null)
			{
				while(enumerator.MoveNext()) 
				{
					_supportedFileList.Add(enumerator.Current);
				}
			}

			for(int i=0; i<_supportedFileList.Count; i++)
			{
				this._supportedTypesListBox.Items.Add(this._supportedFileList[i]);
			}
		}

		/// <summary>
		/// Indexes refer to _supportedFileList, which matches the supported list box order. An
		/// extension that is already selected is skipped, so Add All or a repeated Add never
		/// duplicates an entry.
		/// </summary>
		private void TransferItemsFromSupportedToSelected(int[] indexes)
		{
			for(int i=0; i<indexes.Length; i++)
			{
				if(!_selectedFileList.Contains(_supportedFileList[indexes[i]]))
				{
					_selectedFileList.Add(_supportedFileList[indexes[i]]);
					this._selectedTypesListBox.Items.Add(this._supportedFileList[indexes[i]]);
				}
			}
		}

		/// <summary>
		/// Indexes must be ascending, as ListBox.SelectedIndices and the callers' 0..n-1 arrays
		/// are. List-box entries are removed by value first, while _selectedFileList still holds
		/// them. Each RemoveAt then subtracts the count already removed, e.g. indexes {1, 3} remove
		/// list positions 1 and then 2.
		/// </summary>
		private void RemoveItemsFromSelected(int[] indexes)
		{
			for(int i=0; i<indexes.Length; i++)
			{
				this._selectedTypesListBox.Items.Remove(_selectedFileList[indexes[i]]);
			}

			for(int i=0; i<indexes.Length; i++)
			{
				_selectedFileList.RemoveAt(indexes[i]-i);
			}
		}

		/// <summary>
		/// Fills the controls for one scanner. An entry edited since the form opened wins over the
		/// saved one, and defaults are used when neither exists.
		/// </summary>
		private void InitiateParamterFormData(string scannerName)
		{
			jp.ac.vallano.pepm.manager.DataManager manager = new jp.ac.vallano.pepm.manager.DataManager();
            
            // the parameters edited since the form opened, else those of the file
			ScannerParameters parameters = (ScannerParameters)_editedParameters[scannerName];
			if(parameters == null)
			{
				parameters = manager.LoadScannerParameters(scannerName);
			}
            if (parameters == null)
            {
                // never saved: the form's defaults, enabled as the scheduler runs it
                parameters = new ScannerParameters();
                parameters.IsValid = true;
                parameters.TimedScannerType = ScannerParameters.TIMED_SCANNER_INTERVAL_TYPE;
                parameters.ScanInterval = DEFAULT_INTERVAL;
                parameters.TargetTypes = new System.Collections.ArrayList();
            }

            // update the checkbox
			if(parameters.IsValid)
			{
				// Setting CheckState raises CheckedChanged, so for a real-time scanner the
				// start-or-suspend logic of _validCheckBox_CheckedChanged runs here too.
				_validCheckBox.CheckState = CheckState.Checked;
			}
			else
			{
				_validCheckBox.CheckState = CheckState.Unchecked;
			}

            // update the radio button
			if(parameters.TimedScannerType == ScannerParameters.TIMED_SCANNER_INTERVAL_TYPE)
			{
				_intervalRadioButton.Checked = true;
			}
			else
			{
				_dailyRadioButton.Checked = true;
			}

			_intervalComboBox.Text = parameters.ScanInterval.ToString();
			string minute;
			// Minutes are padded to two digits to match the combo box format, e.g. hour 7 and
			// minute 5 give "7:05"; the hour is not padded.
			if(parameters.Minutes>=0 && parameters.Minutes<10) 
			{
				minute = "0" + parameters.Minutes.ToString();
			} 
			else 
			{
				minute = parameters.Minutes.ToString();
			}
			_timeComboBox.Text = parameters.Hour.ToString() + ":" + minute;

			// deletion of selected file types
			int[] indexes = new int[_selectedFileList.Count];
			// Clears the previously shown selection from the list box by passing every index in
			// ascending order, before the new targets are added to the list and the list box in
			// step.
			for(int i=0; i<_selectedFileList.Count; i++)
			{
				indexes[i] = i;
			}

			RemoveItemsFromSelected(indexes);

			// update the list box
			this._selectedFileList = new System.Collections.ArrayList();
			System.Collections.IEnumerator enumerator = parameters.TargetTypes.GetEnumerator();
			if(enumerator != null)
			{
				while(enumerator.MoveNext()) 
				{
					this._selectedFileList.Add(enumerator.Current);
					this._selectedTypesListBox.Items.Add(enumerator.Current);
				}
			}
		}

		/// <summary>
		/// Builds a new ScannerParameters from the controls for the current scanner and stores it
		/// under the scanner's name, replacing any earlier edit; nothing is written to disk here.
		/// Does nothing before a scanner is chosen.
		/// </summary>
		private void SaveParameters()
		{
			if(_currentScanner == null)
			{
				return;
			}

			ScannerParameters param = new ScannerParameters();

			// scanner name
			param.Owner = _currentScanner.Name;

			// validity
			if(_validCheckBox.CheckState == CheckState.Unchecked)
			{
				param.IsValid = false;
			}
			else
			{
				param.IsValid = true;
			}

			// timed scanner type
			if(_intervalRadioButton.Checked)
			{
				param.TimedScannerType = ScannerParameters.TIMED_SCANNER_INTERVAL_TYPE;
			}
			else
			{
				param.TimedScannerType = ScannerParameters.TIMED_SCANNER_DAILY_TYPE;
			}

			// scan interval
			param.ScanInterval = DEFAULT_INTERVAL;
			// Rounds to the nearest multiple of 5: for 12, steps = 2 and rest = 0.4, which rounds
			// to 0, giving 10; for 13, rest = 0.6 gives 15. The rest is only ever 0, 0.2, 0.4, 0.6
			// or 0.8, so Math.Round never meets a tie. Text that is not a number keeps the default
			// 5 and is logged to the console.
			try
			{
				int interval = int.Parse(_intervalComboBox.Text);
				int intervalSteps = interval / MINUTE_DIVISOR;
				double intervalRest = (interval % MINUTE_DIVISOR) / (double)MINUTE_DIVISOR;
				param.ScanInterval = intervalSteps * MINUTE_DIVISOR + ((int)(Math.Round(intervalRest)) * MINUTE_DIVISOR);
			}
			catch(Exception e)
			{
				Console.WriteLine("ScannerConfigurationForm.SaveParameters: " + e);
			}

			// hour and minutes
			param.Hour = DEFAULT_HOUR;
			param.Minutes = DEFAULT_MINUTES;
			// Hour and minutes are assigned only after parsing succeeds. Text not in "h:mm" form,
			// such as text with no colon, makes parsedTime[1] throw and leaves 0:00.
			try
			{
				string time = _timeComboBox.Text;
				string[] parsedTime = time.Split(':');
				int hour, minutes, minuteSteps;
				double minuteRest;

				hour = int.Parse(parsedTime[0]);
				minutes = 0;
				minuteSteps = int.Parse(parsedTime[1]) / MINUTE_DIVISOR;
				minuteRest = (int.Parse(parsedTime[1]) % MINUTE_DIVISOR) / (double)MINUTE_DIVISOR;

				// Same rounding as the interval. A round-up to 60 moves to the next hour, e.g.
				// "7:58" becomes 8:00.
				minutes = minuteSteps * MINUTE_DIVISOR + ((int)(Math.Round(minuteRest)) * MINUTE_DIVISOR);
				if(minutes>=60)
				{
					minutes = 0;
					hour++;
				}

				// An hour of 24 or more wraps to 0:00, so the list's "24:00" and a rounded "23:58"
				// are both stored as 0:00.
				if(hour>=24)
				{
					hour = 0;
					minutes = 0;
				}

				param.Minutes = minutes;
				param.Hour    = hour;
			}
			catch(Exception err)
			{
				Console.WriteLine("ScannerConfigurationForm.SaveParameters: " + err); 
			}

			// target file types
			param.TargetTypes = new System.Collections.ArrayList(_selectedFileList);

			//keep the parameters until OK saves those of every scanner edited
			_editedParameters[param.Owner] = param;
		}

		#region eventHandler

		/// <summary>
		/// Replaces the selection with every supported extension, in supported-list order: the
		/// selection is cleared first, then all indexes are transferred.
		/// </summary>
		private void _addAllButton_Click(object sender, System.EventArgs e)
		{
			int[] indexes = new int[_selectedFileList.Count];
			for(int i=0; i<_selectedFileList.Count; i++)
			{
				indexes[i] = i;
			}

			RemoveItemsFromSelected(indexes);

			indexes = new int[_supportedFileList.Count];
			for(int i=0; i<_supportedFileList.Count; i++)
			{
				indexes[i] = i;
			}

			TransferItemsFromSupportedToSelected(indexes);
		}

		/// <summary>
		/// Selected indices of the supported list box map directly onto _supportedFileList.
		/// </summary>
		private void _addButton_Click(object sender, System.EventArgs e)
		{
			int[] indexes = new int[_supportedTypesListBox.SelectedIndices.Count];
			for(int i=0; i<this._supportedTypesListBox.SelectedIndices.Count; i++)
			{
				indexes[i] = this._supportedTypesListBox.SelectedIndices[i];
			}
			TransferItemsFromSupportedToSelected(indexes);
		}

		private void _deleteButton_Click(object sender, System.EventArgs e)
		{
			int[] indexes = new int[_selectedTypesListBox.SelectedIndices.Count];
			for(int i=0; i<this._selectedTypesListBox.SelectedIndices.Count; i++)
			{
				indexes[i] = this._selectedTypesListBox.SelectedIndices[i];
			}
			RemoveItemsFromSelected(indexes);		
		}

		/// <summary>
		/// Closes the form without writing any parameters. Start or suspend effects already applied
		/// to real-time scanners by the enable box stay in force.
		/// </summary>
		private void _cancelButton_Click(object sender, System.EventArgs e)
		{
			Dispose();
		}

		/// <summary>
		/// Stores the shown scanner's settings first so its latest edit is included, then saves
		/// every scanner edited during the session.
		/// </summary>
		private void _okButton_Click(object sender, System.EventArgs e)
		{
			SaveParameters();

			//update the parameters
			ScannerParametersXMLDAO dao = new ScannerParametersXMLDAO();
			foreach(ScannerParameters param in _editedParameters.Values)
			{
				dao.Save(param);
			}
			Dispose();
		}

		/// <summary>
		/// Acts only for real-time scanners. It finds the instance with the same Name in
		/// _realTimeScanners and starts it with the data manager when checked and not running, or
		/// suspends it when unchecked and running. The reset to null at the end of each pass leaves
		/// targetScanner null when no name matches, and then nothing happens.
		/// </summary>
		private void _validCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			IRealTimeScanner rtimeScanner = _currentScanner as IRealTimeScanner;

			if(rtimeScanner != null)
			{
                IRealTimeScanner targetScanner = null;

                System.Collections.IEnumerator enumerator = _realTimeScanners.GetEnumerator();
                if (enumerator != null)
                {
                    while (enumerator.MoveNext())
                    {
                        targetScanner = (IRealTimeScanner)enumerator.Current;
                        if (targetScanner.Name.Equals(_currentScanner.Name))
                        {
                            break;
                        }
                        targetScanner = null;
                    }
                }

				if(_validCheckBox.CheckState==CheckState.Checked) 
				{
					if(targetScanner != null && !targetScanner.IsRunning())
					{
						targetScanner.Execute(_dataManager);
					}
				}
				else if(_validCheckBox.CheckState==CheckState.Unchecked)
				{
					if(targetScanner!=null && targetScanner.IsRunning())
					{
						targetScanner.Suspend();
					}
				}
			}
		}

		/// <summary>
		/// HitTest gives a row below 0 for clicks off the data rows, and those clicks are ignored.
		/// The shown scanner's edits are stored before switching, and the new scanner is the first
		/// in _scannerList whose Name equals the text in column 0.
		/// </summary>
		private void _scannersDataGrid_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			DataGrid grid = (DataGrid) sender;
			DataGrid.HitTestInfo hit = grid.HitTest(e.X, e.Y);
			int row = hit.Row;
			if(row >= 0) 
			{
				// keep the edits of the scanner shown until now
				SaveParameters();
				string name = grid[row, 0].ToString();
				for(int i=0; i<this._scannerList.Count; i++) 
				{
					IScanner scanner = (IScanner)_scannerList[i];
					if(scanner.Name.Equals(name)) 
					{
						_currentScanner = scanner;
						break;
					}
				}
				this._paramGroupBox.Text = _currentScanner.Name;

				if(_currentScanner is ITimerBasedScanner) 
				{
					this._paramGroupBox.Text = this._paramGroupBox.Text + " [Timer-Based Scanner]";
				}
				else if(_currentScanner is IRealTimeScanner) 
				{
					this._paramGroupBox.Text = this._paramGroupBox.Text + " [Real-Time Scanner]";
				}

				this._advancedButton.Enabled = _currentScanner.HasConfigrationDialog();
				BuildSupportedFileList(_currentScanner.SupportedFileExtensions);
				InitiateParamterFormData(_currentScanner.Name);
				UpdateParamControls(true);
			}
		}

		/// <summary>
		/// Enables or disables all the editing controls together; the group boxes and the grid stay
		/// enabled.
		/// </summary>
		private void UpdateParamControls(bool enabled) 
		{
			_intervalRadioButton.Enabled = enabled;
			_intervalComboBox.Enabled = enabled;
			_dailyRadioButton.Enabled = enabled;
			_timeComboBox.Enabled = enabled;
			_addButton.Enabled = enabled;
			_addAllButton.Enabled = enabled;
			_deleteButton.Enabled = enabled;
			_selectedTypesListBox.Enabled = enabled;
			_supportedTypesListBox.Enabled = enabled;
			_validCheckBox.Enabled = enabled;
		}
		#endregion
	}
}
