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
			
			RemoveAllParamters();

			AddParameter("TimedScannerType", parameters.TimedScannerType.ToString(), INT_TYPE);
			AddParameter("ScanInterval", parameters.ScanInterval.ToString(), INT_TYPE);
			AddParameter("Hour", parameters.Hour.ToString(), INT_TYPE);
			AddParameter("Minutes", parameters.Minutes.ToString(), INT_TYPE);
			AddParameter("TargetTypes", parameters.TargetTypes, COLLECTION_TYPE);
			AddParameter("Valid", parameters.IsValid.ToString(), BOOL_TYPE);

			foreach (object p in parameters.GetParameterKeys())
			{
				AddParameter(p.ToString(), parameters.GetParameter(p.ToString()), CUSTOM_TYPE);
			}

			closeXMLFile();
		}

		public ScannerParameters Load(string name)
		{
			if (!ParamsExist(name))
			{
				return null;
			}

			ScannerParameters sp = new ScannerParameters();
			OpenXMLFile(name);

			sp.Owner = name;
			string val = GetParameter("Valid");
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
				sp.TimedScannerType  = int.Parse(GetParameter("TimedScannerType"));
			}
			catch (Exception e)
			{
				sp.TimedScannerType = ScannerParameters.TIMED_SCANNER_INTERVAL_TYPE;
				Console.WriteLine("ScannerParametersXMLDAO.Load: " + e.Message);
			}

			try
			{
				sp.Hour  = int.Parse(GetParameter("Hour"));
			}
			catch (Exception e)
			{
				sp.ScanInterval = 0;
				Console.WriteLine("ScannerParametersXMLDAO.Load: " + e.Message);
			}

			try
			{
				sp.Minutes  = int.Parse(GetParameter("Minutes"));
			}
			catch (Exception e)
			{
				sp.ScanInterval = 0;
				Console.WriteLine("ScannerParametersXMLDAO.Load: " + e.Message);
			}

			try
			{
				sp.ScanInterval  = int.Parse(GetParameter("ScanInterval"));
			}
			catch (Exception e)
			{
				sp.ScanInterval = 0;
				Console.WriteLine("ScannerParametersXMLDAO.Load: " + e.Message);
			}

			sp.TargetTypes = GetCollectionParam("TargetTypes");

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
