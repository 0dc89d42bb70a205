/*
 * Tests the Advanced dialog for the RAWDataTableVisualizer, reached from an analysis window opened
 * with Place.OpenAnalysisWindow. Saved parameters are loaded into the dialog, edited through its
 * private controls, and read back from the DataManager after OK or Cancel.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using jp.ac.vallano.pepm.engine.ui;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;
using jp.ac.vallano.pepm.visualization;
using Xunit;

namespace jp.ac.vallano.pepm.tests
{
	public class VisualizerConfigurationTests
	{
		// The analysis window's Advanced... button, enabled for a visualizer that has a configuration dialog.
		private static VisualizerConfigurationForm Advanced(AnalysisWindow window)
		{
			// The button is enabled by hand before the click, so the dialog opens whatever the
			// button's state was when the window opened.
			Button advanced = (Button)Place.Get(window, "_advancedParamButton");
			advanced.Enabled = true;
			advanced.PerformClick();
			// Last picks the most recently opened dialog if an earlier one is still open.
			return Application.OpenForms.OfType<VisualizerConfigurationForm>().Last();
		}

		[Fact]
		public void OkSavesTheDateRangeAndPropertiesAndCancelDoesNot()
		{
			Place.Enter();
			DataManager dataManager = new DataManager();
			IVisualizer visualizer = PluginManager.Instance.GetVisualizers().Cast<IVisualizer>().Single(v => v.Name == "RAWDataTableVisualizer");
			VisualizationParameters parameters = new VisualizationParameters();
			parameters.Owner = visualizer.Name;
			// The times have milliseconds, so the check below shows that they survive both saving
			// and editing in the dialog.
			parameters.StartDate = new DateTime(2006, 5, 1, 8, 0, 0, 250);
			parameters.EndDate = new DateTime(2006, 5, 25, 17, 30, 0, 125);
			parameters.SetParameter("Columns", "5");
			dataManager.SaveVisualizationParameters(parameters);

			AnalysisWindow window = Place.OpenAnalysisWindow(dataManager);

			VisualizerConfigurationForm form = Advanced(window);
			DataTable properties = ((DataSet)Place.Get(form, "_propertyDataSet")).Tables[0];
			// The stored parameter appears as a name/value row in the dialog's property table.
			Assert.Equal("Columns=5", string.Join(";", properties.Rows.Cast<DataRow>().Select(r => r[0] + "=" + r[1])));
			((DateTimePicker)Place.Get(form, "_endDateDateTimePicker")).Value = new DateTime(2006, 6, 1);
			properties.Rows.Add("Title", "Sizes");
			((Button)Place.Get(form, "_okButton")).PerformClick();

			VisualizationParameters saved = dataManager.LoadVisualizationParameters(visualizer.Name);
			Assert.Equal(parameters.StartDate, saved.StartDate);
			// Only the date was taken from the picker, which was set to midnight on 1 June; the
			// time 17:30:00.125 was kept from the earlier end date.
			Assert.Equal(new DateTime(2006, 6, 1, 17, 30, 0, 125), saved.EndDate);
			Assert.Equal("5", saved.GetParameter("Columns"));
			Assert.Equal("Sizes", saved.GetParameter("Title"));

			form = Advanced(window);
			((DateTimePicker)Place.Get(form, "_startDateDateTimePicker")).Value = new DateTime(2006, 1, 1);
			((Button)Place.Get(form, "_cancelButton")).PerformClick();
			// Cancel discards the new start date, so the stored one is still the original.
			Assert.Equal(parameters.StartDate, dataManager.LoadVisualizationParameters(visualizer.Name).StartDate);
			window.Dispose();
		}
	}
}
