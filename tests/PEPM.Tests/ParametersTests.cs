/*
 * Round-trips scanner and visualization parameters through DataManager's save and load. Every
 * field and custom parameter must come back, and a custom value saved as null comes back as an
 * empty string. Scanner parameters are read from XML files under xml/scanner/, so a hand-written
 * file holding only target types shows which defaults fill the missing fields. Visualization dates
 * must survive to the millisecond even under a culture whose times end with AM/PM.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.manager;
using Xunit;

namespace jp.ac.vallano.pepm.tests
{
	public class ParametersTests
	{
		[Fact]
		public void ScannerParametersKeepTheirCustomParametersAndDefaultWhatIsMissing()
		{
			string dir = Place.Enter();
			DataManager dataManager = new DataManager();
			// An owner that has never saved returns null and not a set of defaults.
			Assert.Null(dataManager.LoadScannerParameters("Nobody"));

			ScannerParameters parameters = new ScannerParameters();
			parameters.Owner = "Custom";
			parameters.ScanInterval = 15;
			parameters.TimedScannerType = ScannerParameters.TIMED_SCANNER_DAILY_TYPE;
			parameters.Hour = 6;
			parameters.Minutes = 30;
			parameters.IsValid = true;
			parameters.TargetTypes = new ArrayList(new[] { ".c", ".h" });
			parameters.SetParameter("Depth", "3");
			// A null custom value is still saved under its key and comes back as an empty string,
			// as the assertion below checks.
			parameters.SetParameter("Note", null);
			dataManager.SaveScannerParameters(parameters);
			ScannerParameters loaded = dataManager.LoadScannerParameters("Custom");
			Assert.Equal(15, loaded.ScanInterval);
			Assert.Equal(ScannerParameters.TIMED_SCANNER_DAILY_TYPE, loaded.TimedScannerType);
			Assert.Equal(6, loaded.Hour);
			Assert.Equal(30, loaded.Minutes);
			Assert.True(loaded.IsValid);
			Assert.Equal(new[] { ".c", ".h" }, loaded.TargetTypes.Cast<string>().ToArray());
			Assert.Equal(new[] { "Depth", "Note" }, loaded.GetParameterKeys().Cast<string>().OrderBy(k => k).ToArray());
			Assert.Equal("3", loaded.GetParameter("Depth"));
			Assert.Equal("", loaded.GetParameter("Note"));

			// The file holds only TargetTypes, so the load must fill every other field itself: not
			// valid, interval type, an interval of 0 and no custom keys, TargetTypes not being
			// counted among them.
			File.WriteAllText(Path.Combine(dir, "xml/scanner/Sparse.xml"),
				"<Params><Param ID=\"TargetTypes\" VALUE=\"\" Type=\"Collection\"><Item>.java</Item></Param></Params>");
			loaded = dataManager.LoadScannerParameters("Sparse");
			Assert.False(loaded.IsValid);
			Assert.Equal(ScannerParameters.TIMED_SCANNER_INTERVAL_TYPE, loaded.TimedScannerType);
			Assert.Equal(0, loaded.ScanInterval);
			Assert.Equal(new[] { ".java" }, loaded.TargetTypes.Cast<string>().ToArray());
			Assert.Empty(loaded.GetParameterKeys());
		}

		[Fact]
		public void VisualizationParametersKeepTheirDatesToTheMillisecond()
		{
			Place.Enter();
			DataManager dataManager = new DataManager();
			VisualizationParameters parameters = new VisualizationParameters();
			parameters.Owner = "Dates";
			// The 5 and 450 millisecond parts fail the equality checks below if the saved text
			// drops fractions of a second.
			parameters.StartDate = new DateTime(2006, 5, 25, 9, 30, 15, 5);
			parameters.EndDate = new DateTime(2006, 5, 26, 18, 0, 0, 450);
			parameters.SetParameter("Note", null);
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("en-US"); // its times end with AM/PM
			try
			{
				dataManager.SaveVisualizationParameters(parameters);
				VisualizationParameters loaded = dataManager.LoadVisualizationParameters("Dates");
				Assert.Equal(parameters.StartDate, loaded.StartDate);
				Assert.Equal(parameters.EndDate, loaded.EndDate);
				Assert.Equal("", loaded.GetParameter("Note"));
			}
			finally
			{
				// The culture is restored even when an assertion fails, since it is shared with
				// the tests that run after this one.
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
