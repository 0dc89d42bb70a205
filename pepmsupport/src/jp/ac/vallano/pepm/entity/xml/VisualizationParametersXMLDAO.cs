/*
 * Saves and loads VisualizationParameters under xml/visualization: a start date, an end date and
 * the free-form string table as Custom entries.
 */
using System;
using System.Collections;

namespace jp.ac.vallano.pepm.entity.xml
{
	/// <summary>
	/// Summary description for VisualizationParametersXMLDAO.
	/// </summary>
	public class VisualizationParametersXMLDAO : ParametersXMLDAO
	{
		private static string XML_FOLDER = "xml/visualization";

		public VisualizationParametersXMLDAO()
		{
			_xmlFolder = XML_FOLDER;
		}

		public void Save(VisualizationParameters parameters)
		{
			OpenXMLFile(parameters.Owner);
			
			RemoveAllParamters();

			// Dates are written in the sortable s pattern followed by a dot and seven
			// fractional-second digits, which DateTime.Parse reads back down to the tick; the
			// DateTime Kind is not kept.
			AddParameter(VisualizationParameters.START_DATE_NAME, parameters.StartDate.ToString("s") + "." + parameters.StartDate.ToString("fffffff"), DATE_TYPE);
			AddParameter(VisualizationParameters.END_DATE_NAME, parameters.EndDate.ToString("s") + "." + parameters.EndDate.ToString("fffffff"), DATE_TYPE);

			foreach (object p in parameters.GetParameterKeys())
			{
				AddParameter(p.ToString(), parameters.GetParameter(p.ToString()), CUSTOM_TYPE);
			}

			closeXMLFile();
		}

		public VisualizationParameters Load(string name)
		{
			VisualizationParameters vp = new VisualizationParameters();
			// There is no existence check here: a missing file is created empty, and both dates
			// then fall back to DateTime.Now.
			OpenXMLFile(name);

			vp.Owner = name;

			string val = GetParameter(VisualizationParameters.START_DATE_NAME);
			if (val != null)
			{
				// Stored text that DateTime.Parse can't read throws out of Load.
				vp.StartDate = DateTime.Parse(val);
			}
			else
			{
				vp.StartDate = DateTime.Now;
			}

			val = GetParameter(VisualizationParameters.END_DATE_NAME);
			if (val != null)
			{
				vp.EndDate = DateTime.Parse(val);
			}
			else
			{
				vp.EndDate = DateTime.Now;
			}

			ArrayList list = GetCustomParams();
			if (list != null)
			{
				for (int i=0; i<list.Count; i++)
				{
					CustomParam param = (CustomParam)list[i];
					vp.SetParameter (param.Key, param.Value);
				}
			}

			return vp;
		}
	}
}
