using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;

namespace XMLOptions
{
	/// <summary>
	/// This library contains classes used for working with XML. Specifically the XMLOptions class.
	/// </summary>
	
	/// <summary>
	/// XMLOption allows developers to save an load string data from an XML configuration file.
	/// </summary>
	public class XMLOptions
	{
		
		/// <summary>
		/// Path of the settings file. A relative path such as the default resolves against the
		/// process's current directory, not the add-in folder.
		/// </summary>
		private string _Path;
		
		public XMLOptions()
		{
			this._Path = "options.xml";
		}
		
		
		public XMLOptions(string strPath)
		{
			this._Path = strPath;
		}
		
		
		/// <summary>
		/// Path of the configuration file.  Default: options.xml
		/// </summary>
		public string Path
		{
			get
			{
				return this._Path;
			}
			set
			{
				this._Path = value;
			}
		}
		
		/// <summary>
		/// This method allows saving of string data into user specified fields in the configuration file.
		/// </summary>
		/// <param name="Field">The (string) field to save to.</param>
		/// <param name="Value">The (string) value to save.</param>
		public void Save(string Field, string Value)
		{
			//Init xml doc.
			XmlDocument doc = new XmlDocument();
			// Without a resolver the document does not fetch external DTDs or entities while
			// loading.
			doc.XmlResolver = null;
			//Create the file if it doesn't exist.
			if (!File.Exists(this.Path))
			{
				doc.InnerXml = "<root></root>";
			}
			else
			{
				doc.Load(this.Path);
			}
			
			//Init temporary node.
			XmlNode tmp;
			//See if node already exists
			XmlNode oldNode = FindOption(doc, Field);
			
			//If it doesn't exist.
			if (oldNode == null)
			{
				//Create temp node
				tmp = doc.CreateNode(XmlNodeType.Element, "option", "");
				//Create temp attribute
				XmlAttribute tmpAtt = doc.CreateAttribute("id");
				//Set attributes name.
				tmpAtt.Value = Field;
				//Add new attribute.
				tmp.Attributes.Append(tmpAtt);
			}
			else
			{
				//It does exist so use old node that we already found.
				tmp = oldNode;
			}
			
			//Save new value to node value.
			tmp.InnerText = Value;
			
			//If the node is new, append it.
			if (oldNode == null)
			{
				// Under the root element, which a file may precede with an XML declaration or a
				// comment.
				doc.DocumentElement.AppendChild(tmp);
			}
			//Otherwise, we replace it.
			else
			{
				oldNode.ParentNode.ReplaceChild(tmp, oldNode);
			}
			//Save everything to disk.
			doc.Save(this.Path);
		}
		
		/// <summary>
		/// Load() allows users to load string data from the configruration file.
		/// </summary>
		/// <param name="Field">The (string) field to search for.</param>
		/// <param name="DefaultValue">The (string) default value if the searched for field does not exist.</param>
		/// <returns>The (string) value from the config file.</returns>
		public string Load(string Field, string DefaultValue)
		{
			//Init xml doc.
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			
			//If the file doesn't exist we can not query it for data. Return the defaul value.
			if (!File.Exists(this.Path))
			{
				return DefaultValue;
			}
			else
			{
				//The config file does exist so load it up.
				doc.Load(this.Path);
			}
			//init temp node
			XmlNode tmp = FindOption(doc, Field);
			
			//If the temp node is empty, the field does not exist.
			if (tmp == null)
			{
				//Return the default value.
				return DefaultValue;
			}
			else
			{
				//Return the selected nodes value.
				return tmp.InnerText;
			}
		}
		
		/// <summary>
		/// Returns the first option element in document order whose id equals Field, searching at
		/// any depth. A null Field matches an empty id.
		/// </summary>
		private static XmlNode FindOption(XmlDocument doc, string Field)
		{
			string id = Field ?? String.Empty;
			foreach (XmlNode node in doc.SelectNodes("descendant::option"))
			{
				XmlAttribute idAtt = node.Attributes["id"];
				if (idAtt != null && idAtt.Value == id) return node;
			}
			return null;
		}
	}
}
