/*
 * Loads one icon from an XML icon node and turns it back into XAML, SVG or XML markup. LoadXml
 * resets the icon, then fills the current IconPhase with the bounding field, label position and
 * ports, and keeps the XAML fragments, text overlay and any stored SVG in fields. GenXaml wraps
 * those fragments in nested Canvas transforms that place, scale, rotate and optionally repeat the
 * drawing. GenSvg emits a `use` reference to the group that SaveSvgIcon defines, and GenXml writes
 * the field, ports and phase XAML back out. Every generator reads the field and ports of
 * m_curIconPhase, so LoadXml or the AddObject/PostCompile pair must run first; m_bSvgCode caches
 * the SVG conversion between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Xml;

namespace pfsicon
{
    public class Icon
    {
        public bool m_bDefault;
        internal String m_sIconName;
        internal String m_sModelName;
        String m_sDisplayName;
        String m_sKey;
        /// <summary>
        /// Holds IconPhase objects; the constructor puts a single phase at index 0, and
        /// CurrentPhase and the clocked Draw pick entries from this list by index.
        /// </summary>
        ArrayList m_IconPhase;
        public ArrayList m_Params;
        String m_sCode;
        /// <summary>
        /// One slot per Xaml child counted in LoadXml, in document order; m_repeats and m_relatives
        /// are parallel arrays of the same length, where a null entry means that fragment has no
        /// repeat or relative attribute.
        /// </summary>
        String[] m_xamlcode;
        String[] m_repeats;
        String[] m_relatives;
        internal String m_sTextCode;
        internal String m_sSVGCode;
        /// <summary>
        /// Compared against pfsdefine.IconType values and against the literal 1; it decides the Y
        /// sign of scales, the Range Y flip, the label scale and which port format LoadXml reads.
        /// </summary>
        int m_icontype;
        internal bool m_bCompiled;
        internal bool m_bXamlCode;
        internal bool m_bSvgCode;
        /// <summary>
        /// The phase whose field, ports and label position every getter, generator and loader reads
        /// or fills; it starts as the phase at index 0.
        /// </summary>
        IconPhase m_curIconPhase;
        /// <summary>
        /// Number of usable phases; CurrentPhase ignores any index at or above it, and the clocked
        /// Draw takes the clock modulo this value.
        /// </summary>
        int m_phases = 1;
        /// <summary>
        /// Sum of all repeat attributes on Xaml children; GenXaml treats any value above zero as a
        /// repeating icon and uses the sum to shrink the Y scale.
        /// </summary>
        int m_repeat;
        bool m_bSmartIcon;
        bool m_bAutoStreamIcon;
        /// <summary>
        /// The XML node last passed to LoadXml or assigned through the XmlNode property; ReloadXml
        /// reloads it and AddSvgCode appends to it, so both need it to be non-null.
        /// </summary>
        XmlNode m_node;
        XmlNode m_context;

        /// <summary>
        /// Piping icon constructor
        /// </summary>
        public Icon(int icontype)
        {
            m_icontype = icontype;
            m_IconPhase = new ArrayList();
            m_IconPhase.Add(m_curIconPhase = new IconPhase(0));
            m_Params = new ArrayList();
            m_bCompiled = false;
            m_bXamlCode = false;
            m_bSvgCode = false;
            m_bSmartIcon = false;
            m_bAutoStreamIcon = false;
            m_repeat = 0;
            m_context = null;
        }

        /// <summary>
        /// Get a complete name of model and icon
        /// </summary>
        public String Name { get { return m_sModelName + "." + m_sIconName; } }
        public String DisplayName { get { return m_sDisplayName; } }
        public String Key { get { return m_sKey; } }
        public bool SmartIcon { get { return m_bSmartIcon; } }

        /// <summary>
        /// True until LoadXml finds a Xaml or XamlText child.
        /// </summary>
        public bool IsEmpty { get { return !m_bXamlCode; } } // It is okay to judge with just XamlCode generated from XML files.

        public XmlNode XmlNode {
            get { return m_node; }
            set { m_node = value; }
        }

        public XmlNode Context { get { return m_context; } }

        public bool AutoStreamIcon { get { return m_bAutoStreamIcon; } }

        /// <summary>
        /// Uses a repeat count of 1, so each fragment is emitted once, with relative fragments
        /// still shifted by their own offset.
        /// </summary>
        public String Xaml { get { return XamlCode(1); } }

        /// <summary>
        /// Walks up from the parent of the loaded node and stops before the first IconLibrary
        /// element; any ancestor on that path carrying a customFolder attribute makes the icon
        /// custom. With no loaded node the result is false.
        /// </summary>
        public bool IsCustomModel {
            get {
                if (m_node != null) {
                    for (XmlNode parentnode = m_node.ParentNode; parentnode != null && parentnode.Name != "IconLibrary"; parentnode = parentnode.ParentNode) {
                        if (parentnode.Attributes["customFolder"] != null) return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Copies only the type and the two names; the copy gets a fresh empty phase and no
        /// fragments, ports or flags, so it must be loaded before it draws anything.
        /// </summary>
        public Icon Clone()
        {
            Icon icon = new Icon(m_icontype);
            icon.m_sModelName = m_sModelName;
            icon.m_sIconName = m_sIconName;
            return icon;
        }

        public void SetName(String modelname, String iconname)
        {
            m_sModelName = modelname;
            m_sIconName = iconname;
        }

        /// <summary>
        /// Concatenates the stored fragments. A fragment with a repeat attribute is emitted
        /// repeatcount times, and others once. A relative fragment is wrapped in a Canvas
        /// translated vertically by its relative value plus the running offset. Example: repeat 20,
        /// relative 5, repeatcount 3 gives Y values 5, -15, -35 for ICON_ICON and 5, 25, 45
        /// otherwise.
        /// </summary>
        String XamlCode(int repeatcount)
        {
            String code = "";
            // Declared outside the loop, so offset keeps growing across fragments and repeatoffset
            // carries over from the last repeated fragment; in the example above, a later relative
            // fragment is shifted by the leftover -40.
            int repeatoffset = 0;
            int offset = 0;
            // When no Xaml children have been loaded, the result is an empty string.
            if (m_xamlcode == null) return code;
            for (int lp = 0; lp < m_xamlcode.Length; lp++) {
                int cnt = 1;
                if (m_repeats[lp] != null) {
                    cnt = repeatcount;
                    // int.Parse throws on a repeat value that is not a whole number.
                    repeatoffset = int.Parse(m_repeats[lp]);
                }
                int relativeoffset = 0;
                if (m_relatives[lp] != null) {
                    relativeoffset = int.Parse(m_relatives[lp]);
                }
                for (int lp2 = 0; lp2 < cnt; lp2++) {
                    if (m_relatives[lp] != null) {
                        code += "<Canvas>";
                        code += "<Canvas.RenderTransform>\r\n";
                        code += "<TranslateTransform X=\"0\" Y=\"" + (relativeoffset + offset).ToString() + "\"/>\r\n";
                        code += "</Canvas.RenderTransform>\r\n";
                    }
                    code += m_xamlcode[lp];
                    if (m_relatives[lp] != null) {
                        code += "</Canvas>";
                    }
                    // The offset moves only between copies and not after the last one, so n copies
                    // take n-1 steps.
                    if (cnt > 1 && lp2 < cnt - 1) {
                        if (m_icontype == (int)pfsdefine.IconType.ICON_ICON)
                            offset -= repeatoffset;
                        else
                            offset += repeatoffset;
                    }
                }
            }
            return code;
        }

        /// <summary>
        /// Builds one icon as XAML. The outer element is a plain Canvas when bStandAlone is set,
        /// and a yy:Icon element otherwise. The outer transform moves it to px, py. An inner Canvas
        /// scales the drawing to the rectangle, rotates it by angle and, for a lone icon, centres
        /// it. Drawing content, connectors and the text overlay follow, and each element is closed
        /// in reverse order.
        /// </summary>
        public String GenXaml(Pfsenv env, int px, int py, System.Drawing.Rectangle rect, bool bStandAlone, double iconscalex, double iconscaley, int angle, bool iconalone, int stylemode, String currentxaml, List<String> occupiedports = null, bool hidden = false)
        {
            // With icon type 1 the Y scale changes sign, which flips the drawing vertically.
            if (m_icontype == 1) {
                iconscaley = -(iconscaley);
            }

            String code;
            // A lone icon gets a Canvas bound to the Attributes resource; a negative stylemode
            // gives a bare namespaced Canvas; otherwise the Canvas takes the Icon style and
            // declares the yy namespace.
            if (bStandAlone) {
                if (iconalone)
                    code = "<Canvas DataContext=\"{Binding Source={StaticResource Attributes}}\">\r\n";
                else {
                    if (stylemode < 0)
                        code = "<Canvas xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" >\r\n";
                    else
                        code = "<Canvas " + "Style=\"{DynamicResource Icon}\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:yy=\"clr-namespace:PfsCtrl;assembly=PfsCtrl\">\r\n";
                }
            }
            else {
                String iconstyle = "Icon";
                if (stylemode == 1) iconstyle = "Icon1";
                else if (stylemode == 2) iconstyle = "Icon2";
                // Only the ampersand is escaped in the icon name written into the attribute.
                code = "<yy:Icon IconName=\"" + m_sIconName.Replace("&", "&amp;") + "\"";
                if (m_bSmartIcon) {
                    code += " SmartIcon=\"true\"";
                }
                if (KBaseIcon()) {
                    code += " KBaseIcon=\"true\"";
                }
                if (hidden) code += " Visibility=\"Hidden\"";
                code += " Style=\"{DynamicResource " + iconstyle + "}\">\r\n";
            }
            // Rotate and Scale are written at identity and a second TranslateTransform is written
            // at zero; only the first TranslateTransform carries px and py.
            code += "<Canvas.RenderTransform>\r\n";

            code += "<TransformGroup>\r\n";
            code += "<RotateTransform Angle=\"0\"/>";
            code += "<ScaleTransform ScaleX=\"1.0\" ScaleY=\"1.0\"/>";
            code += "<TranslateTransform X=\"" + px.ToString() + "\" Y=\"" + py.ToString() + "\"/>\r\n";
            code += "<TranslateTransform X=\"0\" Y=\"0\"/>\r\n";
            code += "</TransformGroup>\r\n";
            code += "</Canvas.RenderTransform>\r\n";

            if (bStandAlone && stylemode >= 0)
                code += "<Canvas DataContext=\"{Binding Source={StaticResource Attributes}}\">";
            else
                code += "<Canvas>";

            code += "<Canvas.RenderTransform>\r\n";

            code += "<TransformGroup>\r\n";
            double transformscalex = 1;
            int repeatcount = 1;
            double offsetx = 0;
            double offsety = 0;

            // With loaded XAML the scale is worked out from the field (xl, xr, yt, yb) and the
            // rectangle; without it the caller's scales are written unchanged.
            if (m_bXamlCode) {
                float xl, xr, yt, yb;
                m_curIconPhase.getField(out xl, out xr, out yt, out yb);
                if (m_repeat > 0) {
                    // The copy count is the Y/X scale ratio rounded to the nearest whole number;
                    // for example, scales 1 and 3 give 3 copies.
                    repeatcount = (int)(Math.Abs(iconscaley / iconscalex) + 0.5);
                    float axis = yt - yb;
                    float f_length = m_repeat * (repeatcount - 1) / 100f + axis;
                    // Shrinks the Y scale so the stretched, repeated drawing still fits. With yt
                    // 1, yb -1, m_repeat 50 and 3 copies: axis 2, f_length 50*2/100+2 = 3, factor
                    // (2-1)/(3-1) = 0.5, so a Y scale of 3 becomes 1.5.
                    iconscaley = (float)iconscaley * ((axis + yb) / (f_length + yb));
                }
                // The reference side is the width, except for a lone icon in a wide rectangle, or
                // a rotation of plus or minus 90 degrees, where the height is used.
                int size = rect.Width;
                if (iconalone && rect.Height < rect.Width) {
                    size = rect.Height;
                }
                else if (angle == 90 || angle == -90) {
                    size = rect.Height;
                }

                // 100 converts field units to drawing units; a lone icon uses 60, which draws it
                // larger, and measures against the larger of the field's width and height.
                float base1 = 100;
                float dx = xr - xl;
                if (iconalone) {
                    base1 = 60;
                    if (Math.Abs(xr - xl) < Math.Abs(yt - yb)) {
                        dx = yt - yb;
                    }

                    // The offsets are half the field centre relative to dx; for example, xl 0, xr
                    // 2, yb -1, yt 1 gives dx 2, dx2 0.5 and offsetx -0.25 times size, with
                    // offsety 0.
                    float dx2 = (xl + xr) / 4f;
                    float dy2 = (yt + yb) / 4f;
                    offsetx = (double)(0 - dx2 / dx) * size;
                    offsety = (double)(dy2 / dx) * size;
                }
                else if (rect.Height > rect.Width) {
                    size = rect.Height;
                    if (angle == 90 || angle == -90) {
                        size = rect.Width;
                    }
                    dx = yt - yb;
                }
                // Example: a 50-pixel side and a field 0.5 wide give 50 / (0.5 * 100) = 1, so the
                // final scale equals iconscalex.
                transformscalex = (double)size / (dx * base1) * iconscalex;
                double transformscaley = (double)size / (dx * base1) * iconscaley;

                // Invariant formatting keeps a dot as the decimal separator whatever the user's
                // locale, because XAML parses numbers that way.
                code += "<ScaleTransform ScaleX=\"" + transformscalex.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\" ScaleY=\"" + transformscaley.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\" />\r\n";
            }
            else {
                code += "<ScaleTransform ScaleX=\"" + iconscalex.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\" ScaleY=\"" + iconscaley.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\" />\r\n";
            }
            // The rotation follows the scale inside the group, so it turns the already-scaled
            // drawing; only a lone icon gets the centring translation afterwards.
            code += "<RotateTransform Angle=\"" + angle.ToString() + "\" />\r\n";
            if (iconalone)
                code += "<TranslateTransform X=\"" + offsetx.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\" Y=\"" + offsety.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\"/>\r\n";
            code += "</TransformGroup>\r\n";
            code += "</Canvas.RenderTransform>\r\n";

            // A smart icon placed inside a diagram leaves the inner Canvas empty. Otherwise, a
            // smart icon with caller-supplied XAML uses that XAML in place of its stored
            // fragments. With no loaded XAML, the phase draws its own objects inside the
            // rectangle.
            if (!m_bSmartIcon || iconalone || bStandAlone) {
                if (m_bXamlCode) {
                    if (m_bSmartIcon && !String.IsNullOrEmpty(currentxaml)) {
                        code += currentxaml + "\r\n";
                    }
                    else {
                        code += XamlCode(repeatcount) + "\r\n";
                    }
                }
                else {
                    code += m_curIconPhase.GenXaml(env, rect);
                }
            }
            // Connectors are added only for knowledge-base icons in diagram mode, scaled by the X
            // scale computed above (1 when no XAML was loaded).
            if (!bStandAlone && KBaseIcon()) {
                code += m_curIconPhase.GenXamlConnectors(occupiedports, transformscalex);
            }

            code += "</Canvas>";

            // The text overlay sits in its own Canvas with a uniform scale taken from the X
            // scale's absolute value, so mirroring and rotation of the drawing do not apply to the
            // text. Its Y sign is positive for ICON_ICON and negative otherwise.
            if (m_sTextCode != null) {
                //TextCode
                if (transformscalex < 0.0) {
                    transformscalex = -transformscalex;
                }
                double transformscaley = m_icontype == (int)pfsdefine.IconType.ICON_ICON ? transformscalex : -transformscalex;

                code += "<Canvas>";
                code += "<Canvas.RenderTransform>\r\n";
                code += "<ScaleTransform ScaleX=\"" + transformscalex.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\" ScaleY=\"" + transformscaley.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\" />\r\n";
                code += "</Canvas.RenderTransform>\r\n";
                code += m_sTextCode + "\r\n";
                code += "</Canvas>";
            }

            // The closing tag matches the outer element chosen by bStandAlone.
            if (bStandAlone) {
                code += "</Canvas>";
            }
            else {
                code += "</yy:Icon>";
            }
            return code;
        }

        /// <summary>
        /// True only for the knowledge-base icon type when the model name is not FEED, PROD or Tee.
        /// </summary>
        public bool KBaseIcon()
        {
            if (m_icontype != (int)pfsdefine.IconType.ICON_KBASEICON)
                return false;

            if (m_sModelName == "FEED" || m_sModelName == "PROD" || m_sModelName == "Tee")
                return false;

            return true;
        }

        /// <summary>
        /// Returns a `use` element that points at the group "icon.model.name" written by
        /// SaveSvgIcon, with a translate, an optional rotate and a scale. The scale uses only the
        /// field width and a base of 100, with no repeat or lone-icon handling.
        /// </summary>
        public String GenSvg(Pfsenv env, int px, int py, System.Drawing.Rectangle rect, bool bStandAlone, double iconscalex, double iconscaley, int angle, String currentxaml, String id)
        {
            if (m_icontype == 1) {
                iconscaley = -(iconscaley);
            }

            String code = "";
            // A cached conversion is reused except for smart icons, which are converted again each
            // call from currentxaml; after this step m_bSvgCode is always true, so the next block
            // always runs.
            if (!m_bSvgCode || m_bSmartIcon) {
                m_sSVGCode = ConvToSvg(currentxaml);
                m_bSvgCode = true;
            }
            if (m_bSvgCode) {
                float xl, xr, yt, yb;
                m_curIconPhase.getField(out xl, out xr, out yt, out yb);
                int size = rect.Width;
                if (angle == 90 || angle == -90) {
                    size = rect.Height;
                }
                double transformscalex = (double)size / ((xr - xl) * 100) * iconscalex;
                double transformscaley = (double)size / ((xr - xl) * 100) * iconscaley;

                String name = "icon." + m_sModelName + "." + m_sIconName;
                code += "<use id=\"" + id + ":icon\" xlink:href=\"#" + name + "\"";
                code += " transform=\"translate(" + px.ToString() + " " + py.ToString() + ") ";
                if (angle != 0) {
                    code += "rotate(" + angle.ToString() + ")";
                }
                code += "scale(" + transformscalex.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + " " + transformscaley.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + ") ";
                code += "\">";
                code += "</use>";
            }
            return code;
        }

        /// <summary>
        /// Makes sure the SVG conversion exists, then stores it in CDATA under a new Svg child of
        /// the loaded node in namespace ns; a later LoadXml of that node reads it back through its
        /// Svg branch. A node that already has an Svg child is left unchanged.
        /// </summary>
        public void AddSvgCode(String ns)
        {
            if (!m_bSvgCode) {
                m_sSVGCode = ConvToSvg(null);
                m_bSvgCode = true;
            }
            if (m_node.SelectSingleNode("Svg") == null) {
                XmlNode svgnode = m_node.OwnerDocument.CreateElement("Svg", ns);
                XmlCDataSection cdata = m_node.OwnerDocument.CreateCDataSection(m_sSVGCode);
                svgnode.AppendChild(cdata);
                m_node.AppendChild(svgnode);
            }
        }

        /// <summary>
        /// Writes the SVG group definition that GenSvg references. When a list is passed, a name
        /// already in it returns an empty string, so each icon is defined only once across calls
        /// that share the list. A null list turns off this check.
        /// </summary>
        public String SaveSvgIcon(Pfsenv env, bool bStandAlone, List<String> iconlist)
        {
            String code = "";
            String name = m_sModelName + "." + m_sIconName;
            if (iconlist != null) {
                if (iconlist.IndexOf(name) >= 0)
                    return code;
                iconlist.Add(name);
            }

            if (!m_bSvgCode || m_bSmartIcon) {
                m_sSVGCode = ConvToSvg(null);
                m_bSvgCode = true;
            }

            code += "<g id=\"" + "icon." + name + "\">";
            // Diagram mode adds metadata: the field's edges and the ports, converted to device
            // units through env.WcToDvcDelta.
            if (!bStandAlone) {
                float xl, xr, yt, yb;
                m_curIconPhase.getField(out xl, out xr, out yt, out yb);
                int px0;
                env.WcToDvcDelta(xl, out px0);
                int py0, px1, py1;
                env.WcToDvcDelta(yt, out py1);
                env.WcToDvcDelta(xr, out px1);
                env.WcToDvcDelta(yb, out py0);

                code += "<metadata>";
                // Left and top are written negated relative to the converted xl and yt values.
                code += "<left>" + (-px0).ToString() + "</left>";
                code += "<top>" + (-py1).ToString() + "</top>";
                code += "<right>" + px1.ToString() + "</right>";
                code += "<bottom>" + py0.ToString() + "</bottom>";

                //process ports
                int portcount = m_curIconPhase.NumberOfPorts;
                for (int lp2 = 0; lp2 < portcount; lp2++) {
                    IOPort port = m_curIconPhase.GetPort(lp2);
                    float xp, yp;
                    port.GetLocation(out xp, out yp);
                    int portx;
                    env.WcToDvcDelta(xp, out portx);
                    // When the world coordinate is negative, the converted value is negated.
                    if (xp < 0.0f) portx = -portx;

                    int porty;
                    env.WcToDvcDelta(yp, out porty);
                    if (yp < 0.0f) porty = -porty;

                    int angle = port.GetAngle();

                    code += "<port id=\"" + port.PortName + "\" iotype=\"" + port.IOtype.ToString() + "\" ";
                    if (!String.IsNullOrEmpty(port.DefPort)) {
                        code += "def=\"" + port.DefPort + "\" ";
                    }

                    // Y is written negated, so a port above the origin in world units ends up with
                    // a smaller SVG y.
                    code += "x=\"" + portx.ToString() + "\" y=\"" + (-porty).ToString() + "\" angle=\"" + angle.ToString() + "\"/>";
                }

                code += "</metadata>";
            }

            code += m_sSVGCode;
            code += "</g>";
            return code;
        }

        /// <summary>
        /// Builds a rectangle in hundredths of field units, with the top edge's Y sign flipped, and
        /// lets the phase draw into it. Example: field -0.5..0.5 by 1..-1 gives X -50, Y -100,
        /// width 100, height 200. The int casts truncate fractions.
        /// </summary>
        public String GenXaml2(Pfsenv env)
        {
            //get bounding size
            float xl, xr, yt, yb;
            m_curIconPhase.getField(out xl, out xr, out yt, out yb);
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle();
            rect.X = (int)(xl * 100);
            rect.Y = -(int)(yt * 100);
            rect.Width = (int)((xr - xl) * 100);
            rect.Height = (int)((yt - yb) * 100);

            return m_curIconPhase.GenXaml(env, rect);
        }

        /// <summary>
        /// Appends an Icon element to rootNode. In XAML mode it carries Dimension, Port and Xaml
        /// (from GenXaml2) children, which LoadXml reads back through its Dimension, Port and Xaml
        /// branches. Otherwise only a Code child holding m_sCode is written.
        /// </summary>
        public void GenXml(XmlDocument doc, XmlNode rootNode, Pfsenv env, bool bXamlMode)
        {
            XmlNode node = doc.CreateElement("Icon");
            XmlAttribute xmlattr = doc.CreateAttribute("name");
            xmlattr.Value = m_sIconName;
            node.Attributes.Append(xmlattr);
            XmlNode subnode;
            XmlCDataSection cdata;
            if (bXamlMode) {
                float xl, xr, yt, yb;
                m_curIconPhase.getField(out xl, out xr, out yt, out yb);

                XmlNode dimensionnode = doc.CreateElement("Dimension");
                xmlattr = doc.CreateAttribute("Left");
                xmlattr.Value = xl.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                dimensionnode.Attributes.Append(xmlattr);
                xmlattr = doc.CreateAttribute("Right");
                xmlattr.Value = xr.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                dimensionnode.Attributes.Append(xmlattr);
                xmlattr = doc.CreateAttribute("Top");
                xmlattr.Value = yt.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                dimensionnode.Attributes.Append(xmlattr);
                xmlattr = doc.CreateAttribute("Bottom");
                xmlattr.Value = yb.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                dimensionnode.Attributes.Append(xmlattr);

                node.AppendChild(dimensionnode);

                int portcount = m_curIconPhase.NumberOfPorts;
                for (int lp2 = 0; lp2 < portcount; lp2++) {
                    IOPort port = m_curIconPhase.GetPort(lp2);

                    XmlNode portnode = doc.CreateElement("Port");
                    xmlattr = doc.CreateAttribute("name");
                    xmlattr.Value = port.PortName;
                    portnode.Attributes.Append(xmlattr);
                    xmlattr = doc.CreateAttribute("type");
                    xmlattr.Value = port.IOtype.ToString();
                    portnode.Attributes.Append(xmlattr);
                    xmlattr = doc.CreateAttribute("attrib");
                    // LoadXml keeps only the first character of this value when it reads the port
                    // back.
                    xmlattr.Value = port.Attrib(0, true).ToString();
                    portnode.Attributes.Append(xmlattr);

                    float portx, porty;
                    port.GetLocation(out portx, out porty);

                    xmlattr = doc.CreateAttribute("x");
                    xmlattr.Value = portx.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    portnode.Attributes.Append(xmlattr);
                    xmlattr = doc.CreateAttribute("y");
                    xmlattr.Value = porty.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    portnode.Attributes.Append(xmlattr);

                    node.AppendChild(portnode);
                }
            }

            if (bXamlMode) {
                subnode = doc.CreateElement("Xaml");
                String code = GenXaml2(env);
                cdata = doc.CreateCDataSection(code);
            }
            else {
                subnode = doc.CreateElement("Code");
                cdata = doc.CreateCDataSection(m_sCode);
            }
            subnode.AppendChild(cdata);
            node.AppendChild(subnode);

            rootNode.AppendChild(node);
        }

        /// <summary>
        /// Resets the phase, flags and cached content, then reads the children in document order;
        /// later children of the same kind overwrite the field or overlay set by earlier ones. It
        /// ends with PostCompile and records the node.
        /// </summary>
        public void LoadXml(XmlNode root)
        {
            m_curIconPhase.Clear();
            m_bSmartIcon = m_bXamlCode = m_bSvgCode = m_bAutoStreamIcon = false;
            m_xamlcode = null; m_sTextCode = null; m_sSVGCode = null; m_context = null;
            // The y prefix lets the count include both unqualified and namespaced Xaml elements,
            // so the fragment arrays have a slot for each one.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(root.OwnerDocument.NameTable);
            nsmgr.AddNamespace("y", "http://localhost/pfs");

            // Having the attribute is enough, whatever its value.
            if (root.Attributes["smarticon"] != null) {
                m_bSmartIcon = true;
            }
            if (root.Attributes["displayName"] != null) {
                m_sDisplayName = root.Attributes["displayName"].Value;
            }
            if (root.Attributes["key"] != null) {
                m_sKey = root.Attributes["key"].Value;
            }

            // Load displayName and key from the parent model node, if unavailable from icon node.
            if (m_icontype == (int)pfsdefine.IconType.ICON_KBASEICON) {
                if ((m_sModelName == "KBase" && m_sIconName.StartsWith("PIP_")) || (m_sModelName == "KBase" && m_sIconName.StartsWith("INS_CV"))) {
                    // Both names are okay because it's KBase icon container.
                    m_bAutoStreamIcon = true;
                }
                else if (m_sModelName.StartsWith("PIP_") || m_sModelName.StartsWith("INS_CV")) {
                    // Either name doesn't work if it's actual model.
                    m_bAutoStreamIcon = true;
                }

                if (m_sModelName != "KBase") {
                    if (root.ParentNode != null && root.ParentNode.Attributes != null && root.ParentNode.Attributes["displayName"] != null)
                        m_sDisplayName = root.ParentNode.Attributes["displayName"].Value;
                    if (root.ParentNode != null && root.ParentNode.Attributes != null && root.ParentNode.Attributes["key"] != null)
                        m_sKey = root.ParentNode.Attributes["key"].Value;
                }
            }

            //count
            XmlNodeList list = root.SelectNodes("Xaml | y:Xaml", nsmgr);
            if (list.Count > 0) {
                m_xamlcode = new String[list.Count];
                m_repeats = new String[list.Count];
                m_relatives = new String[list.Count];
            }
            // The repeat sum is rebuilt from zero on every load, so reloading does not double it.
            m_repeat = 0;
            int codecnt = 0;
            //load the content
            foreach (XmlNode un in root.ChildNodes) {
                // The ABE process icon type reads ports in the objindex/angle format; every other
                // type reads the direction/portType format.
                if (un.Name == "Ports") {
                    if (m_icontype == (int)pfsdefine.IconType.ICON_ABEPROCESSICON)
                        LoadABEPorts(un);
                    else 
                        LoadKBasePorts(un);
                }
                else if (un.Name == "Code") {
                    m_sCode = un.InnerText;
                }
                else if (un.Name == "Xaml") {
                    m_bXamlCode = true;
                    // Fragments fill the arrays in document order; codecnt stays in step with the
                    // slots that the count above allocated.
                    m_xamlcode[codecnt] = un.InnerText;
                    if (un.Attributes["repeat"] != null) {
                        m_repeats[codecnt] = un.Attributes["repeat"].Value;
                        int rep = int.Parse(un.Attributes["repeat"].Value);
                        m_repeat += rep;
                    }
                    if (un.Attributes["relative"] != null) {
                        m_relatives[codecnt] = un.Attributes["relative"].Value;
                    }
                    codecnt++;
                }
                else if (un.Name == "XamlText") {
                    // XamlText alone also marks the icon as having XAML, so IsEmpty becomes false
                    // even without Xaml fragments.
                    m_bXamlCode = true;
                    m_sTextCode = un.InnerText;
                }
                else if (un.Name == "Svg") {
                    m_bSvgCode = true;
                    // Stored SVG is reused by GenSvg and SaveSvgIcon, except for smart icons,
                    // which are converted again.
                    m_sSVGCode = un.InnerText;
                }
                else if (un.Name == "Context") {
                    // Keeps the Context node for callers and makes the icon smart.
                    m_context = un;
                    m_bSmartIcon = true;
                }
                else if (un.Name == "Dimension") {
                    // Dimension values are already in field units, matching what GenXml writes, so
                    // they are not divided.
                    float xl = float.Parse(un.Attributes["Left"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    float xr = float.Parse(un.Attributes["Right"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    float yt = float.Parse(un.Attributes["Top"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    float yb = float.Parse(un.Attributes["Bottom"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    m_curIconPhase.SetField(xl, xr, yt, yb);
                }
                else if (un.Name == "Range") {
                    // Integrate Range and Field tag in case models are defined in Xaml by default.
                    float base1 = 100; // Keep this value 100.
                    // Range values are in hundredths and are divided by 100; for ICON_ICON the Y
                    // axis is also flipped, so MinY -50 and MaxY 30 become yt 0.5 and yb -0.3.
                    float xl = float.Parse(un.Attributes["MinX"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                    float xr = float.Parse(un.Attributes["MaxX"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                    float yt, yb;
                    if (m_icontype == (int)pfsdefine.IconType.ICON_ICON) {
                        yb = -float.Parse(un.Attributes["MaxY"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                        yt = -float.Parse(un.Attributes["MinY"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                    }
                    else {
                        yt = float.Parse(un.Attributes["MaxY"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                        yb = float.Parse(un.Attributes["MinY"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                    }
                    m_curIconPhase.SetField(xl, xr, yt, yb);
                }
                else if (un.Name == "Field") {
                    float base1 = 100;
                    float xl = float.Parse(un.Attributes["MinX"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                    float xr = float.Parse(un.Attributes["MaxX"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                    float yt = float.Parse(un.Attributes["MaxY"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                    float yb = float.Parse(un.Attributes["MinY"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) / base1;
                    // Field adds one more field through AddField instead of replacing the main
                    // field, and it is never Y-flipped.
                    m_curIconPhase.AddField(xl, xr, yt, yb);
                }
                else if (un.Name == "Anchor") {
                    //load
                    if (un.Attributes["handle"].Value == "True") {
                        m_bSmartIcon = true;
                    }
                }
                else if (un.Name == "LabelAt") {
                    float scale = 1.0f;
                    // Knowledge-base label coordinates are multiplied by 25, the same factor
                    // LoadKBasePorts applies to port positions.
                    if (KBaseIcon())
                        scale = 25.0f;
                    float x = float.Parse(un.Attributes["x"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) * scale;
                    float y = float.Parse(un.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) * scale;
                    m_curIconPhase.setLabelPos(x, y);
                }
                else if (un.Name == "Port") {
                    IOPort port = new IOPort(un.Attributes["name"].Value);
                    if (un.Attributes["type"] != null) {
                        port.IOtype = int.Parse(un.Attributes["type"].Value);
                    }
                    if (un.Attributes["attrib"] != null) {
                        // Only the first character of attrib is used, upper-cased for output
                        // ports.
                        char attrib = un.Attributes["attrib"].Value[0];
                        if (port.IOtype == PfsDef.OUTPUT) attrib = Char.ToUpper(attrib);
                        port.Attribute = attrib;
                    }
                    if (un.Attributes["moniker"] != null) {
                        port.Moniker = un.Attributes["moniker"].Value;
                    }
                    float x = float.Parse(un.Attributes["x"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    // An x above 1E+10 marks a port that is parsed but never added to the phase.
                    bool nodraw = x > 1E+10;
                    float y = float.Parse(un.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    // When x2 is present, y2 must be present too; the port then spans a range
                    // instead of sitting at a single point.
                    if (un.Attributes["x2"] != null) {
                        float x2 = float.Parse(un.Attributes["x2"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                        float y2 = float.Parse(un.Attributes["y2"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                        port.Range(x, y, x2, y2);
                    }
                    else {
                        port.At(x, y);
                    }
                    if (un.Attributes["def"] != null) {
                        port.DefPort = un.Attributes["def"].Value;
                        // A def or group attribute on any port turns on auto-stream for the whole
                        // icon.
                        m_bAutoStreamIcon = true;
                    }
                    if (un.Attributes["group"] != null) {
                        port.Group = un.Attributes["group"].Value;
                        m_bAutoStreamIcon = true;
                    }
                    if (!nodraw) {
                        m_curIconPhase.AddObject(port);
                    }
                }
            }
            // Runs once, after every object has been added; m_node is recorded last so ReloadXml
            // can repeat the same load.
            m_curIconPhase.PostCompile();
            m_node = root;
        }

        /// <summary>
        /// Needs an earlier LoadXml or XmlNode assignment; with a null node it fails on the first
        /// attribute lookup.
        /// </summary>
        public void ReloadXml()
        {
            LoadXml(m_node);
        }

        /// <summary>
        /// Clears every phase but keeps the fragments, flags and cached SVG.
        /// </summary>
        public void Clear()
        {
            //clear all the phases
            foreach (IconPhase phase in m_IconPhase) {
                phase.Clear();
            }
        }

        public void AddObject(Display obj)
        {
            m_curIconPhase.AddObject(obj);
        }

        public void PostCompile()
        {
            m_curIconPhase.PostCompile();
        }

        /// <summary>
        /// Reads ports in the direction/portType format. IOtype is 2 minus the direction, so
        /// direction 0, 1 and 2 give 2, 1 and 0. Positions are multiplied by 25.
        /// </summary>
        void LoadKBasePorts(XmlNode root)
        {
            foreach (XmlNode port in root.ChildNodes) {
                if (port.Name == "Port") {
                    string portName = port.Attributes["name"].Value;
                    IOPort ioport = new IOPort(portName);
                    ioport.IOtype = 2 - int.Parse(port.Attributes["direction"].Value); //if it equals to 2, assuming as inout port.
                    ioport.PortType = port.Attributes["portType"].Value;

                    if (port.Attributes["dx"] != null) {
                        int dx = int.Parse(port.Attributes["dx"].Value);
                        int dy = int.Parse(port.Attributes["dy"].Value);
                        char attrib;
                        // A horizontal offset gives r or l from the sign of dx; any vertical
                        // offset gives u for positive dy and d for negative. For example, dx 0, dy
                        // -1 gives 'd'.
                        if (dy == 0) {
                            attrib = (dx > 0) ? 'r' : 'l';
                        }
                        else {
                            attrib = (dy > 0) ? 'u' : 'd';
                        }
                        if (ioport.IOtype == PfsDef.OUTPUT) attrib = Char.ToUpper(attrib);
                        ioport.Attribute = attrib;
                        // Arrangement of label position is important to draw streams clearly.
                        if (m_bAutoStreamIcon) {
                            // These Inlet and Outlet are omitted when output, but they are important to determine stream line positions.
                            if (portName == "Inlet" || portName == "Outlet") {
                                ioport.DefPort = attrib.ToString();
                            }
                        }
                    }

                    if (port.Attributes["x"] != null) {
                        float base1 = 25;
                        float x = float.Parse(port.Attributes["x"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) * base1;
                        float y = float.Parse(port.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) * base1;
                        ioport.At(x, y);
                    }

                    if (port.Attributes["def"] != null) { //Label also display on screen.
                        ioport.DefPort = port.Attributes["def"].Value;
                        m_bAutoStreamIcon = true;
                    }

                    m_curIconPhase.AddObject(ioport);
                }
            }
        }

        /// <summary>
        /// Reads ABE ports. The direction comes from the lower-cased name: an inlet prefix or an in
        /// suffix means input, an outlet prefix or an out suffix means output, and anything else
        /// gets -1. For example, "Outlet2" is output and "Vent" is -1.
        /// </summary>
        void LoadABEPorts(XmlNode root)
        {
            foreach (XmlNode port in root.ChildNodes) {
                if (port.Name == "Port") {
                    string portName = port.Attributes["name"].Value;
                    int objectIndex = int.Parse(port.Attributes["objindex"].Value);

                    string portStyle = port.Attributes["tooltip"].Value;
                    int angle = int.Parse(port.Attributes["angle"].Value);
                    IOPort ioport = new IOPort(portName);
                    string lowerName = portName.ToLower();
                    if (lowerName.StartsWith("inlet") || lowerName.EndsWith("in")) {
                        ioport.IOtype = PfsDef.INPUT;
                    }
                    else if (lowerName.StartsWith("outlet") || lowerName.EndsWith("out")) {
                        ioport.IOtype = PfsDef.OUTPUT;
                    }
                    else {
                        ioport.IOtype = -1;
                    }

                    // Coordinates are in hundredths, and Y is negated to turn the downward screen
                    // axis into the upward field axis.
                    float x = float.Parse(port.Attributes["x"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) * 0.01f;
                    float y = float.Parse(port.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat) * -0.01f;
                    ioport.At(x, y);
                    char attrib = ' ';
                    // Only exact angles 0, 180, 90 and 270 map to r, l, u and d; any other angle
                    // leaves a blank attribute.
                    if (angle == 0) attrib = 'r';
                    if (angle == 180) attrib = 'l';
                    if (angle == 90) attrib = 'u';
                    if (angle == 270) attrib = 'd';
                    if (ioport.IOtype == PfsDef.OUTPUT) attrib = Char.ToUpper(attrib);
                    ioport.Attribute = attrib;

                    m_curIconPhase.AddObject(ioport);
                }
            }
        }

        String GetString(String line, ref int pos)
        {
            while (pos < line.Length && line[pos] == ' ') pos++; //Skip white space
            if (pos == line.Length)
                return "";
            int startpos = pos;
            while (pos < line.Length && line[pos] != ' ') pos++; //Parse string
            return line.Substring(startpos, pos - startpos);
        }

        public int GetCycle { get { return m_phases; } }

        public int CurrentPhase
        {
            set
            {
                // An index at or above the phase count is ignored and the current phase stays the
                // same.
                if (value < m_phases)
                    m_curIconPhase = (IconPhase)m_IconPhase[value];
            }
        }

        public void getField(out float xl, out float xr, out float yt, out float yb)
        {
            m_curIconPhase.getField(out xl, out xr, out yt, out yb);
        }

        public int FieldsCount { get { return m_curIconPhase.FieldsCount; } }

        public void GetField(int ith, out double xl, out double yt, out double xr, out double yb)
        {
            m_curIconPhase.GetField(ith, out xl, out yt, out xr, out yb);
        }

        public void getLabelPos(out float x, out float y)
        {
            m_curIconPhase.getLabelPos(out x, out y);
        }

        public void Draw(System.Drawing.Graphics g, Pfsenv env)
        {
            // env.m_curIcon is set before drawing so the phase can reach this icon through env
            // while it draws.
            env.m_curIcon = this;
            m_curIconPhase.Draw(g, env);
        }

        public void Draw(System.Drawing.Graphics g, Pfsenv env, System.Drawing.Rectangle rect, int clock)
        {
            env.m_curIcon = this;
            int phase = 0;
            // The clock picks the phase in rotation; with one phase the result is always phase 0.
            if (m_phases > 1)
                phase = clock % m_phases;
            ((IconPhase)m_IconPhase[phase]).Draw(g, env, rect);
        }

        public int NumberOfPorts { get { return m_curIconPhase.NumberOfPorts; } }

        public IOPort GetPort(int index)
        {
            return m_curIconPhase.GetPort(index);
        }

        public IOPort AddIconPort(String name, int IOtype, char attrib, double x, double y)
        {
            // Output ports get upper-case attribute letters, as they do in the XML loaders.
            if (IOtype == PfsDef.OUTPUT) attrib = Char.ToUpper(attrib);
            return m_curIconPhase.AddPort(name, IOtype, attrib, x, y);
        }

        private String ConvToSvg(String currentxaml)
        {
            // Fragments can be several sibling elements, so they are wrapped in one root element
            // to parse; malformed fragment XAML makes LoadXml throw. Smart icons convert the
            // caller's current XAML when one is given, and everything else uses the stored
            // fragments emitted once each.
            XmlDocument doc = new XmlDocument();
            if (m_bSmartIcon && !String.IsNullOrEmpty(currentxaml)) {
                doc.LoadXml("<root>" + currentxaml + "</root>");
            }
            else {
                doc.LoadXml("<root>" + XamlCode(1) + "</root>");
            }

            return SVGConverter.ConvElements("", doc.DocumentElement);
        }
    }
}
