/*
 * Builds a tree of named categories from an XML node, where each category holds its own
 * subcategories and icons. Load walks the child elements. A Category element becomes a new child
 * that loads itself recursively from that element. A Model element is looked up in the icon
 * library as a BLOCK icon and is kept only if the lookup finds one. The finished lists are read
 * back through SearchCategory, GetIconList and GetFirstModel.
 */
using System.Collections.Generic;
using System.Xml;

namespace pfsicon
{
    public class Category
    {
        internal List<Category> _categories;
        private List<Icon> _icons;
        private string _name;

        public Category(string name)
        {
            _name = name;
            _categories = new List<Category>();
            _icons = new List<Icon>();
        }

        public string Name { get { return _name; } }
        public void Load(XmlNode root, PfsIcon iconlib)
        {
            foreach (XmlNode child in root.ChildNodes)
            {
                if (child.Name == "Category")
                {
                    // If an element lacks an attribute read here, the attribute indexer returns
                    // null and reading .Value throws a NullReferenceException; the same holds for
                    // name and displayName on a Model element.
                    string childName = child.Attributes["displayName"].Value;
                    Category cat = new Category(childName);
                    _categories.Add(cat);
                    cat.Load(child, iconlib);
                }
                else if (child.Name == "Model")
                {
                    string modelName = child.Attributes["name"].Value;
                    string displayName = child.Attributes["displayName"].Value;
                    Icon icon = iconlib.SelectIcon(modelName, "BLOCK");
                    if (icon != null) _icons.Add(icon);
                }
            }
        }
        public Category SearchCategory(string name)
        {
            // Searches only the direct children, not deeper levels, and returns the first exact,
            // case-sensitive name match, or null if there is none.
            foreach (Category cat in _categories)
            {
                if (cat.Name == name) return cat;
            }
            return null;
        }
        public string GetIconList(int version)
        {
            string list = "";
            int count = 0;
            foreach (Icon icon in _icons)
            {
                // Adds a separator before every entry except the first, so three icons give
                // a:b;c:d;e:f with no trailing semicolon.
                if (count++ > 0) list += ";";
                // Version 1 lists the icon name and display name. Any other version lists the
                // model name and display name, and adds the key when one is set.
                if (version == 1)
                {
                    list = list + icon.m_sIconName + ":" + icon.DisplayName;
                }
                else
                {
                    if (icon.Key != null)
                    {
                        list = list + icon.m_sModelName + ":" + icon.DisplayName + ":" + icon.Key;
                    }
                    else
                    {
                        list = list + icon.m_sModelName + ":" + icon.DisplayName;
                    }
                }
            }
            return list;
        }
        public string GetFirstModel()
        {
            if (_icons.Count == 0)
                return "";
            return _icons[0].m_sModelName;
        }

    }
}
