/*
 * Drives AnalysisWindow through its private fields and handlers by reflection, against a real
 * database made fresh for each window. Open builds a watched folder, records FileSize runs for two
 * of its files, saves a date range for RAWDataTableVisualizer and then chooses the .c and .h files
 * and the FileSize metric, as a user would. The tests check the rows that Show lists, that a
 * second visualizer replaces the first, and where the Adjust button moves the range. Each call to
 * Open disposes the window opened before it, and Dispose closes the last one.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using jp.ac.vallano.pepm.engine;
using jp.ac.vallano.pepm.engine.ui;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.visualization;
using Xunit;

namespace jp.ac.vallano.pepm.tests
{
	public class AnalysisTests : IDisposable
	{
		/// <summary>
		/// The milliseconds on T1 and T2 (125 and 5) make the equality checks below fail if a date
		/// loses sub-second precision on its way through the database or the saved parameters.
		/// </summary>
		private static readonly DateTime T1 = new DateTime(2006, 5, 1, 10, 0, 0, 125);
		private static readonly DateTime T2 = new DateTime(2006, 5, 2, 10, 0, 0, 5);
		private static readonly DateTime T3 = new DateTime(2006, 5, 3, 10, 0, 0);

		private string _dir;
		private DataManager _dataManager;
		private AnalysisWindow _window;

		// An analysis window left open is finalized at the test run's end, where it would save and close its connection.
		public void Dispose()
		{
			_window.Dispose();
		}

		// A watched folder whose a.c was measured at T1 and T2 and b.h at T3, and the window's range saved as [start, end].
		private AnalysisWindow Open(DateTime start, DateTime end)
		{
			// A single test may call Open several times, so the window from an earlier call is
			// disposed before a new one is built.
			if (_window != null)
			{
				_window.Dispose();
			}
			// Place.Enter gives every Open a new working directory and an empty database, so no
			// runs carry over from an earlier call.
			Place.Enter();
			// c.java exists on disk but is never measured, and the file type filter below must
			// keep it out of the list.
			_dir = Place.Folder("proj", "a.c", "b.h", "c.java");
			SuperRootManager.Instance.AddSubTree(_dir, true, DateTime.Now);
			_dataManager = new DataManager();
			Place.Measure(_dataManager, Path.Combine(_dir, "a.c"), T1, "1", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			Place.Measure(_dataManager, Path.Combine(_dir, "a.c"), T2, "2", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			Place.Measure(_dataManager, Path.Combine(_dir, "b.h"), T3, "3", MetricsDataType.TYPE_INTEGER_FILE_SIZE);
			VisualizationParameters range = new VisualizationParameters();
			range.Owner = "RAWDataTableVisualizer";
			range.StartDate = start;
			range.EndDate = end;
			_dataManager.SaveVisualizationParameters(range);

			AnalysisWindow window = _window = Place.OpenAnalysisWindow(_dataManager);
			ComboBox types = (ComboBox)Place.Get(window, "_fileTypesComboBox");
			types.Text = "c, .h";
			// The handler is called directly with Return, as if the user pressed it in the box;
			// "c, .h" leaves only a.c and b.h next to the folder in the file list.
			Place.Call(window, "_fileTypesComboBox_KeyDown", types, new KeyEventArgs(Keys.Return));
			TreeView tree = (TreeView)Place.Get(window, "_folderTreeView");
			// This selects the first child of the tree's first root node; the assertion below
			// shows that this node lists proj and its two matching files.
			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			ListView files = (ListView)Place.Get(window, "_targetFileListView");
			Assert.Equal(new[] { "proj", "a.c", "b.h" }, files.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
			files.Items[1].Selected = files.Items[2].Selected = true;
			// The Leave handler is called directly because selecting items in code moves no focus,
			// and the window picks up the selected files only in that handler.
			Place.Call(window, "_targetFileListView_Leave", files, EventArgs.Empty);
			ChooseFileSize(window);
			return window;
		}

		private static void ChooseFileSize(AnalysisWindow window)
		{
			ListView metrics = (ListView)Place.Get(window, "_metricsListView");
			metrics.Items.Cast<ListViewItem>().Single(i => i.Text == "FileSize").Selected = true;
			// The MouseUp handler is called directly with a left click at 0,0, since the chosen
			// metric is read only there.
			Place.Call(window, "_metricsListView_MouseUp", metrics, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
		}

		private static string Text(AnalysisWindow window, string control)
		{
			return ((Control)Place.Get(window, control)).Text;
		}

		private static DateTime[] Range(AnalysisWindow window)
		{
			// The start and end shown in the window are read through its private getters, not from
			// the saved parameters.
			return new[] { (DateTime)Place.Call(window, "getStartDateTime"), (DateTime)Place.Call(window, "getEndDateTime") };
		}

		[Fact]
		public void ShowListsTheRunsOfTheChosenFilesInTheSavedRange()
		{
			AnalysisWindow window = Open(T1, T2);
			// Within [T1, T2] only a.c has FileSize data, so the metric's second column lists only
			// ".c", and b.h is named in the box for files without data.
			Assert.Equal(".c", ((ListView)Place.Get(window, "_metricsListView")).Items.Cast<ListViewItem>().Single(i => i.Text == "FileSize").SubItems[1].Text);
			Assert.Equal("FileSize: b.h", Text(window, "_noMetricsDataTextBox").Trim());

			((Button)Place.Get(window, "_showButton")).PerformClick();

			VisualizerPanel panel = ((Panel)Place.Get(window, "_visualizerAreaPanel")).Controls.OfType<VisualizerPanel>().Single();
			ListView rows = panel.Controls.OfType<ListView>().Single();
			string file = Path.Combine(_dir, "a.c");
			// Each row holds the file name, the value, the run date, the actual time (one second
			// after the run, as Place.Measure sets it) and the full path; sorting the rows makes
			// the check independent of display order.
			Assert.Equal(new[]
			{
				string.Join("|", "a.c", "1", T1.ToString(), T1.AddSeconds(1).ToString(), file),
				string.Join("|", "a.c", "2", T2.ToString(), T2.AddSeconds(1).ToString(), file)
			}, rows.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).OrderBy(r => r).ToArray());
			// Show wrote the window's range back to the visualizer's parameters, milliseconds
			// included.
			Assert.Equal(new[] { T1, T2 }, new[] { _dataManager.LoadVisualizationParameters("RAWDataTableVisualizer").StartDate, _dataManager.LoadVisualizationParameters("RAWDataTableVisualizer").EndDate });

			// another visualizer chosen and shown takes the place of the first
			VisualizerPanel second = (VisualizerPanel)PluginManager.Instance.GetVisualizers()[0];
			((System.Collections.ArrayList)Place.Get(window, "_visualizerList")).Add(second);
			ComboBox visualizers = (ComboBox)Place.Get(window, "_visualizersComboBox");
			visualizers.Items.Add("Second");
			visualizers.SelectedIndex = 1;
			ChooseFileSize(window);
			((Button)Place.Get(window, "_showButton")).PerformClick();
			// Exactly one VisualizerPanel remains in the area, and it is the second one, so the
			// first was removed and not merely covered.
			Assert.Same(second, ((Panel)Place.Get(window, "_visualizerAreaPanel")).Controls.OfType<VisualizerPanel>().Single());
		}

		[Fact]
		public void AdjustMovesTheRangeToTheNearestRunsOfTheChosenFiles()
		{
			// With start and end both five hours after T2, Adjust sets both to T2, a.c's last run
			// before that point, and b.h stays listed without data.
			AnalysisWindow window = Open(T2.AddHours(5), T2.AddHours(5));
			((Button)Place.Get(window, "_adjustDateRangeButton")).PerformClick();
			Assert.Equal(new[] { T2, T2 }, Range(window));
			Assert.Equal("FileSize: b.h", Text(window, "_noMetricsDataTextBox").Trim());

			// A range lying strictly between T1 and T2 is widened to T1 and T3; since that takes
			// in b.h's run, the no-data box ends up empty.
			window = Open(T1.AddHours(1), T2.AddHours(-1));
			((Button)Place.Get(window, "_adjustDateRangeButton")).PerformClick();
			Assert.Equal(new[] { T1, T3 }, Range(window));
			Assert.Equal("", Text(window, "_noMetricsDataTextBox").Trim());

			// A range that already takes in every run from T1 to T3 is left exactly as it was
			// saved.
			window = Open(T1.AddHours(-1), T3.AddHours(1));
			((Button)Place.Get(window, "_adjustDateRangeButton")).PerformClick();
			Assert.Equal(new[] { T1.AddHours(-1), T3.AddHours(1) }, Range(window));
		}
	}
}
