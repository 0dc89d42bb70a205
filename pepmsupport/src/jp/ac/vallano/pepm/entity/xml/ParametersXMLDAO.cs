/*
 * Keeps named parameter sets as XML files, one file per name, in a folder under the current
 * directory that each subclass picks. A file holds a Params root with Param elements carrying ID,
 * VALUE and Type attributes; a collection keeps its members as Item child elements and has an
 * empty VALUE. Subclasses call OpenXMLFile first, which loads the whole file into memory, then
 * change it with the remove and add methods and call closeXMLFile to write it back. Lookups read
 * only the in-memory copy.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace jp.ac.vallano.pepm.entity.xml
{
	/// <summary>
	/// Key and value of one parameter stored with the Custom type, handed from GetCustomParams to
	/// subclasses.
	/// </summary>
	public class CustomParam
	{
		private string _key;
		private string _value;

		public CustomParam()
		{
		}

		public string Key
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
			}	
		}

		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}
	}

	public class ParametersXMLDAO
	{
		//xml constant
		private const String PARAM_ROOT = "Params";
		private const String PARAM = "Param";
		private const String ID = "ID";
		private const String VALUE = "VALUE";
		private const String XML_EXT = ".xml";

		private const String TYPE = "Type";
		public const String CUSTOM_TYPE = "Custom";
		public const String STRING_TYPE = "String";
		public const String DATE_TYPE = "Date";
		public const String INT_TYPE = "Int";
		public const String BOOL_TYPE = "Boolean";
		public const String COLLECTION_TYPE = "Collection";
		public const String COLLECTION_ITEM = "Item";

		/// <summary>
		/// Null until OpenXMLFile runs; every method that reads or changes parameters needs it
		/// loaded first.
		/// </summary>
		private XmlDocument _paramXMLDOC;
		
		/// <summary>
		/// Set only by ParamsExist and OpenXMLFile and used by closeXMLFile, so it names the file
		/// last opened or checked.
		/// </summary>
		private string _filePath;

		protected string _xmlFolder;
		
		public ParametersXMLDAO()
		{
		}

		//Check whether the XML file for the name exists
		protected bool ParamsExist(string name)
		{
			string fileName = name + XML_EXT;
			_filePath = Directory.GetCurrentDirectory() + "/" + _xmlFolder + "/" + fileName;
			
			return File.Exists(_filePath);
		}

		//Open the XML file
		protected void OpenXMLFile(string name)
		{
			string fileName = name + XML_EXT;
			_filePath = Directory.GetCurrentDirectory() + "/" + _xmlFolder + "/" + fileName;

			//create file if not exist
			if (!File.Exists(_filePath))
			{
				// A missing file is first written with an empty Params root, so opening an unknown
				// name creates that file on disk.
				CreateXMLFile(_filePath, PARAM_ROOT);
			}

			// create FileStream
			FileStream fileStream = new FileStream(_filePath,
				FileMode.Open,
				FileAccess.Read, 
				FileShare.ReadWrite);
			
			// With no resolver, the document does not fetch external resources such as DTDs
			// referenced by the file.
			_paramXMLDOC = new XmlDocument();
			_paramXMLDOC.XmlResolver = null;
			try
			{
				_paramXMLDOC.Load(fileStream);
			}
			finally
			{
				// close FilStream
				fileStream.Close();
			}
		}

		//Create the XML file if not exist
		private void CreateXMLFile(string path, string root)
		{
			// The folder is created on demand; any failure is printed and rethrown, so OpenXMLFile
			// fails too.
			try
			{
				string dirPath = Directory.GetCurrentDirectory() + "/" + _xmlFolder;

				if (!Directory.Exists(dirPath))
				{
					Directory.CreateDirectory(dirPath);
				}

				XmlDocument doc = new XmlDocument();
				XmlElement element = doc.CreateElement(root);
				doc.AppendChild(element);
					
				doc.Save(path);
			}
			catch (Exception e)
			{
				Console.WriteLine("ParametersXMLDAO.createFileListXML: " + e.Message);
				throw;
			}
		}

		//Check whether the parameter key and value are stored in XML
		protected bool ParamterExists(string name, string value)
		{
			// True only when a single Param carries both this ID and this VALUE; matches split
			// across two nodes do not count. Each call also prints its arguments and every
			// attribute to the console.
			bool exists = false;
			XmlNodeList paramNodeList = _paramXMLDOC.GetElementsByTagName(PARAM);
			Console.WriteLine("name: " + name);
			Console.WriteLine("value: " + value );
			for(int i=0; i<paramNodeList.Count; i++)
			{
				bool isValue = false;
				bool isID = false;
				for(int j=0; j<paramNodeList[i].Attributes.Count; j++)
				{
					Console.WriteLine("attribute["+j+"]: " + paramNodeList[i].Attributes[j].Value);
					if (paramNodeList[i].Attributes[j].Name.Equals(ID) &&
						paramNodeList[i].Attributes[j].Value.Equals(name))
					{
						isID = true;
					}
					if (paramNodeList[i].Attributes[j].Name.Equals(VALUE) &&
						paramNodeList[i].Attributes[j].Value.Equals(value))
					{
						isValue = true;
					}
				}
				if (isID)
				{
					if (isValue)
					{
						exists = true;
						break;
					}
				}
			}
			Console.WriteLine("exists >>>>>>   "+exists); 
			return exists;
		}

		//Remove parameter by ID
		protected void RemoveParamter(string name)
		{
			XmlNodeList paramNodeList = _paramXMLDOC.GetElementsByTagName(PARAM);
			int index = -1;
			// The break leaves only the inner loop, so with duplicate IDs the last match wins, and
			// only one node is removed per call.
			for(int i=0; i<paramNodeList.Count; i++)
			{
				for(int j=0; j<paramNodeList[i].Attributes.Count; j++)
				{
					if (paramNodeList[i].Attributes[j].Name.Equals(ID) &&
						paramNodeList[i].Attributes[j].Value.Equals(name))
					{
						index = i;
						break;
					}
				}
			}
			if(index >= 0)
			{
				paramNodeList[index].ParentNode.RemoveChild(paramNodeList[index]);
			}
		}

		//remove all childNodes of Param node
		protected void RemoveAllParamters()
		{
			// Removes every child of the first Param's parent, normally the Params root, including
			// any non-Param children and that element's attributes; with no Param nodes nothing
			// happens.
			XmlNodeList paramNodeList = _paramXMLDOC.GetElementsByTagName(PARAM);
			if (paramNodeList.Count > 0)
			{
				paramNodeList[0].ParentNode.RemoveAll();
			}
		}

		//Add new Parameter (Collection)
		protected void AddParameter(string name, ICollection values, string type)
		{
			// Any type but Collection is ignored, so a collection can't be stored under another
			// type.
			if (type != COLLECTION_TYPE) 
			{
				return;
			}

			CreateParamNode(name, values, type);
		}

		//Add new Parameter
		protected void AddParameter(string name, string val, string type)
		{
			CreateParamNode(name, val, type);
		}

		//add Parameter node to XML
		private void CreateParamNode(string name, string val, string type)
		{
			try
			{
				XmlElement paramNode = _paramXMLDOC.CreateElement(PARAM);

				XmlAttribute paramAttr = _paramXMLDOC.CreateAttribute(ID);
				paramAttr.Value = name;
				paramNode.SetAttributeNode(paramAttr);

				paramAttr = _paramXMLDOC.CreateAttribute(VALUE);
				paramAttr.Value = val;
				paramNode.SetAttributeNode(paramAttr);

				paramAttr = _paramXMLDOC.CreateAttribute(TYPE);
				paramAttr.Value = type;
				paramNode.SetAttributeNode(paramAttr);

				// InsertAfter with a null reference child inserts at the start, so this also works
				// on an empty root; otherwise the node goes after the last child, which keeps
				// insertion order.
				_paramXMLDOC.DocumentElement.InsertAfter(paramNode, _paramXMLDOC.DocumentElement.LastChild);
			}
			catch (Exception e)
			{
				Console.WriteLine("ParametersXMLDAO.createParamNode: " + e.Message);
				Console.WriteLine(e.StackTrace);
			}
		}

		//add Collection node to XML
		private void CreateParamNode(string name, ICollection values, string type)
		{
			// A null collection writes no node at all, so a later GetCollectionParam finds no
			// entry for the name.
			if (values == null)
			{
				return;
			}

			try
			{
				XmlElement paramNode = _paramXMLDOC.CreateElement(PARAM);

				XmlAttribute paramAttr = _paramXMLDOC.CreateAttribute(ID);
				paramAttr.Value = name;
				paramNode.SetAttributeNode(paramAttr);

				paramAttr = _paramXMLDOC.CreateAttribute(VALUE);
				paramAttr.Value = "";
				paramNode.SetAttributeNode(paramAttr);

				paramAttr = _paramXMLDOC.CreateAttribute(TYPE);
				paramAttr.Value = type;
				paramNode.SetAttributeNode(paramAttr);

				// Each member is stored as its ToString text, so a list of ".cs" and ".java"
				// becomes two Item elements and reads back as strings.
				foreach (Object s in values)
				{
					XmlElement itemNode = _paramXMLDOC.CreateElement(COLLECTION_ITEM);
					itemNode.InnerText = s.ToString();
					paramNode.AppendChild(itemNode);
				}

				_paramXMLDOC.DocumentElement.InsertAfter(paramNode, _paramXMLDOC.DocumentElement.LastChild);
			}
			catch (Exception e)
			{
				Console.WriteLine("ParametersXMLDAO.craeteParamNode: " + e.Message);
				Console.WriteLine(e.StackTrace);
			}
		}

		//Get paramter
		public string GetParameter(string name)
		{
			// Returns the VALUE of the first Param whose ID equals name, or null when no Param
			// matches or the file has none.
			string val = null;
			XmlNodeList paramNodeList = _paramXMLDOC.GetElementsByTagName(PARAM);
			if (paramNodeList.Count == 0)
			{
				return null;
			}

			bool existPath = false;
			for(int i=0; i<paramNodeList.Count; i++)
			{
				int index=0;
				XmlAttributeCollection attributes = paramNodeList[i].Attributes;

				for(int j=0; j<attributes.Count; j++)
				{
					if (attributes[j].Name.Equals(ID) &&
						attributes[j].Value.Equals(name))
					{
						existPath = true;
					}

					if (attributes[j].Name.Equals(VALUE))
					{
						index = j;
					}
				}
				
				if (existPath)
				{
					val = attributes[index].Value;
					break;
				}				
			}

			return val;
		}

		//Get Custom parameters
		public ArrayList GetCustomParams()
		{
			// Returns null when the file has no Param at all but an empty list when it has Params
			// and none is Custom; callers must allow both.
			ArrayList list = new ArrayList();

			XmlNodeList paramNodeList = _paramXMLDOC.GetElementsByTagName(PARAM);
			if (paramNodeList.Count == 0)
			{
				return null;
			}

			bool custom = false;
			for(int i=0; i<paramNodeList.Count; i++)
			{
				string k=null;
				string v=null;

				XmlAttributeCollection attributes = paramNodeList[i].Attributes;

				for(int j=0; j<attributes.Count; j++)
				{
					if (attributes[j].Name.Equals(TYPE) &&
						attributes[j].Value.Equals(CUSTOM_TYPE))
					{
						custom = true;
					}

					if (attributes[j].Name.Equals(ID))
					{
						k = attributes[j].Value;
					}

					if (attributes[j].Name.Equals(VALUE))
					{
						v = attributes[j].Value;
					}
				}

				if (custom)
				{
					CustomParam p = new CustomParam();
					p.Key = k;
					p.Value = v;
					list.Add(p);

					custom = false;
				}									
			}

			return list;
		}

		//Get Collection parameter
		public ICollection GetCollectionParam(string name)
		{
			// Yields null when there are no Params or the named node is not a Collection, an empty
			// list when the name is absent or the node has no items, and otherwise each child's
			// inner text in order.
			ArrayList list = new ArrayList();

			XmlNodeList paramNodeList = _paramXMLDOC.GetElementsByTagName(PARAM);
			if (paramNodeList.Count == 0)
			{
				return null;
			}

			bool existsParam = false;
			for(int i=0; i<paramNodeList.Count; i++)
			{
				string type=null;
				XmlAttributeCollection attributes = paramNodeList[i].Attributes;

				for(int j=0; j<attributes.Count; j++)
				{
					if (attributes[j].Name.Equals(ID) &&
						attributes[j].Value.Equals(name))
					{
						existsParam = true;
					}

					if (attributes[j].Name.Equals(TYPE))
					{
						type = attributes[j].Value;
					}
				}
				
				if (existsParam)
				{
					if (type != COLLECTION_TYPE)
					{
						return null;
					}

					XmlNodeList paramChildNodes = paramNodeList[i].ChildNodes;
					if (paramChildNodes == null || paramChildNodes.Count == 0)
					{
						return list;
					}

					for(int j=0; j<paramChildNodes.Count; j++)
					{
						list.Add(paramChildNodes[j].InnerText);
					}
					
					break;
				}				
			}

			return list;
		}
		
		//save file and close
		protected void closeXMLFile()
		{
			// Writes the whole in-memory document over the file named by _filePath, so it must
			// follow OpenXMLFile for the same name.
			_paramXMLDOC.Save(_filePath);
		}

	}
}
