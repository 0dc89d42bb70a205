/*
 * Lets the user pick file extensions, browse a folder tree built from the super-root TargetFile
 * hierarchy, select files, choose a visualizer plugin and metrics types, set a date range, and
 * then render the visualizer in the middle panel. The selections live in _currentFileTypes,
 * _currentTargetFiles, _currentMetricDataTypes and _currentVisualizer, and UpdateControlStates
 * reads them to enable the pickers, parameter grid and the Show and Adjust buttons. All metrics
 * lookups go through DataManager and share one Firebird connection, which the constructor opens
 * and Dispose closes. Visualization parameters are loaded when a visualizer is chosen and saved
 * when the visualizer is switched, when Show is pressed and when the window is disposed.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using jp.ac.vallano.pepm.visualization;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.entity.db;
using jp.ac.vallano.pepm.manager;

namespace jp.ac.vallano.pepm.engine.ui
{
	/// <summary>
	/// Summary description for AnalysisWindow.
	/// </summary>
	public class AnalysisWindow : System.Windows.Forms.Form
	{
        private Panel _topPanel;
        private ComboBox _fileTypesComboBox;
        private ComboBox _visualizersComboBox;
        private Button _showButton;
        private Panel _leftPanel;
        private Splitter _leftRightSplitter;
        private Panel _leftBottomPanel;
        private Splitter _leftTopBottomSplitter;
        private TreeView _folderTreeView;
        private Panel _leftTopPanel;
        private ListView _targetFileListView;
        private Splitter splitter1;
        private Panel _middleBottomPanel;
        private Splitter splitter3;
        private ListView _metricsListView;
        private Splitter splitter2;
        private Panel _visualizerAreaPanel;
        private Panel _middlePanel;
        private Panel _topMiddlePanel;
        private CheckBox _showDeletedFilesCheckBox;
        /// <summary>
        /// Manifest resource name of the folder image; it becomes image index 0 in the tree's image
        /// list, which AddNodeToTree assigns to every folder node.
        /// </summary>
        private const String FOLDER_ICON = "folder.jpg";
        private Panel _folderTreePanel;
        private GroupBox _visualizationParamsGroupBox;
        private DateTimePicker _endTimeDateTimePicker;
        private RichTextBox _noMetricsDataTextBox;
        private Label _noMetaDataLabel;
        private DateTimePicker _endDateDateTimePicker;
        private DateTimePicker _startDateDateTimePicker;
        private DateTimePicker _startTimeDateTimePicker;
        private Label _dateRangeLabel;
        private Label _toLabel;
        private Button _advancedParamButton;
        private DataGrid _visualizerParamDataGrid;
        private Button _adjustDateRangeButton;
        private Panel _deletedFilePanel;
        /// <summary>
        /// Column headers of the target file list view, in the order AddNewRowToTargetFileListView
        /// fills each row's four strings.
        /// </summary>
        private const String TARGET_FILE_NAME = "Name";
        private const String TARGET_FILE_SIZE = "Size";
        private const String TARGET_FILE_TYPE = "Type";
        private const String TARGET_FILE_LAST_UPDATE = "Last Update";
        private const String METRICS_NAME = "Metrics Name";
        private const String METRICS_TARGET_TYPE = "Target Type (Extensions)";
        private const String FOLDER_TYPE = "Folder";
        /// <summary>
        /// Table and column names of the parameter DataSet; the grid binding and the table style's
        /// MappingName must both use PARAM_TABLE for the style to apply.
        /// </summary>
        private const String PARAM_TABLE = "ParamTable";
        private const String PARAM_PROPERTY = "Property";
        private const String PARAM_VALUE = "Value";
        private DataManager _dataManager;
        /// <summary>
        /// Distinct target types gathered from the scanners' saved parameters, in the order they
        /// are first seen; they fill the file types combo box.
        /// </summary>
        private ArrayList _fileTypesList;
        private ArrayList _visualizerList;
        private IVisualizer _currentVisualizer;
        /// <summary>
        /// Metrics types selected in the metrics list, captured on mouse-up. It is null until the
        /// first selection and is reset to null whenever the visualizer changes.
        /// </summary>
        private ArrayList _currentMetricDataTypes;
        /// <summary>
        /// Files selected in the target file list. Tree rebuilds set it to null, a selection change
        /// replaces it with an empty list, and leaving the list view fills it.
        /// </summary>
        private ArrayList _currentTargetFiles;
        /// <summary>
        /// Extensions parsed from the combo box text, each with a leading dot; they filter both the
        /// tree and the file list.
        /// </summary>
        private ArrayList _currentFileTypes;
        /// <summary>
        /// Backs the parameter grid with one two-column table of property names and values.
        /// </summary>
        private System.Data.DataSet _visualizerParamDataSet;
        /// <summary>
        /// One connection shared by every DataManager query this window makes; it is opened in the
        /// constructor and closed in Dispose.
        /// </summary>
        private FirebirdSql.Data.FirebirdClient.FbConnection _dbConn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Steps run in a fixed order: designer controls first, because every later step touches
		/// them; then the connection and the data manager; then the lists and the grid.
		/// </summary>
		public AnalysisWindow(DataManager dataManager)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Released in Dispose after the parameters have been saved.
            _dbConn = DBManager.GetFbConnection();

            // Must be assigned before BuildFileTypesList, which reads scanner parameters through
            // _dataManager.
            _dataManager = dataManager;
            // file type selection panel
            BuildFileTypesList();


            // target files selection panel
            // Configure _targetFilesListView
            InitializeTargetFileListView();


            // visualizer type selection panel
            BuildVisualizerList();
            
            
            // metrics selection panel
            // Configure _metricsListView
            InitializeMetricsListView();


            // visualization parameters panel
            InitializeVisualizerParamDataGrid();


            // No visualizer is selected yet, so this disables the pickers, the parameter grid and
            // the Show, Adjust and Advanced buttons.
            UpdateControlStates();
            this.Text = PEPMMain.APPLICATION_NAME + " " + PEPMMain.VERSION;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // Runs before base.Dispose disposes the child controls, because saving reads the
            // current values of the date pickers and the grid rows.
            SaveVisualizerParameters();
            // Closed only after the save above, since saving goes through the data manager.
            DBManager.CloseDBConnection(_dbConn);

            // The designer component container is only disposed on explicit disposal; the save and
            // the connection close run on either path.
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AnalysisWindow));
            this._topPanel = new System.Windows.Forms.Panel();
            this._showButton = new System.Windows.Forms.Button();
            this._visualizersComboBox = new System.Windows.Forms.ComboBox();
            this._fileTypesComboBox = new System.Windows.Forms.ComboBox();
            this._leftPanel = new System.Windows.Forms.Panel();
            this._leftTopPanel = new System.Windows.Forms.Panel();
            this._folderTreePanel = new System.Windows.Forms.Panel();
            this._folderTreeView = new System.Windows.Forms.TreeView();
            this._deletedFilePanel = new System.Windows.Forms.Panel();
            this._showDeletedFilesCheckBox = new System.Windows.Forms.CheckBox();
            this._leftTopBottomSplitter = new System.Windows.Forms.Splitter();
            this._leftBottomPanel = new System.Windows.Forms.Panel();
            this._targetFileListView = new System.Windows.Forms.ListView();
            this._leftRightSplitter = new System.Windows.Forms.Splitter();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this._middleBottomPanel = new System.Windows.Forms.Panel();
            this._visualizationParamsGroupBox = new System.Windows.Forms.GroupBox();
            this._adjustDateRangeButton = new System.Windows.Forms.Button();
            this._advancedParamButton = new System.Windows.Forms.Button();
            this._visualizerParamDataGrid = new System.Windows.Forms.DataGrid();
            this._noMetricsDataTextBox = new System.Windows.Forms.RichTextBox();
            this._noMetaDataLabel = new System.Windows.Forms.Label();
            this._startDateDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this._startTimeDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this._dateRangeLabel = new System.Windows.Forms.Label();
            this._toLabel = new System.Windows.Forms.Label();
            this._endTimeDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this._endDateDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.splitter3 = new System.Windows.Forms.Splitter();
            this._metricsListView = new System.Windows.Forms.ListView();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this._visualizerAreaPanel = new System.Windows.Forms.Panel();
            this._middlePanel = new System.Windows.Forms.Panel();
            this._topMiddlePanel = new System.Windows.Forms.Panel();
            this._topPanel.SuspendLayout();
            this._leftPanel.SuspendLayout();
            this._leftTopPanel.SuspendLayout();
            this._folderTreePanel.SuspendLayout();
            this._deletedFilePanel.SuspendLayout();
            this._leftBottomPanel.SuspendLayout();
            this._middleBottomPanel.SuspendLayout();
            this._visualizationParamsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._visualizerParamDataGrid)).BeginInit();
            this._middlePanel.SuspendLayout();
            this._topMiddlePanel.SuspendLayout();
            this.SuspendLayout();
			// 
			// _topPanel
			// 
            this._topPanel.Controls.Add(this._showButton);
            this._topPanel.Controls.Add(this._visualizersComboBox);
            this._topPanel.Controls.Add(this._fileTypesComboBox);
            this._topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._topPanel.Location = new System.Drawing.Point(0, 0);
            this._topPanel.Name = "_topPanel";
            this._topPanel.Size = new System.Drawing.Size(1222, 40);
            this._topPanel.TabIndex = 0;
			// 
			// _showButton
			// 
            this._showButton.Location = new System.Drawing.Point(656, 8);
            this._showButton.Name = "_showButton";
            this._showButton.TabIndex = 2;
            this._showButton.Text = "Show";
            this._showButton.Click += new System.EventHandler(this._showButton_Click);
			// 
			// _visualizersComboBox
			// 
            this._visualizersComboBox.Location = new System.Drawing.Point(328, 8);
            this._visualizersComboBox.Name = "_visualizersComboBox";
            this._visualizersComboBox.Size = new System.Drawing.Size(312, 20);
            this._visualizersComboBox.TabIndex = 1;
            this._visualizersComboBox.SelectedIndexChanged += new System.EventHandler(this._visualizersComboBox_SelectedIndexChanged);
			// 
			// _fileTypesComboBox
			// 
            this._fileTypesComboBox.Location = new System.Drawing.Point(8, 8);
            this._fileTypesComboBox.Name = "_fileTypesComboBox";
            this._fileTypesComboBox.Size = new System.Drawing.Size(232, 20);
            this._fileTypesComboBox.TabIndex = 0;
            this._fileTypesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._fileTypesComboBox_KeyDown);
            this._fileTypesComboBox.SelectedIndexChanged += new System.EventHandler(this._fileTypesComboBox_SelectedIndexChanged);
			// 
			// _leftPanel
			// 
            this._leftPanel.Controls.Add(this._leftTopPanel);
            this._leftPanel.Controls.Add(this._leftTopBottomSplitter);
            this._leftPanel.Controls.Add(this._leftBottomPanel);
            this._leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this._leftPanel.Location = new System.Drawing.Point(0, 40);
            this._leftPanel.Name = "_leftPanel";
            this._leftPanel.Size = new System.Drawing.Size(328, 806);
            this._leftPanel.TabIndex = 1;
			// 
			// _leftTopPanel
			// 
            this._leftTopPanel.Controls.Add(this._folderTreePanel);
            this._leftTopPanel.Controls.Add(this._deletedFilePanel);
            this._leftTopPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._leftTopPanel.Location = new System.Drawing.Point(0, 0);
            this._leftTopPanel.Name = "_leftTopPanel";
            this._leftTopPanel.Size = new System.Drawing.Size(328, 459);
            this._leftTopPanel.TabIndex = 2;
			// 
			// _folderTreePanel
			// 
            this._folderTreePanel.Controls.Add(this._folderTreeView);
            this._folderTreePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._folderTreePanel.Location = new System.Drawing.Point(0, 0);
            this._folderTreePanel.Name = "_folderTreePanel";
            this._folderTreePanel.Size = new System.Drawing.Size(328, 419);
            this._folderTreePanel.TabIndex = 3;
			// 
			// _folderTreeView
			// 
            this._folderTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._folderTreeView.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
            this._folderTreeView.ImageIndex = -1;
            this._folderTreeView.ItemHeight = 18;
            this._folderTreeView.Location = new System.Drawing.Point(0, 0);
            this._folderTreeView.Name = "_folderTreeView";
            this._folderTreeView.SelectedImageIndex = -1;
            this._folderTreeView.Size = new System.Drawing.Size(328, 419);
            this._folderTreeView.TabIndex = 1;
            this._folderTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._folderTreeView_AfterSelect);
			// 
			// _deletedFilePanel
			// 
            this._deletedFilePanel.BackColor = System.Drawing.SystemColors.Control;
            this._deletedFilePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._deletedFilePanel.Controls.Add(this._showDeletedFilesCheckBox);
            this._deletedFilePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._deletedFilePanel.Location = new System.Drawing.Point(0, 419);
            this._deletedFilePanel.Name = "_deletedFilePanel";
            this._deletedFilePanel.Size = new System.Drawing.Size(328, 40);
            this._deletedFilePanel.TabIndex = 2;
			// 
			// _showDeletedFilesCheckBox
			// 
            this._showDeletedFilesCheckBox.BackColor = System.Drawing.SystemColors.Control;
            this._showDeletedFilesCheckBox.Location = new System.Drawing.Point(8, 8);
            this._showDeletedFilesCheckBox.Name = "_showDeletedFilesCheckBox";
            this._showDeletedFilesCheckBox.Size = new System.Drawing.Size(136, 24);
            this._showDeletedFilesCheckBox.TabIndex = 0;
            this._showDeletedFilesCheckBox.Text = "Show deleted files";
            this._showDeletedFilesCheckBox.CheckedChanged += new System.EventHandler(this._showDeletedFilesCheckBox_CheckedChanged);
			// 
			// _leftTopBottomSplitter
			// 
            this._leftTopBottomSplitter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._leftTopBottomSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._leftTopBottomSplitter.Location = new System.Drawing.Point(0, 459);
            this._leftTopBottomSplitter.MinSize = 0;
            this._leftTopBottomSplitter.Name = "_leftTopBottomSplitter";
            this._leftTopBottomSplitter.Size = new System.Drawing.Size(328, 3);
            this._leftTopBottomSplitter.TabIndex = 1;
            this._leftTopBottomSplitter.TabStop = false;
			// 
			// _leftBottomPanel
			// 
            this._leftBottomPanel.Controls.Add(this._targetFileListView);
            this._leftBottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._leftBottomPanel.Location = new System.Drawing.Point(0, 462);
            this._leftBottomPanel.Name = "_leftBottomPanel";
            this._leftBottomPanel.Size = new System.Drawing.Size(328, 344);
            this._leftBottomPanel.TabIndex = 0;
			// 
			// _targetFileListView
			// 
            this._targetFileListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._targetFileListView.HideSelection = false;
            this._targetFileListView.Location = new System.Drawing.Point(0, 0);
            this._targetFileListView.Name = "_targetFileListView";
            this._targetFileListView.Size = new System.Drawing.Size(328, 344);
            this._targetFileListView.TabIndex = 2;
            this._targetFileListView.Leave += new System.EventHandler(this._targetFileListView_Leave);
            this._targetFileListView.SelectedIndexChanged += new System.EventHandler(this._targetFileListView_SelectedIndexChanged);
			// 
			// _leftRightSplitter
			// 
            this._leftRightSplitter.Location = new System.Drawing.Point(328, 40);
            this._leftRightSplitter.MinSize = 0;
            this._leftRightSplitter.Name = "_leftRightSplitter";
            this._leftRightSplitter.Size = new System.Drawing.Size(3, 806);
            this._leftRightSplitter.TabIndex = 2;
            this._leftRightSplitter.TabStop = false;
			// 
			// splitter1
			// 
            this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter1.Location = new System.Drawing.Point(0, 459);
            this.splitter1.MinSize = 0;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(891, 3);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
			// 
			// _middleBottomPanel
			// 
            this._middleBottomPanel.Controls.Add(this._visualizationParamsGroupBox);
            this._middleBottomPanel.Controls.Add(this.splitter3);
            this._middleBottomPanel.Controls.Add(this._metricsListView);
            this._middleBottomPanel.Controls.Add(this.splitter2);
            this._middleBottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._middleBottomPanel.Location = new System.Drawing.Point(0, 462);
            this._middleBottomPanel.Name = "_middleBottomPanel";
            this._middleBottomPanel.Size = new System.Drawing.Size(891, 344);
            this._middleBottomPanel.TabIndex = 0;
			// 
			// _visualizationParamsGroupBox
			// 
            this._visualizationParamsGroupBox.Controls.Add(this._adjustDateRangeButton);
            this._visualizationParamsGroupBox.Controls.Add(this._advancedParamButton);
            this._visualizationParamsGroupBox.Controls.Add(this._visualizerParamDataGrid);
            this._visualizationParamsGroupBox.Controls.Add(this._noMetricsDataTextBox);
            this._visualizationParamsGroupBox.Controls.Add(this._noMetaDataLabel);
            this._visualizationParamsGroupBox.Controls.Add(this._startDateDateTimePicker);
            this._visualizationParamsGroupBox.Controls.Add(this._startTimeDateTimePicker);
            this._visualizationParamsGroupBox.Controls.Add(this._dateRangeLabel);
            this._visualizationParamsGroupBox.Controls.Add(this._toLabel);
            this._visualizationParamsGroupBox.Controls.Add(this._endTimeDateTimePicker);
            this._visualizationParamsGroupBox.Controls.Add(this._endDateDateTimePicker);
            this._visualizationParamsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._visualizationParamsGroupBox.Location = new System.Drawing.Point(356, 0);
            this._visualizationParamsGroupBox.Name = "_visualizationParamsGroupBox";
            this._visualizationParamsGroupBox.Size = new System.Drawing.Size(535, 344);
            this._visualizationParamsGroupBox.TabIndex = 4;
            this._visualizationParamsGroupBox.TabStop = false;
            this._visualizationParamsGroupBox.Text = "Visualization Parameters";
			// 
			// _adjustDateRangeButton
			// 
            this._adjustDateRangeButton.Location = new System.Drawing.Point(152, 312);
            this._adjustDateRangeButton.Name = "_adjustDateRangeButton";
            this._adjustDateRangeButton.TabIndex = 16;
            this._adjustDateRangeButton.Text = "Adjust";
            this._adjustDateRangeButton.Click += new System.EventHandler(this._adjustDateRangeButton_Click);
			// 
			// _advancedParamButton
			// 
            this._advancedParamButton.Location = new System.Drawing.Point(56, 312);
            this._advancedParamButton.Name = "_advancedParamButton";
            this._advancedParamButton.TabIndex = 15;
            this._advancedParamButton.Text = "Advanced...";
            this._advancedParamButton.Click += new System.EventHandler(this._configureButton_Click);
			// 
			// _visualizerParamDataGrid
			// 
            this._visualizerParamDataGrid.CaptionVisible = false;
            this._visualizerParamDataGrid.DataMember = "";
            this._visualizerParamDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this._visualizerParamDataGrid.Location = new System.Drawing.Point(56, 144);
            this._visualizerParamDataGrid.Name = "_visualizerParamDataGrid";
            this._visualizerParamDataGrid.RowHeadersVisible = false;
            this._visualizerParamDataGrid.Size = new System.Drawing.Size(420, 160);
            this._visualizerParamDataGrid.TabIndex = 14;
			// 
			// _noMetricsDataTextBox
			// 
            this._noMetricsDataTextBox.Location = new System.Drawing.Point(56, 72);
            this._noMetricsDataTextBox.Name = "_noMetricsDataTextBox";
            this._noMetricsDataTextBox.ReadOnly = true;
            this._noMetricsDataTextBox.Size = new System.Drawing.Size(416, 64);
            this._noMetricsDataTextBox.TabIndex = 12;
            this._noMetricsDataTextBox.Text = "";
			// 
			// _noMetaDataLabel
			// 
            this._noMetaDataLabel.Location = new System.Drawing.Point(56, 56);
            this._noMetaDataLabel.Name = "_noMetaDataLabel";
            this._noMetaDataLabel.Size = new System.Drawing.Size(400, 16);
            this._noMetaDataLabel.TabIndex = 13;
            this._noMetaDataLabel.Text = "Files: no data exists in the specified data range";
            this._noMetaDataLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _startDateDateTimePicker
			// 
            this._startDateDateTimePicker.Location = new System.Drawing.Point(88, 24);
            this._startDateDateTimePicker.Name = "_startDateDateTimePicker";
            this._startDateDateTimePicker.Size = new System.Drawing.Size(112, 19);
            this._startDateDateTimePicker.TabIndex = 6;
            this._startDateDateTimePicker.Leave += new System.EventHandler(this._startDateDateTimePicker_Leave);
			// 
			// _startTimeDateTimePicker
			// 
            this._startTimeDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this._startTimeDateTimePicker.Location = new System.Drawing.Point(208, 24);
            this._startTimeDateTimePicker.Name = "_startTimeDateTimePicker";
            this._startTimeDateTimePicker.ShowUpDown = true;
            this._startTimeDateTimePicker.Size = new System.Drawing.Size(72, 19);
            this._startTimeDateTimePicker.TabIndex = 7;
            this._startTimeDateTimePicker.Leave += new System.EventHandler(this._startTimeDateTimePicker_Leave);
			// 
			// _dateRangeLabel
			// 
            this._dateRangeLabel.Location = new System.Drawing.Point(8, 24);
            this._dateRangeLabel.Name = "_dateRangeLabel";
            this._dateRangeLabel.Size = new System.Drawing.Size(72, 16);
            this._dateRangeLabel.TabIndex = 10;
            this._dateRangeLabel.Text = "Date Range:";
            this._dateRangeLabel.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// _toLabel
			// 
            this._toLabel.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
            this._toLabel.Location = new System.Drawing.Point(296, 24);
            this._toLabel.Name = "_toLabel";
            this._toLabel.Size = new System.Drawing.Size(24, 32);
            this._toLabel.TabIndex = 14;
            this._toLabel.Text = "~";
            this._toLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// _endTimeDateTimePicker
			// 
            this._endTimeDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this._endTimeDateTimePicker.Location = new System.Drawing.Point(456, 24);
            this._endTimeDateTimePicker.Name = "_endTimeDateTimePicker";
            this._endTimeDateTimePicker.ShowUpDown = true;
            this._endTimeDateTimePicker.Size = new System.Drawing.Size(72, 19);
            this._endTimeDateTimePicker.TabIndex = 9;
            this._endTimeDateTimePicker.Leave += new System.EventHandler(this._endTimeDateTimePicker_Leave);
			// 
			// _endDateDateTimePicker
			// 
            this._endDateDateTimePicker.Location = new System.Drawing.Point(336, 24);
            this._endDateDateTimePicker.Name = "_endDateDateTimePicker";
            this._endDateDateTimePicker.Size = new System.Drawing.Size(112, 19);
            this._endDateDateTimePicker.TabIndex = 8;
            this._endDateDateTimePicker.Leave += new System.EventHandler(this._endDateDateTimePicker_Leave);
			// 
			// splitter3
			// 
            this.splitter3.Location = new System.Drawing.Point(353, 0);
            this.splitter3.MinSize = 0;
            this.splitter3.Name = "splitter3";
            this.splitter3.Size = new System.Drawing.Size(3, 344);
            this.splitter3.TabIndex = 3;
            this.splitter3.TabStop = false;
			// 
			// _metricsListView
			// 
            this._metricsListView.Dock = System.Windows.Forms.DockStyle.Left;
            this._metricsListView.HideSelection = false;
            this._metricsListView.Location = new System.Drawing.Point(3, 0);
            this._metricsListView.Name = "_metricsListView";
            this._metricsListView.Size = new System.Drawing.Size(350, 344);
            this._metricsListView.TabIndex = 2;
            this._metricsListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this._metricsListView_MouseUp);
			// 
			// splitter2
			// 
            this.splitter2.Location = new System.Drawing.Point(0, 0);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(3, 344);
            this.splitter2.TabIndex = 1;
            this.splitter2.TabStop = false;
			// 
			// _visualizerAreaPanel
			// 
            this._visualizerAreaPanel.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this._visualizerAreaPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._visualizerAreaPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._visualizerAreaPanel.Location = new System.Drawing.Point(0, 0);
            this._visualizerAreaPanel.Name = "_visualizerAreaPanel";
            this._visualizerAreaPanel.Size = new System.Drawing.Size(891, 459);
            this._visualizerAreaPanel.TabIndex = 2;
			// 
			// _middlePanel
			// 
            this._middlePanel.Controls.Add(this._topMiddlePanel);
            this._middlePanel.Controls.Add(this.splitter1);
            this._middlePanel.Controls.Add(this._middleBottomPanel);
            this._middlePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._middlePanel.Location = new System.Drawing.Point(331, 40);
            this._middlePanel.Name = "_middlePanel";
            this._middlePanel.Size = new System.Drawing.Size(891, 806);
            this._middlePanel.TabIndex = 3;
			// 
			// _topMiddlePanel
			// 
            this._topMiddlePanel.Controls.Add(this._visualizerAreaPanel);
            this._topMiddlePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._topMiddlePanel.Location = new System.Drawing.Point(0, 0);
            this._topMiddlePanel.Name = "_topMiddlePanel";
            this._topMiddlePanel.Size = new System.Drawing.Size(891, 459);
            this._topMiddlePanel.TabIndex = 2;
			// 
			// AnalysisWindow
			// 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(1222, 846);
            this.Controls.Add(this._middlePanel);
            this.Controls.Add(this._leftRightSplitter);
            this.Controls.Add(this._leftPanel);
            this.Controls.Add(this._topPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AnalysisWindow";
            this.Text = "AnalysisWindow";
            this._topPanel.ResumeLayout(false);
            this._leftPanel.ResumeLayout(false);
            this._leftTopPanel.ResumeLayout(false);
            this._folderTreePanel.ResumeLayout(false);
            this._deletedFilePanel.ResumeLayout(false);
            this._leftBottomPanel.ResumeLayout(false);
            this._middleBottomPanel.ResumeLayout(false);
            this._visualizationParamsGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._visualizerParamDataGrid)).EndInit();
            this._middlePanel.ResumeLayout(false);
            this._topMiddlePanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        #region Methods for Selecting File Types

        /// <summary>
        /// Asks the plugin manager for the timer-based scanners and loads each one's saved
        /// parameters by scanner name. A scanner with no saved parameters adds nothing. Each target
        /// type goes into _fileTypesList once and then into the combo box.
        /// </summary>
        private void BuildFileTypesList() 
        {
            _fileTypesList = new ArrayList();
            ArrayList scanners = PluginManager.Instance.GetScanners(PluginManager.TIMER_BASED_SCANNER);
            for(int i = 0; i < scanners.Count; i++) 
            {
                jp.ac.vallano.pepm.scan.IScanner scanner = (jp.ac.vallano.pepm.scan.IScanner) scanners[i];
                ScannerParameters parameters = _dataManager.LoadScannerParameters(scanner.Name);
                if(parameters == null)
                    continue;
                foreach(object targetType in parameters.TargetTypes) 
                {
                    // Contains compares by Equals, so a type listed by two scanners appears only
                    // once, at the position where it was first seen.
                    if(!_fileTypesList.Contains(targetType)) 
                        _fileTypesList.Add(targetType);
                }
            }

            // Combo item i is _fileTypesList[i]. UpdateTreeView, however, parses the combo's Text,
            // so typed entries work as well.
            for(int i = 0; i < _fileTypesList.Count; i++) 
            {
                _fileTypesComboBox.Items.Add(_fileTypesList[i]);
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from the super root for the given extensions, honouring the
        /// show-deleted checkbox. The image list is created once, on the first build.
        /// </summary>
        private void BuildFolderTreeView(ArrayList fileTypes)
        {
            Cursor.Current = Cursors.WaitCursor;

            // Initializing image lists used for the folder tree view
            if (_folderTreeView.ImageList == null)
                _folderTreeView.ImageList = BuildFolderTreeIconList();

            // BeginUpdate suppresses repainting while nodes are cleared and added; EndUpdate below
            // repaints once.
            _folderTreeView.BeginUpdate();
            _folderTreeView.Nodes.Clear();

            bool showDeleted = _showDeletedFilesCheckBox.Checked;
            
            // Called with a null parent, so the root node is returned rather than attached; it
            // then becomes the tree's single top node.
            TreeNode superNode = AddNodeToTree(null, SuperRootManager.Instance.GetSuperRoot(), fileTypes, true, false, showDeleted);
            _folderTreeView.Nodes.Add(superNode);

            Cursor.Current = Cursors.Default;
            _folderTreeView.EndUpdate();
        }

        /// <summary>
        /// Builds the node for one TargetFile and recurses into its children; each child attaches
        /// itself to node. Only directories produce nodes, and files return null. A non-root
        /// directory missing on disk is dropped unless showDeleted is set. A child directory is
        /// attached only when it has descendants matching fileTypes, so folders without matching
        /// files are pruned. The root node is always returned and never attached here.
        /// </summary>
        private TreeNode AddNodeToTree(TreeNode parent, TargetFile targetFile, ArrayList fileTypes, bool rootLevel, bool topFolderLevel, bool showDeleted)
        {
            int imageIndex = 0; // Folder icon.
            String displayLabel;
            
            // The label depends on depth: the root shows "/", the direct children of the super
            // root show their full path, and deeper folders show only the last path segment.
            if(rootLevel)
            {
                // Root folder has just 1 slash as the display text
                displayLabel = "/";
            }
            else if(topFolderLevel)
            {
                displayLabel = targetFile.AbsolutePath;
            }
            else
            {
                // Splits on both separators, so a path like C:\src/lib\Foo yields "Foo".
                String[] absolutePathSplit = targetFile.AbsolutePath.Split('\\', '/');
                if(absolutePathSplit.Length > 0)
                    displayLabel = absolutePathSplit[absolutePathSplit.Length - 1];
                else
                    displayLabel = targetFile.AbsolutePath;
            }

            TreeNode node = new TreeNode(displayLabel);
            node.Tag = targetFile;
            
            if(targetFile.IsDirectory)
            {
                // Hide files that do not exist if necessary
                if(!showDeleted && !rootLevel && !new DirectoryInfo(targetFile.AbsolutePath).Exists)
                    return null;

                node.ImageIndex = imageIndex;
                node.SelectedImageIndex = imageIndex;
                foreach(TargetFile t in targetFile.Children)
                {
                    // Only the super root's direct children are built with topFolderLevel true,
                    // which makes them display their absolute path.
                    if(targetFile.AbsolutePath.Equals(TargetFile.SUPER_ROOT))
                        AddNodeToTree(node, t, fileTypes, false, true, showDeleted);
                    else
                        AddNodeToTree(node, t, fileTypes, false, false, showDeleted);
                }
            }
            else
                return null;

            // The parent is null only for the root call.
            if(parent != null)
            {
                if(targetFile.IsDirectory)
                {
                    // A directory is attached only if GetAllChildrenAsList finds at least one
                    // entry for the current extensions; with [".cs"], a folder holding only .txt
                    // files is left out.
                    if(targetFile.GetAllChildrenAsList(fileTypes).Count > 0) 
                    {
                        parent.Nodes.Add(node);
                    }
                }
                else if(fileTypes.Contains(targetFile.Extension))
                    parent.Nodes.Add(node);
            }
            // The node is returned whether or not it was attached; only the root call uses the
            // return value.
            return node;
        }

        /// <summary>
        /// Holds exactly one image, loaded from the executing assembly's manifest resource, so
        /// index 0 is the folder icon.
        /// </summary>
        private ImageList BuildFolderTreeIconList()
        {
            ImageList folderTreeIcons = new ImageList();

            folderTreeIcons.Images.Add(
            Image.FromStream(
            System.Reflection.Assembly.GetExecutingAssembly().
            GetManifestResourceStream(FOLDER_ICON)));
            
            return folderTreeIcons;
        }

        /// <summary>
        /// Choosing a listed file type rebuilds the tree and clears the file selection.
        /// </summary>
        private void _fileTypesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTreeView();
        }

        private void _fileTypesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return applies extensions typed straight into the combo box, with no item
            // selected.
            if (e.KeyValue == (char)Keys.Return)
            {
                UpdateTreeView();
            }
        }

        #endregion

        #region Methods for Selecting Target Files and Directories

        /// <summary>
        /// Toggling the checkbox drops the current file selection and the listed files, then
        /// rebuilds the tree so missing folders are shown or hidden.
        /// </summary>
        private void _showDeletedFilesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _currentTargetFiles = null;
            _targetFileListView.Items.Clear();

            UpdateTreeView();
        }

        /// <summary>
        /// Parses the combo text as a comma-separated list: each entry is trimmed and given a
        /// leading dot if it lacks one, so "cs, .java" becomes [".cs", ".java"]. With empty text it
        /// returns after clearing the file list, leaving _currentFileTypes empty and the existing
        /// tree nodes as they are.
        /// </summary>
        private void UpdateTreeView()
        {
            _currentTargetFiles = null;
            _targetFileListView.Items.Clear();
            _currentFileTypes = new ArrayList();

            if (_fileTypesComboBox.Text.Length == 0)
                return;

            String[] extensions = _fileTypesComboBox.Text.Split(',');
            for (int i = 0; i < extensions.Length; i++)
            {
                extensions[i] = extensions[i].Trim();
                if (!extensions[i].StartsWith("."))
                    extensions[i] = "." + extensions[i];
                _currentFileTypes.Add(extensions[i]);
            }

            BuildFolderTreeView(_currentFileTypes);
        }

        /// <summary>
        /// Sets up the detail view with four columns matching the row layout built in
        /// AddNewRowToTargetFileListView. SortOrder.None keeps rows in recursion order, so each
        /// folder comes before its contents.
        /// </summary>
        public void InitializeTargetFileListView()
        {
            _targetFileListView.View = View.Details;
            _targetFileListView.AllowColumnReorder = true;
            _targetFileListView.FullRowSelect = true;
            _targetFileListView.GridLines = true;
            _targetFileListView.Sorting = SortOrder.None;
            _targetFileListView.Columns.Add(TARGET_FILE_NAME, 80, HorizontalAlignment.Left);
            _targetFileListView.Columns.Add(TARGET_FILE_SIZE, 80, HorizontalAlignment.Left);
            _targetFileListView.Columns.Add(TARGET_FILE_TYPE, 80, HorizontalAlignment.Left);
            _targetFileListView.Columns.Add(TARGET_FILE_LAST_UPDATE, 100, HorizontalAlignment.Left);
        }

        /// <summary>
        /// Recursively lists a directory and all matching descendants as a flat list. A directory
        /// row is added, and its children visited, only when it has descendants matching
        /// _currentFileTypes. A file row is added only when its extension is in _currentFileTypes.
        /// Entries missing on disk are skipped unless showDeleted is set; when they are shown,
        /// missing size and date display "-".
        /// </summary>
        private void AddNewRowToTargetFileListView(TargetFile targetFile,
            bool showDeleted)
        {
            String name="";
            String size="";
            String type="";
            String date="";

            name = targetFile.AbsolutePath;

            // The display name is the last path segment; the full path is kept in the row's Tag.
            String[] nameSplit = targetFile.AbsolutePath.Split('\\', '/');
            if (nameSplit.Length > 0)
                name = nameSplit[nameSplit.Length - 1];

            // The super root is exempt from the on-disk existence check, as in AddNodeToTree.
            if (targetFile.IsDirectory)
            {
                // Hide files that do not exist if necessary
                if(!showDeleted && !targetFile.AbsolutePath.Equals(TargetFile.SUPER_ROOT)
                    && !new DirectoryInfo(targetFile.AbsolutePath).Exists)
                    return;
                // Folders show no size; their date is the folder's last write time when it exists
                // on disk.
                size = "-";
                type = FOLDER_TYPE;
                
                DirectoryInfo folder = new DirectoryInfo(targetFile.AbsolutePath);
                if (folder.Exists)
                    date = folder.LastWriteTime.ToString();
                else
                    date = "-";
            }
            else
            {
                // Hide files that do not exist if necessary
                if(!showDeleted && !new FileInfo(targetFile.AbsolutePath).Exists)
                    return;
                
                type = targetFile.Extension;

                FileInfo file = new FileInfo(targetFile.AbsolutePath);
                // A deleted file that is still shown has no FileInfo data, so size and date fall
                // back to "-".
                if (file.Exists)
                {
                    size = file.Length.ToString();
                    date = file.LastWriteTime.ToString();
                }
                else
                {
                    size = "-";
                    date = "-";
                }
            }

            if(targetFile.IsDirectory) 
            {
                if(targetFile.GetAllChildrenAsList(_currentFileTypes).Count > 0)
                {
                    // The super root itself gets no row, but its matching children are still
                    // listed.
                    if(!targetFile.AbsolutePath.Equals(TargetFile.SUPER_ROOT))  
                    {
                        ListViewItem item = new ListViewItem(new String[] {name, size, type, date});
                        item.Tag = targetFile;
                        _targetFileListView.Items.Add(item);
                    }
                    // Recursion happens after the folder's own row is added, giving a pre-order
                    // listing.
                    for (int i = 0; i < targetFile.Children.Count; i++)
                    {
                        AddNewRowToTargetFileListView((TargetFile)targetFile.Children[i], showDeleted);
                    }
                }
            }
            else if (_currentFileTypes.Contains(targetFile.Extension))
            {
                ListViewItem item = new ListViewItem(new String[] {name, size, type, date});
                item.Tag = targetFile;
                _targetFileListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Replaces the file list with the selected folder's matching contents at every depth, read
        /// through the node's Tag. _currentTargetFiles is not touched here.
        /// </summary>
        private void _folderTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode selectedNode = _folderTreeView.SelectedNode;

            Cursor.Current = Cursors.WaitCursor;

            _targetFileListView.Items.Clear();
            AddNewRowToTargetFileListView((TargetFile)selectedNode.Tag, _showDeletedFilesCheckBox.Checked);

            Cursor.Current = Cursors.Default;
            UpdateControlStates();
        }

        /// <summary>
        /// Any selection change leaves _currentTargetFiles as an empty, non-null list. The selected
        /// items are copied in only when the list view loses focus, in the Leave handler below.
        /// </summary>
        private void _targetFileListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            _currentTargetFiles = new ArrayList();
            UpdateControlStates();
        }

        /// <summary>
        /// Copies the TargetFile Tags of all selected rows into _currentTargetFiles. This is where
        /// the file selection used by Show, Adjust and the no-data report is taken from.
        /// </summary>
        private void _targetFileListView_Leave(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            _currentTargetFiles = new ArrayList();
            for (int i = 0; i < _targetFileListView.SelectedItems.Count; i++)
            {
                _currentTargetFiles.Add(_targetFileListView.SelectedItems[i].Tag);
            }
            UpdateControlStates();
            Cursor.Current = Cursors.Default;
        }

        #endregion

        #region Methods for Selecting Visualizer Type

        /// <summary>
        /// Combo index i matches _visualizerList[i]; _visualizersComboBox_SelectedIndexChanged
        /// relies on this to look up the chosen plugin.
        /// </summary>
        private void BuildVisualizerList()
        {
            _visualizerList = PluginManager.Instance.GetVisualizers();
            for (int i = 0; i < _visualizerList.Count; i++)
            {
                IVisualizer visualizer = (IVisualizer) _visualizerList[i];
                _visualizersComboBox.Items.Add(visualizer.Name);
            }
        }

        #endregion

        #region Methods for Selecting Data Types

        /// <summary>
        /// Ascending sorting orders rows by metrics name, so row positions differ from insertion
        /// order. Selected types are therefore read from item Tags rather than indexes.
        /// </summary>
        public void InitializeMetricsListView()
        {
            _metricsListView.View = View.Details;
            _metricsListView.AllowColumnReorder = true;
            _metricsListView.FullRowSelect = true;
            _metricsListView.GridLines = true;
            _metricsListView.Sorting = SortOrder.Ascending;
            _metricsListView.Columns.Add(METRICS_NAME, 148, HorizontalAlignment.Left);
            _metricsListView.Columns.Add(METRICS_TARGET_TYPE, 198, HorizontalAlignment.Left);
        }

        /// <summary>
        /// Saves the outgoing visualizer's parameters before _currentVisualizer is replaced;
        /// otherwise they would be stored under the new visualizer's name. The list entry is cast
        /// to VisualizerPanel, so every visualizer plugin must be one. The pickers are set before
        /// the metrics list is rebuilt because GetTargetTypes queries with the picker range.
        /// </summary>
        private void _visualizersComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SaveVisualizerParameters();

            VisualizerPanel visualizerPanel = (VisualizerPanel)_visualizerList[_visualizersComboBox.SelectedIndex];
            _currentVisualizer = visualizerPanel;
            // Parameters are loaded twice, once for the pickers and once for the grid.
            UpdateDateTimePickers(_dataManager.LoadVisualizationParameters(_currentVisualizer.Name));
            UpdateVisualizerParamDataGrid(_dataManager.LoadVisualizationParameters(_currentVisualizer.Name));

            // Build metrics list that the visualizer can draw
            UpdateMetricsListView(visualizerPanel.GetSupportedTypes(), true);

            UpdateControlStates();
        }

        /// <summary>
        /// Has two modes. With visualizerChanged true it rebuilds every row and clears the metrics
        /// selection. With false it only rewrites the extensions column of existing rows whose name
        /// matches, keeping the selection. In both modes the extensions come from a database query
        /// over the current picker range.
        /// </summary>
        private void UpdateMetricsListView(ICollection dataTypes, bool visualizerChanged)
        {
            Cursor.Current = Cursors.WaitCursor;
            if(visualizerChanged)
            {
                // Clear old list
                _metricsListView.Items.Clear();
                // With the selection cleared, Show and Adjust stay disabled until metrics are
                // chosen again.
                _currentMetricDataTypes = null;
            }

            // Add new rows
            foreach (MetricsDataType dataType in dataTypes)
            {
                // Obtain a collection of file extentions that this data
                // type is mapped to.
                ArrayList fileTypes = GetTargetTypes(dataType);
                // Joins the extensions with ", ": [".cs", ".java"] gives ".cs, .java", a single
                // entry has no separator, and an empty list gives "".
                String fileTypesString = "";
                for(int j=0; j < fileTypes.Count; j++)
                {
                    if(j < fileTypes.Count - 1)
                        fileTypesString = fileTypesString +
                            fileTypes[j].ToString() + ", ";
                    else
                        fileTypesString += fileTypes[j].ToString();
                }

                if(visualizerChanged)
                {
                    String[] row = new String[2];
                    row[0] = dataType.MetricsName;
                    row[1] = fileTypesString;

                    ListViewItem item = new ListViewItem(row);
                    item.Tag = dataType;
                    _metricsListView.Items.Add(item);
                }
                else
                {
                    // Just update the Target Type (Extentions)
                    for(int i=0; i < _metricsListView.Items.Count; i++)
                    {
                        // Rows are matched by metrics name; rows whose name is not in dataTypes
                        // keep their old extensions text.
                        if(_metricsListView.Items[i].SubItems[0].Text.Equals(dataType.MetricsName))
                            _metricsListView.Items[i].SubItems[1].Text = fileTypesString;
                    }
                }
            }
            Cursor.Current = Cursors.Default;
            UpdateControlStates();
        }

        /// <summary>
        /// Captures the selected metrics types from the item Tags on mouse-up, then refreshes the
        /// report of files lacking data.
        /// </summary>
        private void _metricsListView_MouseUp(object sender, MouseEventArgs e)
        {
            _currentMetricDataTypes = new ArrayList();
            for (int i = 0; i < _metricsListView.SelectedItems.Count; i++)
            {
                _currentMetricDataTypes.Add(_metricsListView.SelectedItems[i].Tag);
            }
            UpdateNoMetricsDataTextBox();

            UpdateControlStates();
        }

        /// <summary>
        /// Asks which extensions have data for this type within the current picker range, using the
        /// shared connection. The result is cast to ArrayList.
        /// </summary>
        private ArrayList GetTargetTypes(MetricsDataType dataType)
        {
            return (ArrayList)_dataManager.GetSupportedExtensions(getStartDateTime(), getEndDateTime(), dataType, this._dbConn);
        }
        #endregion

        #region Show Visualizer Methods

        /// <summary>
        /// Parameters are saved first so the stored values match what is on screen when the
        /// visualizer is shown. Show is called only when a visualizer, at least one file and at
        /// least one metrics type are selected. The visualizer object is itself the panel control
        /// that replaces the previous one in the display area.
        /// </summary>
        private void _showButton_Click(object sender, EventArgs e)
        {
            SaveVisualizerParameters();

            if(_currentVisualizer != null && _currentTargetFiles != null
                && _currentTargetFiles.Count > 0 && _currentMetricDataTypes != null
                && _currentMetricDataTypes.Count > 0)
            {
                _currentVisualizer.Show(_dataManager, _currentTargetFiles, _currentMetricDataTypes);
                _visualizerAreaPanel.Controls.Clear();
                _visualizerAreaPanel.Controls.Add((VisualizerPanel)_currentVisualizer);
            }
        }

        /// <summary>
        /// Opens the visualizer's configuration form without blocking this window. The button is
        /// enabled only when HasConfigurationDialog returns true.
        /// </summary>
        private void _configureButton_Click(object sender, EventArgs e)
        {
            if(_currentVisualizer != null)
            {
                VisualizerConfigurationForm vcf = 
                    new VisualizerConfigurationForm(_currentVisualizer, _dataManager);
                vcf.Show();
            }
        }

        #endregion

        #region Methods for visualization parameters
        /// <summary>
        /// Creates a one-table DataSet with Property and Value columns and binds the grid to it.
        /// The table style is added after the binding, and indexing GridColumnStyles 0 and 1 relies
        /// on the style having picked up the bound table's two columns.
        /// </summary>
        public void InitializeVisualizerParamDataGrid()
        {
            _visualizerParamDataSet = new System.Data.DataSet("dataSet");
            System.Data.DataTable vpTable = new System.Data.DataTable(PARAM_TABLE);

            System.Data.DataColumn propertyColumn = new System.Data.DataColumn(PARAM_PROPERTY);
            System.Data.DataColumn valueColumn = new System.Data.DataColumn(PARAM_VALUE);

            vpTable.Columns.Add(propertyColumn);
            vpTable.Columns.Add(valueColumn);

            _visualizerParamDataSet.Tables.Add(vpTable);

            _visualizerParamDataGrid.SetDataBinding(_visualizerParamDataSet, PARAM_TABLE);
            DataGridTableStyle tableStyle = new DataGridTableStyle();
            tableStyle.MappingName = PARAM_TABLE;
            tableStyle.RowHeadersVisible = false;
            _visualizerParamDataGrid.TableStyles.Add(tableStyle);
            _visualizerParamDataGrid.TableStyles[PARAM_TABLE].GridColumnStyles[0].Width = 208;
            _visualizerParamDataGrid.TableStyles[PARAM_TABLE].GridColumnStyles[1].Width = 208;
        }

        /// <summary>
        /// Replaces all grid rows with one row per parameter key, storing the key's string form and
        /// the value GetParameter returns for it.
        /// </summary>
        private void UpdateVisualizerParamDataGrid(VisualizationParameters vp)
        {
            _visualizerParamDataSet.Tables[PARAM_TABLE].Rows.Clear();
            foreach(object o in vp.GetParameterKeys())
            {
                System.Data.DataRow vpRow = _visualizerParamDataSet.Tables[PARAM_TABLE].NewRow();
                vpRow[PARAM_PROPERTY] = o.ToString();
                vpRow[PARAM_VALUE] = vp.GetParameter(o.ToString());
                _visualizerParamDataSet.Tables[PARAM_TABLE].Rows.Add(vpRow);
            }
        }

        /// <summary>
        /// Each date picker and its time picker receive the same DateTime; getStartDateTime and
        /// getEndDateTime later take the date part from one and the time part from the other.
        /// </summary>
        private void UpdateDateTimePickers(VisualizationParameters vp)
        {
            _startDateDateTimePicker.Value = vp.StartDate;
            _startTimeDateTimePicker.Value = vp.StartDate;
            _endDateDateTimePicker.Value = vp.EndDate;
            _endTimeDateTimePicker.Value = vp.EndDate;
        }

        /// <summary>
        /// Builds a fresh VisualizationParameters owned by the current visualizer from the pickers
        /// and every grid row whose Property is not blank after trimming. An empty cell's ToString
        /// gives "", so such rows are skipped. Nothing is saved when no visualizer is selected.
        /// </summary>
        private void SaveVisualizerParameters()
        {
            if(_currentVisualizer == null)
                return;

            VisualizationParameters vp = new VisualizationParameters();
            vp.Owner = _currentVisualizer.Name;
            vp.StartDate = this.getStartDateTime();
            vp.EndDate = this.getEndDateTime();
            for (int i = 0; i < _visualizerParamDataSet.Tables[PARAM_TABLE].Rows.Count; i++)
            {
                if (_visualizerParamDataSet.Tables[PARAM_TABLE].Rows[i][PARAM_PROPERTY].ToString() != null && 
                    _visualizerParamDataSet.Tables[PARAM_TABLE].Rows[i][PARAM_PROPERTY].ToString().Trim().Length > 0)
                {
                    vp.SetParameter(_visualizerParamDataSet.Tables[PARAM_TABLE].Rows[i][PARAM_PROPERTY].ToString(),
                        _visualizerParamDataSet.Tables[PARAM_TABLE].Rows[i][PARAM_VALUE].ToString());
                }
            }
            _dataManager.SaveVisualizationParameters(vp);
        }

        private DateTime getStartDateTime()
        {
            // Takes the year, month and day from the date picker and the hour, minute, second and
            // seven-digit fraction from the time picker, then parses the result. Parts are not
            // zero-padded, so minute 7 appears as ":7".
            String startDateTime = this._startDateDateTimePicker.Value.Year + "/" + _startDateDateTimePicker.Value.Month + "/" + _startDateDateTimePicker.Value.Day + " " + _startTimeDateTimePicker.Value.Hour+ ":"+ _startTimeDateTimePicker.Value.Minute + ":" + _startTimeDateTimePicker.Value.Second + "." + _startTimeDateTimePicker.Value.ToString("fffffff");
            return DateTime.Parse(startDateTime);
        }
        
        /// <summary>
        /// Writes the same value to both pickers, so the date and time parts stay consistent with
        /// what getStartDateTime recombines.
        /// </summary>
        private void setStartDateTime(DateTime time)
        {
            this._startDateDateTimePicker.Value = time;
            this._startTimeDateTimePicker.Value = time;
        }


        private DateTime getEndDateTime()
        {
            // Mirrors getStartDateTime for the end pickers.
            String endDateTime = this._endDateDateTimePicker.Value.Year + "/" + _endDateDateTimePicker.Value.Month + "/" + _endDateDateTimePicker.Value.Day + " " + _endTimeDateTimePicker.Value.Hour+ ":"+ _endTimeDateTimePicker.Value.Minute + ":" + _endTimeDateTimePicker.Value.Second+ "." + _endTimeDateTimePicker.Value.ToString("fffffff");
            return DateTime.Parse(endDateTime);
        }

        private void setEndDateTime(DateTime time)
        {
            this._endDateDateTimePicker.Value = time;
            this._endTimeDateTimePicker.Value = time;
        }

        /// <summary>
        /// For each selected metrics type, queries every selected file over the picker range and
        /// lists the files with no data, by last path segment, as "Type: a, b" followed by a blank
        /// line. It returns early, leaving the previous text, when either selection is null. Two
        /// types and three files make six queries.
        /// </summary>
        private void UpdateNoMetricsDataTextBox()
        {
            if (_currentTargetFiles == null)
                return;
            if (_currentMetricDataTypes == null)
                return;
            _noMetricsDataTextBox.Clear();

            Cursor.Current = Cursors.WaitCursor;
            for (int i = 0; i < _currentMetricDataTypes.Count; i++)
            {
                ArrayList noDataList = new ArrayList();
                MetricsDataType dataType = (MetricsDataType)_currentMetricDataTypes[i];
                for (int j = 0; j < _currentTargetFiles.Count; j++)
                {
                    TargetFile t = (TargetFile)_currentTargetFiles[j];
                    ICollection data = _dataManager.Get(getStartDateTime(), getEndDateTime(), t.AbsolutePath, dataType, this._dbConn);
                    if (data == null || data.Count == 0)
                    {
                        String name = t.AbsolutePath;
                        String[] nameSplit = t.AbsolutePath.Split('\\', '/');
                        if (nameSplit.Length > 0)
                            name = nameSplit[nameSplit.Length - 1];
                        noDataList.Add(name);
                    }
                }
                if (noDataList.Count > 0)
                {
                    _noMetricsDataTextBox.AppendText(dataType.MetricsName + ": ");
                    for (int j = 0; j < noDataList.Count; j++)
                    {
                        _noMetricsDataTextBox.AppendText(noDataList[j].ToString());
                        if (j != noDataList.Count - 1)
                            _noMetricsDataTextBox.AppendText(", ");
                    }
                    _noMetricsDataTextBox.AppendText("\n\n");
                }
            }
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Adjusts only when some file and type pair lacks data in the range. If start equals end,
        /// the range is a single instant and both ends move to the nearest run date; otherwise
        /// start moves earlier and end moves later. The extensions column is then refreshed without
        /// clearing the selection, and the no-data report is always recomputed.
        /// </summary>
        private void _adjustDateRangeButton_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            if (this.checkForAdjustment())
            {
                if (getStartDateTime().Equals(getEndDateTime()))
                {
                    this.adjustSnapShotDate();
                }
                else
                {
                    this.adjustStartDate();
                    this.adjustEndDate();
                }

                UpdateMetricsListView(_currentVisualizer.GetSupportedTypes(), false);
            }

            Cursor.Current = Cursors.Default;

            UpdateNoMetricsDataTextBox();
        }


        /// <summary>
        /// Returns true if any selected file and metrics type pair has null or empty data over the
        /// picker range. All pairs are queried, with no early exit. It relies on both selections
        /// being non-null, which is part of the Adjust button's enabling condition.
        /// </summary>
        private Boolean checkForAdjustment()
        {
            Boolean adjust = false;
            for (int i = 0; i < _currentTargetFiles.Count; i++)
            {
                TargetFile file = (TargetFile)_currentTargetFiles[i];
                for (int j = 0; j < _currentMetricDataTypes.Count; j++)
                {
                    MetricsDataType dataType = (MetricsDataType)_currentMetricDataTypes[j];
                    ICollection data = _dataManager.Get(getStartDateTime(), getEndDateTime(), file.AbsolutePath, dataType, this._dbConn);
                    if (data == null || data.Count == 0)
                    {
                        adjust = true;
                    }
                }
            }

            return adjust;
        }

        /// <summary>
        /// Gathers, for every pair, the run dates returned by the before and after lookups around
        /// the start time. It then picks the one with the smallest absolute tick distance from the
        /// start; ties keep the first found. For a start of 12:00 with candidates 10:00 and 13:00,
        /// the distances are 2h and 1h, so 13:00 wins. If nothing is found, both ends are set to
        /// the unchanged start.
        /// </summary>
        private void adjustSnapShotDate()
        {
            // first we get a list of all runDates for all target file and runType
            ArrayList dates = new ArrayList();
            for (int i = 0; i < _currentTargetFiles.Count; i++)
            {
                TargetFile file = (TargetFile)_currentTargetFiles[i];
                for (int j = 0; j < _currentMetricDataTypes.Count; j++)
                {
                    MetricsDataType dataType = (MetricsDataType)_currentMetricDataTypes[j];
                    MetricsData mData = _dataManager.FindFirstMetricsDataBeforeDate(getStartDateTime(), file.AbsolutePath, dataType, this._dbConn);
                    if (mData != null)
                        dates.Add(mData.RunDate);
                    mData = _dataManager.FindFirstMetricsDataAfterDate(getStartDateTime(), file.AbsolutePath, dataType, this._dbConn);
                    if (mData != null)
                        dates.Add(mData.RunDate);
                }
            }


            DateTime startDateTime = getStartDateTime();
            DateTime closestDate = startDateTime;
            // -1 marks that no candidate has been seen yet; real distances are never negative
            // because of Math.Abs.
            long min = -1;
            for (int i = 0; i < dates.Count; i++)
            {
                DateTime aDate = (DateTime)dates[i];
                long diff = Math.Abs(startDateTime.Ticks - aDate.Ticks);
                if (min == -1)
                {
                    min = diff;
                    closestDate = aDate;
                }
                else if (diff < min)
                {
                    min = diff;
                    closestDate = aDate;
                }
            }

            setStartDateTime(closestDate);
            setEndDateTime(closestDate);
        }
        /// <summary>
        /// Each lookup uses the running startD, so the start can step back repeatedly. For example,
        /// with a start of 12:00, pair A yields 11:00, and pair B, searched before 11:00, may then
        /// yield 09:00. A date is taken only if it is not later than the current start.
        /// </summary>
        private void adjustStartDate()
        {
            DateTime startD = getStartDateTime();
            for (int i = 0; i < _currentTargetFiles.Count; i++)
            {
                TargetFile file = (TargetFile)_currentTargetFiles[i];
                for (int j = 0; j < _currentMetricDataTypes.Count; j++)
                {
                    MetricsDataType dataType = (MetricsDataType)_currentMetricDataTypes[j];
                    MetricsData mData = _dataManager.FindFirstMetricsDataBeforeDate(startD, file.AbsolutePath, dataType, this._dbConn);
                    if (mData != null)
                    {
                        if (mData.RunDate <= startD)
                        {
                            startD = mData.RunDate;
                        }
                    }
                }
            }
            setStartDateTime(startD);
        }
        /// <summary>
        /// Mirrors adjustStartDate forward in time: each lookup starts from the running endD, which
        /// only moves to run dates at or after it.
        /// </summary>
        private void adjustEndDate()
        {
            DateTime endD = getEndDateTime();
            for (int i = 0; i < _currentTargetFiles.Count; i++)
            {
                TargetFile file = (TargetFile)_currentTargetFiles[i];
                for (int j = 0; j < _currentMetricDataTypes.Count; j++)
                {
                    MetricsDataType dataType = (MetricsDataType)_currentMetricDataTypes[j];
                    MetricsData mData = _dataManager.FindFirstMetricsDataAfterDate(endD, file.AbsolutePath, dataType, this._dbConn);
                    if (mData != null)
                    {
                        if (mData.RunDate >= endD)
                        {
                            endD = mData.RunDate;
                        }
                    }
                }
            }
            setEndDateTime(endD);
        }


        /// <summary>
        /// Leaving any date or time picker refreshes the extensions column for the new range,
        /// keeping the metrics selection, and recomputes the no-data report. This happens only once
        /// a visualizer is chosen.
        /// </summary>
        private void _startDateDateTimePicker_Leave(object sender, EventArgs e)
        {
            if (this._currentVisualizer != null)
            {
                UpdateMetricsListView(_currentVisualizer.GetSupportedTypes(), false);
                this.UpdateNoMetricsDataTextBox();
            }
        }

        /// <summary>
        /// Same refresh as the start date picker, triggered by the start time.
        /// </summary>
        private void _startTimeDateTimePicker_Leave(object sender, EventArgs e)
        {
            if (this._currentVisualizer != null)
            {
                UpdateMetricsListView(_currentVisualizer.GetSupportedTypes(), false);
                this.UpdateNoMetricsDataTextBox();
            }
        }

        /// <summary>
        /// Same refresh, triggered by the end date.
        /// </summary>
        private void _endDateDateTimePicker_Leave(object sender, EventArgs e)
        {
            if (this._currentVisualizer != null)
            {
                UpdateMetricsListView(_currentVisualizer.GetSupportedTypes(), false);
                this.UpdateNoMetricsDataTextBox();
            }
        }

        /// <summary>
        /// Same refresh, triggered by the end time.
        /// </summary>
        private void _endTimeDateTimePicker_Leave(object sender, EventArgs e)
        {
            if (this._currentVisualizer != null)
            {
                UpdateMetricsListView(_currentVisualizer.GetSupportedTypes(), false);
                this.UpdateNoMetricsDataTextBox();
            }
        }

        #endregion

        #region Update ControlStates
        /// <summary>
        /// The pickers and the parameter grid are enabled exactly when a visualizer is selected;
        /// the Advanced button additionally needs that visualizer to report a configuration dialog.
        /// </summary>
        private void UpdateControlStates()
        {
            // Update Date/Time Pickers and Params DataGrid
            if (_currentVisualizer != null)
            {
                _startDateDateTimePicker.Enabled = true;
                _startTimeDateTimePicker.Enabled = true;
                _endDateDateTimePicker.Enabled = true;
                _endTimeDateTimePicker.Enabled = true;

                _visualizerParamDataGrid.Enabled = true;

                if (_currentVisualizer.HasConfigurationDialog())
                {
                    _advancedParamButton.Enabled = true;
                }
                else
                {
                    _advancedParamButton.Enabled = false;
                }
            }
            else
            {
                _startDateDateTimePicker.Enabled = false;
                _startTimeDateTimePicker.Enabled = false;
                _endDateDateTimePicker.Enabled = false;
                _endTimeDateTimePicker.Enabled = false;

                _visualizerParamDataGrid.Enabled = false;
                _advancedParamButton.Enabled = false;
            }

            // Show and Adjust need a visualizer, a non-null file list and at least one metrics
            // type. The file list may still be empty here; _showButton_Click checks its count
            // before showing.
            if (_currentVisualizer != null && _currentTargetFiles != null
                && _currentMetricDataTypes != null && _currentMetricDataTypes.Count > 0)
            {
                _showButton.Enabled = true;
                _adjustDateRangeButton.Enabled = true;
            }
            else
            {
                _showButton.Enabled = false;
                _adjustDateRangeButton.Enabled = false;
            }
        }
        #endregion
    }
}
