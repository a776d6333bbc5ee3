/*
 * Groups icons loaded from XML under a model name and writes them back out. LoadXml creates one
 * Icon per "Icon" child, passes along the model name, and reads two flag attributes. GenXml writes
 * a "Model" element back with each icon nested inside it. Param parses a string value as an int or
 * a float according to its type.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace pfsicon
{
	public class Model
	{
		internal List<Icon> m_icons;
		internal List<Category> m_categories;
		internal string m_sModelName;
		int m_icontype;
		bool m_bAutoStream;
		bool m_bReadOnly;
		
		public Model(int icontype)
		{
			m_icontype = icontype;
			m_icons = new List<Icon>();
			// Categories exist only for icon type 2. For other types m_categories stays null, and
			// SearchCategory iterates it.
			if (icontype == 2)
				m_categories = new List<Category>();
			m_bAutoStream = false;
			m_bReadOnly = false;
		}
		public bool AutoStreamed{ get {return m_bAutoStream;} }
		
		public bool ReadOnly{ get {return m_bReadOnly;} }

		public void GenXml(XmlDocument doc, XmlNode rootNode, Pfsenv env, bool bXamlMode)
		{
			XmlNode node = doc.CreateElement("Model");

			XmlAttribute attr = doc.CreateAttribute("name");
			attr.Value = m_sModelName;
			node.Attributes.Append(attr);

			foreach (Icon icon in m_icons)
				icon.GenXml(doc, node, env, bXamlMode);
			
			rootNode.AppendChild(node);
		}
		
		public void LoadXml(XmlNode root)
		{
			// Only the presence of "def" and "readonly" matters, not their values.
			m_bAutoStream = root.Attributes["def"] != null;
			m_bReadOnly = root.Attributes["readonly"] != null;
			foreach (XmlNode node in root)
			{
				if (node.Name == "Icon")
				{
					Icon icon = new Icon(m_icontype);
					// m_sModelName must already be set, because each icon copies it here. Each
					// Icon element is expected to carry a "name" attribute.
					icon.m_sModelName = m_sModelName;
					icon.m_sIconName = node.Attributes["name"].Value;
					icon.LoadXml(node);
					m_icons.Add(icon);
				}
			}
		}

		/// <summary>
		/// Returns the first icon with the given name. A null displayname accepts any display name.
		/// </summary>
		public Icon SearchIcon(string name, string displayname = null)
		{
			foreach (Icon icon in m_icons)
			{
				if (icon.Name == name)
				{
					if (displayname == null || displayname == icon.DisplayName)
						return icon;
				}
			}
			return null;
		}

		/// <summary>
		/// Walks a dotted path one category level at a time, so "A.B" finds top-level A and then
		/// its child B. Once a segment misses, later segments are skipped and "" is returned.
		/// </summary>
		public string GetKBaseIconList(string path)
		{
			string[] nodes = path.Split('.');
			Category cat = null;
			for (int ind = 0; ind < nodes.Length; ind ++)
			{
				if (ind == 0)
					cat = SearchCategory(nodes[ind]);
				else if (cat != null)
					cat = cat.SearchCategory(nodes[ind]);
			}
			if (cat == null)
				return "";
			return cat.GetIconList(1);
		}
		Category SearchCategory(string name)
		{
			foreach (Category cat in m_categories)
			{
				if (cat.Name == name)
					return cat;
			}
			return null;
		}
	}

	public class Param
	{
		public string Name{ get; private set; }
		public int Type{ get; private set; }
		public string Value{ get; private set; }
		public int Ivalue{ get; private set; }
		public float Fvalue{ get; private set; }

		public Param(string name, int type)
		{
			Name = name;
			Type = type;
		}
		public void SetValue(string val)
		{
			Value = val;
			// Type 0 stores an int and type 1 stores an invariant-culture float. Any other type
			// keeps only the string. Unparseable text throws.
			if (Type == 0)
				Ivalue = int.Parse(val);
			else if (Type == 1)
				Fvalue = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}
	}

}
