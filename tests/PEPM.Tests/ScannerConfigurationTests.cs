/*
 * Drives the scanner configuration window for FileSizeScanner through its private controls and
 * handlers, which are reached with Place.Get and Place.Call. The test checks that OK writes the
 * edited values into the stored ScannerParameters, with times rounded to five minutes, and that
 * Cancel leaves them unchanged.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using jp.ac.vallano.pepm.engine.ui;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.scan;
using Xunit;

namespace jp.ac.vallano.pepm.tests
{
	public class ScannerConfigurationTests
	{
		/// <summary>
		/// Opens the window and selects FileSizeScanner by passing a left click two pixels inside
		/// the first cell of its row to the grid's mouse-up handler; the row index is the scanner's
		/// position in GetScanners(), so it assumes the grid lists scanners in that order.
		/// </summary>
		internal static ScannerConfigurationForm OpenFileSizeScanner(DataManager dataManager)
		{
			ScannerConfigurationForm form = new ScannerConfigurationForm(dataManager, PluginManager.Instance.GetScanners(PluginManager.REAL_TIME_SCANNER));
			form.Show();
			DataGrid grid = (DataGrid)Place.Get(form, "_scannersDataGrid");
			int row = PluginManager.Instance.GetScanners().Cast<IScanner>().ToList().FindIndex(s => s.Name == "FileSizeScanner");
			Rectangle cell = grid.GetCellBounds(row, 0);
			Place.Call(form, "_scannersDataGrid_MouseUp", grid, new MouseEventArgs(MouseButtons.Left, 1, cell.X + 2, cell.Y + 2, 0));
			return form;
		}

		private static Control Control(Form form, string name)
		{
			return (Control)Place.Get(form, name);
		}

		[Fact]
		public void OkSavesTheScannerParametersRoundedToFiveMinutesAndCancelSavesNothing()
		{
			Place.Enter();
			DataManager dataManager = new DataManager();
			IScanner scanner = PluginManager.Instance.GetScanners().Cast<IScanner>().Single(s => s.Name == "FileSizeScanner");
			// Starting from the scanner's default parameters fixes the values the window must
			// show: interval type, 5 minutes and the four default types.
			dataManager.SaveScannerParameters(scanner.DefaultParameters);

			ScannerConfigurationForm form = OpenFileSizeScanner(dataManager);
			Assert.Equal("FileSizeScanner [Timer-Based Scanner]", Control(form, "_paramGroupBox").Text);
			Assert.True(((RadioButton)Control(form, "_intervalRadioButton")).Checked);
			Assert.Equal("5", Control(form, "_intervalComboBox").Text);
			ListBox selected = (ListBox)Control(form, "_selectedTypesListBox");
			Assert.Equal(new[] { ".java", ".c", ".cpp", ".h" }, selected.Items.Cast<string>().ToArray());

			// Index 1 is ".c", which the delete button removes from the selected types.
			selected.SelectedIndex = 1;
			((Button)Control(form, "_deleteButton")).PerformClick();
			// Both values are rounded to five minutes on save: an interval of 12 becomes 10, and
			// 13:08 becomes 13:10, so Hour 13 and Minutes 10.
			Control(form, "_intervalComboBox").Text = "12";
			Control(form, "_timeComboBox").Text = "13:08";
			((RadioButton)Control(form, "_dailyRadioButton")).Checked = true;
			((CheckBox)Control(form, "_validCheckBox")).Checked = false;
			((Button)Control(form, "_okButton")).PerformClick();

			ScannerParameters saved = dataManager.LoadScannerParameters("FileSizeScanner");
			Assert.Equal(10, saved.ScanInterval);
			Assert.Equal(ScannerParameters.TIMED_SCANNER_DAILY_TYPE, saved.TimedScannerType);
			Assert.Equal(13, saved.Hour);
			Assert.Equal(10, saved.Minutes);
			Assert.False(saved.IsValid);
			Assert.Equal(new[] { ".java", ".cpp", ".h" }, saved.TargetTypes.Cast<string>().ToArray());

			form = OpenFileSizeScanner(dataManager);
			Assert.Equal(new[] { ".java", ".cpp", ".h" }, ((ListBox)Control(form, "_selectedTypesListBox")).Items.Cast<string>().ToArray());
			((Button)Control(form, "_addAllButton")).PerformClick();
			Assert.Equal(new[] { ".java", ".c", ".cpp", ".h" }, ((ListBox)Control(form, "_selectedTypesListBox")).Items.Cast<string>().ToArray());
			Control(form, "_timeComboBox").Text = "23:58";
			((Button)Control(form, "_cancelButton")).PerformClick();
			Assert.Equal(13, dataManager.LoadScannerParameters("FileSizeScanner").Hour);

			form = OpenFileSizeScanner(dataManager);
			// 23:58 rounds up to 24:00, which wraps to Hour 0 and Minutes 0.
			Control(form, "_timeComboBox").Text = "23:58";
			((Button)Control(form, "_okButton")).PerformClick();
			saved = dataManager.LoadScannerParameters("FileSizeScanner");
			Assert.Equal(0, saved.Hour);
			Assert.Equal(0, saved.Minutes);
		}
	}
}
