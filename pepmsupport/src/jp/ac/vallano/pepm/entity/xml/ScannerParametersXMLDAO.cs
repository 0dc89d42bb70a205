/*
 * Saves and loads a ScannerParameters to an XML file under xml/scanner named by its Owner,
 * building on the base class's open, edit and close steps. Typed fields are written as text under
 * the ID constants of ScannerParameters and parsed back with defaults, and the free-form string
 * table goes through Custom entries.
 */
using System;
using System.Collections;

namespace jp.ac.vallano.pepm.entity.xml
{
	/// <summary>
	/// Summary description for ScannerParametersXMLDAO.
	/// </summary>
	public class ScannerParametersXMLDAO : ParametersXMLDAO
	{
		private const string XML_FOLDER = "xml/scanner";
		private const string TRUE = "TRUE";

		public ScannerParametersXMLDAO()
		{
			_xmlFolder = XML_FOLDER;
		}

		public void Save(ScannerParameters parameters)
		{
			OpenXMLFile(parameters.Owner);
			
			// Clearing first is needed because adding always appends; without it each save would
			// add another copy of every parameter.
			RemoveAllParamters();

			AddParameter(ScannerParameters.TIMED_SCANNER_TYPE, parameters.TimedScannerType.ToString(), INT_TYPE);
			AddParameter(ScannerParameters.SCAN_INTERVAL, parameters.ScanInterval.ToString(), INT_TYPE);
			AddParameter(ScannerParameters.HOUR, parameters.Hour.ToString(), INT_TYPE);
			AddParameter(ScannerParameters.MINUTES, parameters.Minutes.ToString(), INT_TYPE);
			AddParameter(ScannerParameters.TARGET_TYPES, parameters.TargetTypes, COLLECTION_TYPE);
			// bool.ToString gives True or False, which Load upper-cases before comparing with
			// TRUE.
			AddParameter(ScannerParameters.VALID, parameters.IsValid.ToString(), BOOL_TYPE);

			foreach (object p in parameters.GetParameterKeys())
			{
				AddParameter(p.ToString(), parameters.GetParameter(p.ToString()), CUSTOM_TYPE);
			}

			closeXMLFile();
		}

		public ScannerParameters Load(string name)
		{
			// An unknown name returns null instead of creating an empty file.
			if (!ParamsExist(name))
			{
				return null;
			}

			ScannerParameters sp = new ScannerParameters();
			OpenXMLFile(name);

			sp.Owner = name;
			string val = GetParameter(ScannerParameters.VALID);
			if (val != null)
			{
				if (val.ToUpper().Equals(TRUE))
				{
					sp.IsValid = true;
				}
				else
				{
					sp.IsValid = false;
				}
			}
			else
			{
				sp.IsValid = false;
			}

			try
			{
				// A missing entry hands null to int.Parse, which throws, so absent and malformed
				// values both take the default below.
				sp.TimedScannerType  = int.Parse(GetParameter(ScannerParameters.TIMED_SCANNER_TYPE));
			}
			catch (Exception e)
			{
				sp.TimedScannerType = ScannerParameters.TIMED_SCANNER_INTERVAL_TYPE;
				Console.WriteLine("ScannerParametersXMLDAO.Load: " + e.Message);
			}

			try
			{
				sp.Hour  = int.Parse(GetParameter(ScannerParameters.HOUR));
			}
			catch (Exception e)
			{
				sp.Hour = 0;
				Console.WriteLine("ScannerParametersXMLDAO.Load: " + e.Message);
			}

			try
			{
				sp.Minutes  = int.Parse(GetParameter(ScannerParameters.MINUTES));
			}
			catch (Exception e)
			{
				sp.Minutes = 0;
				Console.WriteLine("ScannerParametersXMLDAO.Load: " + e.Message);
			}

			try
			{
				sp.ScanInterval  = int.Parse(GetParameter(ScannerParameters.SCAN_INTERVAL));
			}
			catch (Exception e)
			{
				sp.ScanInterval = 0;
				Console.WriteLine("ScannerParametersXMLDAO.Load: " + e.Message);
			}

			// Null if the file has no Params or the entry is not a Collection; empty if
			// TargetTypes was null when saved, because no node was written then.
			sp.TargetTypes = GetCollectionParam(ScannerParameters.TARGET_TYPES);

			ArrayList list = GetCustomParams();
			if (list != null)
			{
				for (int i=0; i<list.Count; i++)
				{
					CustomParam param = (CustomParam)list[i];
					sp.SetParameter (param.Key, param.Value);
				}
			}

			return sp;
		}
	}
}
