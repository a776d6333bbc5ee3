/*
 * Loads icon libraries from XML into a list of models, each holding icons, and renders a chosen
 * icon through one shared view environment as XAML, SVG or GDI+ drawing. LoadIcons or LoadFile
 * parse the document, detect the library kind from root attributes and hand it to LoadXml, which
 * builds models and, for KBase, categories; InitialDefaultIcons then marks one default icon per
 * model. SelectIcon sets the current icon that GenXaml, Draw, GetCycle and CurrentPhase act on.
 * For KBase libraries a user library can be merged over the system document, and later edits are
 * written back to the user file, with originals kept so that UseDefault can restore them. The
 * namespace manager used by every XPath query is rebuilt by LoadXml and MergeLibrary, so one of
 * them must run before any lookup.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace pfsicon
{
    public class PfsIcon
    {
        /// <summary>
        /// Starts with no models and the legacy icon type; nothing is drawable until a library is
        /// loaded and an icon is selected.
        /// </summary>
        public PfsIcon()
        {
            m_env = new Pfsenv();
            m_models = new ArrayList();
            IconType = (int)pfsdefine.IconType.ICON_ICON; // Legacy
        }

        public int IconType { get; set; } // 0:Legacy 1:Hysys 3:KBase 4:ABE

        /// <summary>
        /// True only when the IconType property is KBase and the version read by LoadIcons is "1",
        /// which is also the field's starting value.
        /// </summary>
        public bool KBaseV1Icon
        {
            get { return IconType == (int)pfsdefine.IconType.ICON_KBASEICON && m_version == "1"; }
        }

        public XmlDocument IconDoc { get { return m_icondoc; } }
        public XmlNode GradientsNode { get { return m_gradients; } }

        /// <summary>
        /// Resets the replaced-icon map on every call. With a document it merges into m_icondoc at
        /// once, so m_icondoc must already be loaded. With null it only records the path that
        /// UpdateLibrary will later save to.
        /// </summary>
        public void UserLibrary(XmlDocument doc, string path)
        {
            m_userlib = doc;
            m_userlibpath = path;
            m_replaced = new Dictionary<string, XmlNode>();
            if (doc != null) MergeLibrary();
        }

        /// <summary>
        /// The size is stored before SetWindow so that the environment recomputes its window from
        /// the new dimensions.
        /// </summary>
        public void Resize(int width, int height)
        {
            m_env.m_width = width;
            m_env.m_height = height;
            m_env.SetWindow();
        }

        public void SetViewCoeff(double c1, double c2, double c3, double c4)
        {
            m_env.SetViewCoeff(c1, c2, c3, c4);
        }

        /// <summary>
        /// Marks one default icon per model and skips models with no icons. It only sets flags, so
        /// defaults left by earlier calls stay set. Example: icons [BLOCK, Pump] in a non-KBase
        /// library make Pump the default; in a KBase library BLOCK stays the default; a model whose
        /// only icon is BLOCK keeps BLOCK.
        /// </summary>
        public void InitialDefaultIcons()
        {
            foreach (Model model in m_models)
            {
                if (model.m_icons == null || model.m_icons.Count == 0) continue;
                Icon icon = model.m_icons[0];
                // Except for KBase, make the second icon the default if the first one is the Block icon
                if (IconType != (int)pfsdefine.IconType.ICON_KBASEICON  &&
                    icon.m_sIconName == "BLOCK"  &&
                    model.m_icons.Count > 1)
                {
                    icon = model.m_icons[1];
                }
                icon.m_bDefault = true;
            }
        }

        /// <summary>
        /// Adds one node per model, with its icons as children, and highlights default icons.
        /// Existing tree nodes are not cleared, so calling it twice lists the models twice.
        /// </summary>
        public void Directory(TreeView tree)
        {
            foreach (Model model in m_models)
            {
                TreeNode modelnode = new TreeNode(model.m_sModelName);
                foreach (Icon icon in model.m_icons)
                {
                    TreeNode iconnode = new TreeNode(icon.m_sIconName);
                    if (icon.m_bDefault)
                        iconnode.BackColor = Color.LightBlue;
                    modelnode.Nodes.Add(iconnode);
                }
                tree.Nodes.Add(modelnode);
            }
        }

        /// <summary>
        /// Returns 0 when no icon has been selected; otherwise it defers to the current icon.
        /// </summary>
        public int GetCycle
        {
            get
            {
                if (m_curIcon == null) return 0;
                return m_curIcon.GetCycle;
            }
        }

        /// <summary>
        /// Ignored when no icon is selected.
        /// </summary>
        public int CurrentPhase
        {
            set { if (m_curIcon != null) m_curIcon.CurrentPhase = value; }
        }

        /// <summary>
        /// Renders the current icon at the origin, at scale 1.0, with an empty rectangle and no
        /// rotation. The result is not passed through ParseCode, so gradient markers stay
        /// unexpanded. Returns "" when nothing is selected.
        /// </summary>
        public string GenXaml()
        {
            if (m_curIcon == null) return "";
            return m_curIcon.GenXaml(m_env, 0, 0, Rectangle.Empty, false, 1.0, 1.0, 0, false, 0, null, null, false);
        }

        /// <summary>
        /// Only a lowercase ".xml" extension loads anything: "lib.XML" skips loading. A name
        /// without a dot returns before defaults are marked. Any other extension still runs
        /// InitialDefaultIcons on the models already held. Only the Hysys attribute is checked
        /// here, not KBase or ABE.
        /// </summary>
        public void LoadFile(string filename)
        {
            if (filename.LastIndexOf('.') < 0) return;
            if (filename.Substring(filename.LastIndexOf('.')) == ".xml")
            {
                m_models.Clear();
                m_icondoc = new XmlDocument();
                m_icondoc.Load(filename);
                int icontype = (int)pfsdefine.IconType.ICON_ICON;
                if (m_icondoc.DocumentElement.Attributes["Hysys"] != null) icontype = 1;
                LoadXml(m_icondoc.DocumentElement, icontype);
            }

            InitialDefaultIcons();
        }

        /// <summary>
        /// Rewinds the underlying stream so the same reader can be loaded again. The detected kind
        /// goes only to LoadXml; the IconType property is not changed here.
        /// </summary>
        public void LoadIcons(StreamReader reader, string userlib=null)
        {
            reader.BaseStream.Position = 0;

            m_models.Clear();
            m_icondoc = new XmlDocument();
            m_icondoc.Load(reader);
            int icontype = (int)pfsdefine.IconType.ICON_ICON;
            if (m_icondoc.DocumentElement.Attributes["Hysys"] != null) icontype = 1;
            if (m_icondoc.DocumentElement.Attributes["KBase"] != null)
            {
                icontype = (int)pfsdefine.IconType.ICON_KBASEICON;
                // A KBase root with a version attribute counts as version 2 and loads categories;
                // without one it counts as version 1 and gets a single placeholder model.
                if (m_icondoc.DocumentElement.Attributes["version"] != null) m_version = "2";
                else m_version = "1";
            }
            else if (m_icondoc.DocumentElement.Attributes["ABE"] != null)
            {
                icontype = (int)pfsdefine.IconType.ICON_ABEPROCESSICON;
            }

            // The user library is merged into m_icondoc before LoadXml, so merged and replaced
            // nodes become models like the system ones. A missing file still records the path for
            // later saves.
            if (userlib != null)
            {
                if (File.Exists(userlib))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(userlib);
                    UserLibrary(doc, userlib);
                }
                else UserLibrary(null, userlib);
            }

            LoadXml(m_icondoc.DocumentElement, icontype);
            InitialDefaultIcons();
        }

        /// <summary>
        /// Parses as a legacy library. Unlike LoadIcons, models are appended to the existing list,
        /// and default icons are not marked.
        /// </summary>
        public void LoadStream(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(reader.ReadToEnd());
                LoadXml(doc.DocumentElement, (int)pfsdefine.IconType.ICON_ICON);
            }
        }

        /// <summary>
        /// Binds the prefix "y" to the library namespace on this document's name table; every later
        /// XPath query in the class uses this manager.
        /// </summary>
        public void LoadXml(XmlNode root, int icontype)
        {
            _nsmgr = new XmlNamespaceManager(root.OwnerDocument.NameTable);
            _nsmgr.AddNamespace("y", "http://localhost/pfs");

            // KBase version 1 gets one empty model named "KBase", which GetIconList looks up for
            // version 1 lists. Version 2 loads models and categories by namespace query. ABE turns
            // every category into a model. The child loop below then runs for every kind.
            if (icontype == (int)pfsdefine.IconType.ICON_KBASEICON)
            {
                if (root.Attributes["version"] == null)
                {
                    Model pm = new Model(icontype);
                    pm.m_sModelName = "KBase";
                    m_models.Add(pm);
                }
                else LoadKBaseIcons(root, _nsmgr);
            }
            else if (icontype == (int)pfsdefine.IconType.ICON_ABEPROCESSICON)
            {
                LoadABEIcons(root, _nsmgr);
            }

            // Only direct children are read. Model and Model2 elements become models, except the
            // one named "Components". The Properties, Gradients and TypeMaps sections are kept by
            // reference, and a later section of the same name replaces an earlier one.
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "Model" || node.Name == "Model2")
                {
                    // Each Model or Model2 element must carry a name attribute.
                    string modelname = node.Attributes["name"].Value;
                    if (modelname == "Components")
                        continue;
                    Model newModel = new Model(icontype);
                    newModel.m_sModelName = modelname;
                    newModel.LoadXml(node);
                    m_models.Add(newModel);
                }
                else if (node.Name == "Properties")
                {
                    m_properties = node;
                }
                else if (node.Name == "Gradients")
                {
                    m_gradients = node;
                }
                else if (node.Name == "TypeMaps")
                {
                    m_typemaps = node;
                }
            }
        }

        private void LoadKBaseIcons(XmlNode root, XmlNamespaceManager nsmgr)
        {
            // The leading "//" selects Model elements at any depth in the document, not only under
            // root. Models whose objectType is "Edge" are skipped, and each remaining model needs
            // both name and objectType attributes.
            foreach (XmlNode node in root.SelectNodes("//y:Model", _nsmgr))
            {
                string modelname = node.Attributes["name"].Value;
                if (node.Attributes["objectType"].Value == "Edge") continue;

                Model newModel = new Model((int)pfsdefine.IconType.ICON_KBASEICON);
                newModel.m_sModelName = modelname;
                newModel.LoadXml(node);
                m_models.Add(newModel);
            }

            // Only top-level categories are listed here; each Category's Load receives this
            // instance and fills in its own children.
            m_categories = new List<Category>();
            foreach (XmlNode node in root.SelectNodes("y:Category", nsmgr))
            {
                Category c = new Category(node.Attributes["displayName"].Value);
                m_categories.Add(c);
                c.Load(node, this);
            }
        }

        /// <summary>
        /// Each Category at any depth becomes a model, the outer ones included. Its name is
        /// prefixed with its ancestors' names up to the first non-Category ancestor. Example:
        /// "Pumps" inside "Equipment" becomes "Equipment:Pumps".
        /// </summary>
        private void LoadABEIcons(XmlNode root, XmlNamespaceManager nsmgr)
        {
            foreach (XmlNode node in root.SelectNodes("//y:Category", _nsmgr))
            {
                string name = node.Attributes["name"].Value;
                XmlNode p;
                for (p = node.ParentNode; p.Name == "Category"; p = p.ParentNode)
                {
                    name = p.Attributes["name"].Value + ":" + name;
                }

                Model newModel = new Model((int)pfsdefine.IconType.ICON_ABEPROCESSICON);
                newModel.m_sModelName = name;
                newModel.LoadXml(node);
                m_models.Add(newModel);
            }
        }

        /// <summary>
        /// Appends without checking for an existing model of the same name; SearchModel will return
        /// whichever was added first.
        /// </summary>
        public void LoadModel(string name, XmlElement elem, int icontype)
        {
            Model m = new Model(icontype);
            m.m_sModelName = name;
            m.LoadXml(elem);
            m_models.Add(m);
        }

        /// <summary>
        /// Writes every model under a new IconLibrary root; the saved file carries no Hysys, KBase
        /// or ABE attribute.
        /// </summary>
        public void SaveXml(string filename, bool bXamlMode)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<IconLibrary></IconLibrary>");
            GenXml(doc, doc.DocumentElement, bXamlMode);
            doc.Save(filename);
        }

        public void GenXml(XmlDocument doc, XmlNode rootNode, bool bXamlMode)
        {
            foreach (Model model in m_models)
                model.GenXml(doc, rootNode, m_env, bXamlMode);
        }

        /// <summary>
        /// Looks up the model's default icon. For Hysys it retries with "Op" appended, so "Pump"
        /// falls back to "PumpOp". Through SelectIcon a hit also becomes the current icon. Returns
        /// "" when neither name matches.
        /// </summary>
        public string SearchDefaultIcon(string modelname, bool bHysys)
        {
            Icon icon = SelectIcon(modelname, null);
            if (icon == null && bHysys)
                icon = SelectIcon(modelname + "Op", null);
            if (icon == null) return "";
            return icon.Name;
        }

        /// <summary>
        /// Case-insensitive; returns the first match in load order.
        /// </summary>
        public Model SearchModel(string modelname)
        {
            foreach (Model model in m_models)
            {
                if (string.Compare(model.m_sModelName, modelname, true) == 0)
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the model name from the parent element's name attribute. Returns null for a
        /// detached node or the document element.
        /// </summary>
        public Icon SearchIcon(XmlNode node)
        {
            if (node.ParentNode == null) return null;
            if (node.ParentNode is XmlDocument) return null;
            string modelname = node.ParentNode.Attributes["name"].Value;
            string iconname = node.Attributes["name"].Value;
            return SelectIcon(modelname, iconname);
        }

        /// <summary>
        /// Maps a type name through the TypeMaps section, e.g. a Map from="Tank" to="Vessel" turns
        /// "Tank" into "Vessel". Returns the input unchanged when there are no maps, no match, or
        /// the query fails, as it does for a name containing an apostrophe.
        /// </summary>
        public string GetMappedType(string typename)
        {
            string newname = typename;
            if(m_typemaps != null)
            {
                try
                {
                    XmlNode node = m_typemaps.SelectSingleNode("y:Map[@from='" + typename + "']", _nsmgr);
                    if (node != null)
                        newname = node.Attributes["to"].Value;
                }
                catch { }
            }
            return newname;
        }

        /// <summary>
        /// Unknown models count as not auto-streamed.
        /// </summary>
        public bool IsModelAutoStreamed(string modelname)
        {
            Model m = SearchModel(modelname);
            if (m == null) return false;
            return m.AutoStreamed;
        }

        /// <summary>
        /// ABE libraries are never read-only. In other libraries an unknown model counts as
        /// read-only.
        /// </summary>
        public bool IsModelReadOnly(string modelname)
        {
            if (IconType == (int)pfsdefine.IconType.ICON_ABEPROCESSICON) return false;

            Model m = SearchModel(modelname);
            if (m == null) return true;
            return m.ReadOnly;
        }

        /// <summary>
        /// Non-KBase libraries join the model's icon names with ";", e.g. "BLOCK;Pump", and an
        /// unknown model gives "". KBase version 1 asks the placeholder "KBase" model with
        /// "path.modelname". Version 2 lists the icons of the category at the dotted path.
        /// </summary>
        public string GetIconList(string modelname, string path)
        {
            string list = "";
            if (IconType == (int)pfsdefine.IconType.ICON_KBASEICON)
            {
                if (m_version == "1")
                {
                    list = SearchModel("KBase").GetKBaseIconList(path + "." + modelname);
                }
                else
                {
                    list = GetKBaseIconList(path);
                }
            }
            else
            {
                Model model = SearchModel(modelname);
                if (model != null)
                {
                    int count = 0;
                    foreach (Icon icon in model.m_icons)
                    {
                        if (count++ > 0) list += ";";
                        list += icon.m_sIconName;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns "" when the dotted path names no category.
        /// </summary>
        public string GetFirstModel(string path)
        {
            Category c = FindCategory(path);
            if (c == null) return "";
            return c.GetFirstModel();
        }

        private string GetKBaseIconList(string path)
        {
            Category c = FindCategory(path);
            if (c == null) return "";
            return c.GetIconList(2);
        }

        /// <summary>
        /// Walks a dotted path one category level at a time: "A.B.C" finds top-level A, then A's
        /// child B, then B's child C. After a miss the result stays null. The top-level list exists
        /// only after a KBase version 2 load.
        /// </summary>
        private Category FindCategory(string path)
        {
            string[] names = path.Split('.');
            Category c = null;
            for (int i = 0; i < names.Length; i++)
            {
                if (i == 0)
                    c = SearchCategory(names[i]);
                else if (c != null)
                    c = c.SearchCategory(names[i]);
            }
            return c;
        }

        private Category SearchCategory(string name)
        {
            foreach (Category c in m_categories)
            {
                if (c.Name == name) return c;
            }
            return null;
        }

        /// <summary>
        /// An empty or null icon name picks the model's first default icon; otherwise names match
        /// case-insensitively. Only a hit changes the current icon; a miss leaves the previous
        /// selection in place.
        /// </summary>
        public Icon SelectIcon(string modelname, string iconname)
        {
            Model model = SearchModel(modelname);
            if (model != null)
            {
                foreach (Icon icon in model.m_icons)
                {
                    if ((string.IsNullOrEmpty(iconname) && icon.m_bDefault) ||
                       (!string.IsNullOrEmpty(iconname) && string.Compare(icon.m_sIconName, iconname, true) == 0))
                    {
                        m_curIcon = icon;
                        return icon;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Clears every default flag in the model and sets it on each icon whose name matches
        /// case-insensitively. An unmatched name leaves the model with no default, and an unknown
        /// model is left untouched.
        /// </summary>
        public void SetDefaultIcon(string modelname, string iconname)
        {
            Model model = SearchModel(modelname);
            if (model != null)
            {
                foreach (Icon icon in model.m_icons)
                {
                    if (icon.m_bDefault)
                        icon.m_bDefault = false;
                    if (string.Compare(icon.m_sIconName, iconname, true) == 0)
                        icon.m_bDefault = true;
                }
            }
        }

        /// <summary>
        /// Writes one SVG file named icons.svg in the working directory, with an empty canvas and
        /// every definition inside defs. The output holds shared gradients, port and arrow glyphs,
        /// then each icon's definition. Icons that produce an empty string are left out.
        /// </summary>
        public void CreateSvgIcon()
        {
            StreamWriter writer = new StreamWriter("icons.svg");

            writer.Write("<svg version=\"1.1\" width=\"0\" height=\"0\" draggable=\"false\" style=\"fill:none;stroke:none;\" xmlns=\"http://www.w3.org/2000/svg\"");
            writer.Write(" xmlns:xlink=\"http://www.w3.org/1999/xlink\"");
            writer.WriteLine(">");
            writer.WriteLine("<metadata></metadata>");
            writer.WriteLine("<defs>");

            // gradient definitions in svg
            writer.WriteLine("<linearGradient id=\"linearx\" x1=\"0%\" y1=\"0%\" x2=\"100%\" y2=\"0%\">");
            writer.WriteLine("<stop offset=\"0%\" style=\"stop-color:black;stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"45%\" style=\"stop-color:rgb(238,238,238);stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"55%\" style=\"stop-color:rgb(238,238,238);stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"100%\" style=\"stop-color:black;stop-opacity:1\" />");
            writer.WriteLine("</linearGradient>");
            writer.WriteLine("<linearGradient id=\"lineary\" x1=\"0%\" y1=\"0%\" x2=\"0%\" y2=\"100%\">");
            writer.WriteLine("<stop offset=\"0%\" style=\"stop-color:black;stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"45%\" style=\"stop-color:rgb(238,238,238);stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"55%\" style=\"stop-color:rgb(238,238,238);stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"100%\" style=\"stop-color:black;stop-opacity:1\" />");
            writer.WriteLine("</linearGradient>");
            writer.WriteLine("<radialGradient id=\"radial\" cx=\"50%\" cy=\"50%\" r=\"50%\" fx=\"50%\" fy=\"50%\">");
            writer.WriteLine("<stop offset=\"0%\" style=\"stop-color:rgb(238,238,238);stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"100%\" style=\"stop-color:black;stop-opacity:1\" />");
            writer.WriteLine("</radialGradient>");
            writer.WriteLine("<radialGradient id=\"topradial\" cx=\"50%\" cy=\"100%\" r=\"50%\" fx=\"50%\" fy=\"100%\">");
            writer.WriteLine("<stop offset=\"0%\" style=\"stop-color:rgb(238,238,238);stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"100%\" style=\"stop-color:black;stop-opacity:1\" />");
            writer.WriteLine("</radialGradient>");
            writer.WriteLine("<radialGradient id=\"bottomradial\" cx=\"50%\" cy=\"0%\" r=\"50%\" fx=\"50%\" fy=\"0%\">");
            writer.WriteLine("<stop offset=\"0%\" style=\"stop-color:rgb(238,238,238);stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"100%\" style=\"stop-color:black;stop-opacity:1\" />");
            writer.WriteLine("</radialGradient>");
            writer.WriteLine("<radialGradient id=\"leftradial\" cx=\"100%\" cy=\"50%\" r=\"50%\" fx=\"100%\" fy=\"50%\">");
            writer.WriteLine("<stop offset=\"0%\" style=\"stop-color:rgb(238,238,238);stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"100%\" style=\"stop-color:black;stop-opacity:1\" />");
            writer.WriteLine("</radialGradient>");
            writer.WriteLine("<radialGradient id=\"rightradial\" cx=\"0%\" cy=\"50%\" r=\"50%\" fx=\"0%\" fy=\"50%\">");
            writer.WriteLine("<stop offset=\"0%\" style=\"stop-color:rgb(238,238,238);stop-opacity:1\" />");
            writer.WriteLine("<stop offset=\"100%\" style=\"stop-color:black;stop-opacity:1\" />");
            writer.WriteLine("</radialGradient>");

            // Input Port(input:green) icon
            writer.WriteLine("<g id=\"inporticon\">");
            writer.WriteLine("<polygon points=\"0,0 -6,-4 -4,-1 -12,-1 -12,1 -4,1 -6,4\" stroke=\"none\" fill=\"#00aa00\" /></g>");
            // Output Port(output:green) icon
            writer.WriteLine("<g id=\"outporticon\">");
            writer.WriteLine("<polygon points=\"12,0 6,-4 8,-1 0,-1 0,1 8,1 6,4\" stroke=\"none\" fill=\"#00aa00\" /></g>");
            // Arrow icon
            writer.WriteLine("<g id=\"arrowicon\">");
            writer.WriteLine("<polygon points=\"0,0 -10,-5 -5,0 -10,5\" style=\"fill:#000000\" /></g>");

            // write icon definitions for each icon
            foreach (Model model in m_models)
            {
                foreach (Icon icon in model.m_icons)
                {
                    string iconstr = SaveSvgIcon(icon, false, null);
                    if (!string.IsNullOrEmpty(iconstr))
                        writer.WriteLine(iconstr);
                }
            }

            writer.WriteLine("</defs>");
            writer.WriteLine("</svg>");
            writer.Close();
        }

        /// <summary>
        /// Draws nothing when no icon is selected.
        /// </summary>
        public void Draw(Graphics g)
        {
            if (m_curIcon != null)
                m_curIcon.Draw(g, m_env);
        }

        /// <summary>
        /// The modifier is stored on the shared environment, so it stays in effect for every later
        /// render until changed.
        /// </summary>
        public void Draw(Icon icon, Graphics g, Rectangle rect, int clock, int modifier)
        {
            m_env.m_modifier = modifier;
            icon.Draw(g, m_env, rect, clock);
        }

        public void ChangeModifier(int modifier)
        {
            m_env.m_modifier = modifier;
        }

        /// <summary>
        /// A stylemode of 0 or more sends the result through ParseCode to expand gradient markers;
        /// a negative stylemode returns the raw markup.
        /// </summary>
        public string GenXaml(Icon icon, int px, int py, Rectangle rect, bool bStandAlone, double scalex, double scaley, int angle, int stylemode, string currentxaml, List<string> occupiedports = null, bool hidden = false)
        {
            string str = icon.GenXaml(m_env, px, py, rect, bStandAlone, scalex, scaley, angle, false, stylemode, currentxaml, occupiedports, hidden);
            if(stylemode >= 0) return ParseCode(str);
            return str;
        }

        public string GenSvg(Icon icon, int px, int py, Rectangle rect, bool bStandAlone, double scalex, double scaley, int angle, string currentxaml, string id)
        {
            return icon.GenSvg(m_env, px, py, rect, bStandAlone, scalex, scaley, angle, currentxaml, id);
        }

        public string SaveSvgIcon(Icon icon, bool bStandAlone, List<string> iconlist)
        {
            return icon.SaveSvgIcon(m_env, bStandAlone, iconlist);
        }

        /// <summary>
        /// Renders at a fixed 0.3 scale with no rotation, then expands gradient markers.
        /// </summary>
        public string GenXamlForPanel(Icon icon, int px, int py, Rectangle rect)
        {
            string str = icon.GenXaml(m_env, px, py, rect, true, 0.3, 0.3, 0, true, 0, null, null, false);
            return ParseCode(str);
        }

        /// <summary>
        /// 1 zooms in, 2 zooms out, 3 fits the whole view; any other value does nothing.
        /// </summary>
        public void ZoomView(int type)
        {
            switch (type)
            {
                case 1: m_env.ZoomIn(); break;
                case 2: m_env.ZoomOut(); break;
                case 3: m_env.ZoomFull(); break;
            }
        }

        /// <summary>
        /// Each marker of the form "&lt;!-- Gradient (name) --&gt;" is followed by the brush for
        /// that name. The brush is the inner text of the first child of the matching Gradient in
        /// the Gradients section; with no match it is a SolidColorBrush with Color="name". Example:
        /// "(Red)" without a Red gradient inserts &lt;SolidColorBrush Color="Red" /&gt;.
        /// </summary>
        public string ParseCode(string code)
        {
            int pos = 0;
            while(true)
            {
                pos = code.IndexOf("<!-- Gradient ", pos);
                if (pos < 0) break;

                pos = code.IndexOf('(', pos);
                int pos2 = code.IndexOf(')', pos);  // don't care: '(' will be appeared
                string name = code.Substring(pos + 1, pos2 - pos - 1);
                // Insertion happens after the first '>' past the '(', which closes the marker
                // comment.
                pos = code.IndexOf('>', pos);

                string newCode = null;
                XmlNode grad = m_gradients.SelectSingleNode("y:Gradient[@name='" + name + "']", _nsmgr);
                if (grad != null)
                    newCode = grad.FirstChild.InnerText;
                else
                    newCode = "<SolidColorBrush Color=\"" + name + "\" />";
                if (newCode != null)
                {
                    code = code.Insert(pos + 1, newCode);
                    // The search resumes at the end of the inserted text, so inserted markup is
                    // not scanned for markers.
                    pos += newCode.Length;
                }
            }

            return code;
        }

        /// <summary>
        /// Adds one newly created XML node to the in-memory structures without reloading the
        /// library. An Icon goes into its model, which is created when missing; a Model brings
        /// along its Icon children; a Category is attached under its parent category.
        /// </summary>
        public void UpdateNode(XmlNode node, int icontype)
        {
            if (node.Name == "Icon")
            {
                XmlNode parent = node.ParentNode;
                string modelname = parent.Attributes["name"].Value;
                Icon icon = new Icon(icontype);
                icon.m_sModelName = modelname;
                icon.m_sIconName = node.Attributes["name"].Value;
                icon.LoadXml(node);
                Model model = SearchModel(modelname);
                if (model == null)
                {
                    model = new Model(icontype);
                    model.m_sModelName = parent.Attributes["name"].Value;
                    m_models.Add(model);
                }
                model.m_icons.Add(icon);
            }
            else if (node.Name == "Model")
            {
                Model newModel = new Model(icontype);
                newModel.m_sModelName = node.Attributes["name"].Value;
                m_models.Add(newModel);
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name == "Icon")
                    {
                        Icon icon = new Icon(icontype);
                        icon.m_sModelName = newModel.m_sModelName;
                        icon.m_sIconName = child.Attributes["name"].Value;
                        icon.LoadXml(child);
                        newModel.m_icons.Add(icon);
                    }
                }
            }
            else if (node.Name == "Category")
            {
                // Builds the parent path from the ancestors' displayName values, outermost first:
                // a category inside "Tools" inside "Equipment" gives "Equipment.Tools". An empty
                // path means the category is top-level.
                XmlNode p = node.ParentNode;
                Category newc = new Category(node.Attributes["displayName"].Value);
                string parentname = "";
                while(p.Name == "Category")
                {
                    string name = p.Attributes["displayName"].Value;
                    if (parentname == "")
                        parentname = name;
                    else
                        parentname = name + "." + parentname;
                    p = p.ParentNode;
                }
                if(parentname == "")
                    m_categories.Add(newc);
                else
                {
                    Category c = FindCategory(parentname);
                    c._categories.Add(newc);
                }
            }
        }

        /// <summary>
        /// Replaces the namespace manager with one on the user document's name table. LoadXml later
        /// rebuilds it for the system document.
        /// </summary>
        private void MergeLibrary()
        {
            _nsmgr = new XmlNamespaceManager(m_userlib.NameTable);
            _nsmgr.AddNamespace("y", "http://localhost/pfs");
            XmlNode dst = m_userlib.DocumentElement;
            XmlNode src = m_icondoc.DocumentElement;
            MergeNode(dst, src);
        }

        /// <summary>
        /// Matches each user child to a system child with the same element name and displayName. An
        /// unmatched child is imported, marked CanRename and appended. A matched Icon is swapped
        /// for the user copy, marked Replaced, and the system original is kept under "Model.Icon"
        /// for UseDefault. Other matches are merged recursively. Every user child must carry a
        /// displayName attribute.
        /// </summary>
        private void MergeNode(XmlNode user, XmlNode system)
        {
            foreach (XmlNode anode in user.ChildNodes)
            {
                string displayname = anode.Attributes["displayName"].Value;
                XmlNode node2;

                node2 = system.SelectSingleNode("y:" + anode.Name + "[@displayName=" + XPathLiteral(displayname) + "]", _nsmgr);
                if (node2 == null)
                {
                    XmlNode node = m_icondoc.ImportNode(anode, true);
                    MarkNode(node, false);
                    system.AppendChild(node);
                }
                else if (node2.Name == "Icon")
                {
                    string fullname = node2.ParentNode.Attributes["name"].Value + "." + node2.Attributes["name"].Value;
                    XmlNode node = m_icondoc.ImportNode(anode, true);
                    MarkNode(node, true);
                    system.ReplaceChild(node, node2);
                    // On a duplicate key the first original stays recorded.
                    if (!m_replaced.ContainsKey(fullname)) m_replaced.Add(fullname, node2);
                }
                else
                    MergeNode(anode, node2);
            }
        }

        /// <summary>
        /// The only node left unmarked is a custom folder whose displayName is "Custom Equipment";
        /// displayName is read only when customFolder is present. The same mark then spreads
        /// recursively to Category, Model and Icon descendants.
        /// </summary>
        private void MarkNode(XmlNode node, bool replaced)
        {
            if (node.Attributes["customFolder"] == null || node.Attributes["displayName"].Value != "Custom Equipment")
            {
                XmlAttribute attri = m_icondoc.CreateAttribute(replaced ? "Replaced" : "CanRename");
                attri.Value = "True";
                node.Attributes.Append(attri);
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "Category" || child.Name == "Model" || child.Name == "Icon")
                    MarkNode(child, replaced);
            }
        }

        /// <summary>
        /// Restores the system icon that a user icon replaced. A Model node stands for its first
        /// child icon. The indexer throws when no original was recorded under "Model.Icon".
        /// </summary>
        public void UseDefault(XmlNode node)
        {
            XmlNode oldnode = node;

            if (node.Name == "Model")
                node = node.FirstChild;

            string fullname = node.ParentNode.Attributes["name"].Value + "." + node.Attributes["name"].Value;
            XmlNode newnode = m_replaced[fullname];

            // update user library
            UpdateLibrary(oldnode, null, true);

            node.ParentNode.ReplaceChild(newnode, node);

            // reload icon
            SearchIcon(newnode).LoadXml(newnode);
        }

        /// <summary>
        /// Mirrors one edit into the user library and saves it right away. When no user library is
        /// loaded, it starts one as a KBase version 2 root and falls back to the file name
        /// EEIcons.xml. The node's ancestors are recreated in the user library as needed. Its twin
        /// by displayName is then added, removed, or replaced.
        /// </summary>
        public void UpdateLibrary(XmlNode node, string newname, bool delete)
        {
            if (m_userlib == null)
            {
                m_userlib = new XmlDocument();
                m_userlib.LoadXml("<IconLibrary KBase=\"true\" version=\"2\" />");
                if (string.IsNullOrEmpty(m_userlibpath))
                    m_userlibpath = "EEIcons.xml";
            }

            XmlNode newnode = null;
            if (!delete)
            {
                // The CanRename and Replaced markers belong only to the merged system document and
                // are stripped from the stored copy.
                newnode = m_userlib.ImportNode(node, true);
                if (newnode.Attributes["CanRename"] != null) newnode.Attributes.RemoveNamedItem("CanRename");
                if (newnode.Attributes["Replaced"] != null) newnode.Attributes.RemoveNamedItem("Replaced");
            }

            XmlNode parent = SearchParent(node, m_userlib);
            string displayname = node.Attributes["displayName"].Value;
            XmlNode oldnode = parent.SelectSingleNode("y:" + node.Name + "[@displayName=" + XPathLiteral(displayname) + "]", _nsmgr);
            if (!delete && oldnode == null)
                parent.AppendChild(newnode);
            else if (delete)
                parent.RemoveChild(oldnode);
            else
            {
                // A rename changes displayName. If the node also has a name, it gets an "EQP_"
                // prefix when missing, so "Mixer" becomes "EQP_Mixer", and the in-memory model is
                // renamed to match. The system document node itself is not renamed here.
                if (newname != null)
                {
                    newnode.Attributes["displayName"].Value = newname;
                    if (newnode.Attributes["name"] != null)
                    {
                        if (!newname.StartsWith("EQP_"))
                            newname = "EQP_" + newname;
                        string oldname = newnode.Attributes["name"].Value;
                        newnode.Attributes["name"].Value = newname;
                        RenameModel(oldname, newname);
                    }
                }
                parent.ReplaceChild(newnode, oldnode);
            }

            m_userlib.Save(m_userlibpath);
        }

        /// <summary>
        /// Appends "2" until no sibling other than the node has the same displayName: "Pump" taken
        /// gives "Pump2", and if that is taken too, "Pump22". The node itself never counts as a
        /// clash.
        /// </summary>
        public string CheckDuplicate(XmlNode node, string name)
        {
            string newname = name;
            while (true)
            {
                XmlNodeList nodes = node.ParentNode.SelectNodes("y:" + node.Name + "[@displayName=" + XPathLiteral(newname) + "]", _nsmgr);
                if (nodes.Count == 0) break;
                int count = 0;
                foreach (XmlNode n in nodes)
                {
                    if (n != node) count++;
                }
                if (count == 0) break;
                newname += "2";
            }
            return newname;
        }

        /// <summary>
        /// Renames only the first exact, case-sensitive match.
        /// </summary>
        private void RenameModel(string oldname, string newname)
        {
            foreach (Model m in m_models)
            {
                if (m.m_sModelName == oldname)
                {
                    m.m_sModelName = newname;
                    return;
                }
            }
        }

        /// <summary>
        /// Drops the top-level custom-folder categories from the system document, merges the user
        /// library again, and rebuilds every model and category with the current IconType. A user
        /// library must already be set for the merge.
        /// </summary>
        public void ReloadUserLibrary()
        {
            XmlNode root = m_icondoc.DocumentElement;
            foreach (XmlNode node in root.SelectNodes("y:Category[@customFolder='True']", _nsmgr))
            {
                root.RemoveChild(node);
            }

            MergeLibrary();
            m_models.Clear();
            m_categories.Clear();
            LoadXml(m_icondoc.DocumentElement, IconType);
            InitialDefaultIcons();
        }

        /// <summary>
        /// Wraps the value in single quotes, or in double quotes when it holds an apostrophe, so
        /// "O'Ring" becomes "O'Ring" in double quotes.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            return value.Contains("'") ? "\"" + value + "\"" : "'" + value + "'";
        }

        /// <summary>
        /// Finds or creates, in doc, the counterpart of the node's parent, recursing up to the
        /// IconLibrary root. Missing elements are created in the library namespace with
        /// displayName, plus customFolder and editable for Category, or name and objectType for
        /// Model. Example: an icon under Model "Pump" in Category "Equipment" yields the user
        /// library's matching Model, creating both levels if absent.
        /// </summary>
        private XmlNode SearchParent(XmlNode node, XmlDocument doc)
        {
            XmlNode parent = node.ParentNode;
            if (parent.Name == "IconLibrary") return doc.DocumentElement;

            XmlNode parent2 = SearchParent(parent, doc);
            string name = parent.Attributes["displayName"].Value;
            XmlNode node2 = parent2.SelectSingleNode("y:" + parent.Name + "[@displayName=" + XPathLiteral(name) + "]", _nsmgr);
            if (node2 == null)
            {
                node2 = doc.CreateElement(parent.Name, "http://localhost/pfs");
                XmlAttribute attri1 = doc.CreateAttribute("displayName");
                attri1.Value = name;
                node2.Attributes.Append(attri1);
                if (parent.Name == "Category")
                {
                    if (parent.Attributes["customFolder"] != null)
                    {
                        XmlAttribute attri2 = doc.CreateAttribute("customFolder");
                        attri2.Value = parent.Attributes["customFolder"].Value;
                        node2.Attributes.Append(attri2);
                    }
                    if (parent.Attributes["editable"] != null)
                    {
                        XmlAttribute attri2 = doc.CreateAttribute("editable");
                        attri2.Value = parent.Attributes["editable"].Value;
                        node2.Attributes.Append(attri2);
                    }
                }
                else if (parent.Name == "Model")
                {
                    XmlAttribute attri2 = doc.CreateAttribute("name");
                    attri2.Value = parent.Attributes["name"].Value;
                    node2.Attributes.Append(attri2);

                    XmlAttribute attri3 = doc.CreateAttribute("objectType");
                    attri3.Value = parent.Attributes["objectType"].Value;
                    node2.Attributes.Append(attri3);
                }
                parent2.AppendChild(node2);
            }
            return node2;
        }

        /// <summary>
        /// One environment serves all rendering, sizing, zoom and modifier state, so every render
        /// shares its current settings.
        /// </summary>
        private Pfsenv m_env;
        private ArrayList m_models;
        private XmlDocument m_icondoc;
        private XmlDocument m_userlib;
        private string m_version = "1";
        private string m_userlibpath;
        private XmlNode m_typemaps;
        private XmlNode m_properties;
        private XmlNode m_gradients;
        /// <summary>
        /// Set by SelectIcon on a match; read by the parameterless GenXaml, Draw, GetCycle and
        /// CurrentPhase.
        /// </summary>
        public Icon m_curIcon;
        private string line;
        internal List<Category> m_categories;
        /// <summary>
        /// Keys are "Model.Icon" from the system document; values are the original icon nodes that
        /// the user library replaced.
        /// </summary>
        private Dictionary<string, XmlNode> m_replaced;
        private XmlNamespaceManager _nsmgr;
    }
}
