/*
 * Holds one drawing instruction of an icon path and either draws it with GDI+, turns it into a
 * XAML fragment, or widens a bounding box with it. Callers set an element kind with one of the
 * setter methods, then replay a path's elements in order through Draw, GenXaml or getRange,
 * passing the same Path each time. The Path carries shared state between elements: the current
 * point, default colors and line type, a vertex countdown for polygons, and reusable Box, Ellipse,
 * Polygon and Text objects. A polygon element must come before its vertex elements, and a text
 * element before the font element that draws it.
 */
using System;
using System.Drawing;

namespace pfsicon
{
    public class PathElem
    {
        /// <summary>
        /// World-space coordinates: m_x/m_y are the move or text point, and they hold the font size
        /// for a font element; m_x1..m_y2 are the corners of a box or line, or the center and radii
        /// of an ellipse.
        /// </summary>
        private float m_x, m_y, m_x1, m_y1, m_x2, m_y2, m_x3, m_y3;
        /// <summary>
        /// The text to draw for a text element, or the face name for a font element.
        /// </summary>
        private string m_sStr;
        /// <summary>
        /// m_type selects the branch in Draw, GenXaml and getRange. m_mode is the ellipse mode, the
        /// polygon vertex count or the font style, depending on m_type.
        /// </summary>
        private int m_mode, m_type;
        /// <summary>
        /// A negative color, fill color or line type means the Path's default is used when drawing.
        /// Font stores its orientation in m_linetype, and a negative m_linetype makes a text
        /// element skip path.ConvCoord.
        /// </summary>
        private int m_fillmode, m_color, m_fillcolor, m_linetype;
        /// <summary>
        /// Device coordinates written as a side effect of Draw and GenXaml; they are overwritten on
        /// every call.
        /// </summary>
        private int m_ix, m_iy, m_ix1, m_iy1, m_ix2, m_iy2, m_ix3, m_iy3;

        /// <summary>
        /// Creates an element of kind 0 at the origin with all attributes zero.
        /// </summary>
        public PathElem()
        {
            m_type = 0;
            m_x = m_y = m_x1 = m_y1 = m_x2 = m_y2 = m_x3 = m_y3 = 0.0f;
            m_fillmode = 0; m_color = 0; m_fillcolor = 0;
            m_linetype = 0;
        }

        /// <summary>
        /// Sets the kind and its single point; the other coordinates and the attributes stay zero.
        /// </summary>
        public PathElem(int type, float x, float y)
        {
            m_type = type;
            m_x = x; m_y = y;
            m_x1 = m_y1 = m_x2 = m_y2 = m_x3 = m_y3 = 0.0f;
            m_fillmode = 0; m_color = 0; m_fillcolor = 0;
            m_linetype = 0;
        }

        public void Line(float xl, float yt, float xr, float yb)
        {
            m_type = 15;
            m_x1 = xl; m_y1 = yt; m_x2 = xr; m_y2 = yb;
        }

        public void Box(float xl, float yt, float xr, float yb)
        {
            m_type = 10;
            m_x1 = xl; m_y1 = yt; m_x2 = xr; m_y2 = yb;
        }

        /// <summary>
        /// The radii are stored in m_x2/m_y2. Draw later adds them to the center to get the
        /// opposite corner.
        /// </summary>
        public void Ellipse(float xc, float yc, float rx, float ry, int mode)
        {
            m_type = 11;
            m_x1 = xc; m_y1 = yc; m_x2 = rx; m_y2 = ry;
            m_mode = mode;
        }

        /// <summary>
        /// The element stores only the vertex count; the vertices come from the move and line-by
        /// elements that follow it. A closed polygon uses kind 12 and an open one uses kind 17.
        /// </summary>
        public void Polygon(int nVertices, bool bClosed)
        {
            m_type = bClosed ? 12 : 17;
            m_mode = nVertices;
        }

        public void Text(float x, float y, string sText)
        {
            m_type = 13;
            m_x = x; m_y = y;
            m_sStr = sText;
        }

        /// <summary>
        /// Changes only the attributes and leaves the kind and coordinates as they are, so it can
        /// be called before or after a shape setter.
        /// </summary>
        public void Attribute(int fillmode, int color, int fillcolor, int linetype)
        {
            m_fillmode = fillmode;
            m_color = color; m_fillcolor = fillcolor;
            m_linetype = linetype;
        }

        /// <summary>
        /// Reuses the generic fields: size goes in m_x, style in m_mode and orientation in
        /// m_linetype. The corner fields are cleared.
        /// </summary>
        public void Font(string sFontName, float size, int orientation, int style)
        {
            m_type = 14;
            m_sStr = sFontName;
            m_x = size; m_mode = style; m_linetype = orientation;
            m_x1 = m_x2 = 0.0f;
            m_y1 = m_y2 = 0.0f;
        }

        //draw set to picture box
        public void Draw(Graphics g, Pfsenv env, Path path)
        {
            // The primary point is converted for every kind, so m_ix/m_iy hold this element's
            // device position before the switch. The text branch reads xx/yy from here.
            path.ConvCoord(m_x, m_y, out float xx, out float yy);
            env.WcToDvc(xx, yy, out m_ix, out m_iy);

            switch (m_type)
            {
                case 0:// move
                case 1: // line by
                    // While a polygon countdown is running, move and line-by elements are used as
                    // vertices instead of being drawn. Vertices fill the array in order: with 4
                    // vertices the counter runs 4,3,2,1, so ip runs 0,1,2,3. The polygon is drawn
                    // when the last vertex arrives.
                    if (path.m_nPolygonCounter > 0)
                    {
                        Polygon pol = path.m_Polygon;
                        int ip = pol.m_Nvertices - path.m_nPolygonCounter;
                        pol.m_Pts[ip].X = m_ix;
                        pol.m_Pts[ip].Y = m_iy;
                        // The element kind (0 or 1) is kept per vertex as its flag.
                        pol.m_Flags[ip] = (byte)m_type;
                        if (--path.m_nPolygonCounter == 0) // completed
                        {
                            pol.CheckSpecialCase();
                            pol.DrawInDVC(g, env, 0, 0);
                        }
                        break;
                    }
                    // A line-by draws from the Path's current point to the new point. A move only
                    // updates the current point.
                    if (m_type == 1)
                    {
                        int color = (m_color < 0) ? path.m_color : m_color;
                        Pen pen = env.UsePen(color);
                        g.DrawLine(pen, path.m_curX, path.m_curY, m_ix, m_iy);
                    }
                    path.m_curX = m_ix;
                    path.m_curY = m_iy;
                    break;
                case 10: // box			
                    if (path.m_Box == null) path.m_Box = new Box();
                    Box box = path.m_Box;
                    path.ConvCoord(m_x1, m_y1, out xx, out yy);
                    path.ConvCoord(m_x2, m_y2, out float x2, out float y2);
                    env.WcToDvc(xx, yy, out m_ix1, out m_iy1);
                    env.WcToDvc(x2, y2, out m_ix2, out m_iy2);
                    box.m_x = xx; box.m_y = yy; // set world coordinates
                    box.m_x2 = x2; box.m_y2 = y2;
                    // When the fill mode is above 1 and the path's modifier is 3, 4, 6 or 7, fill
                    // modes 2 and 3 are swapped. Any other mode in that case becomes 2; for
                    // example, fill mode 5 becomes 2.
                    if (m_fillmode > 1 &&
                        (path.m_curModifier == 3 || path.m_curModifier == 4 ||
                        path.m_curModifier == 6 || path.m_curModifier == 7))
                    { // rotated
                        box.m_nFill = (byte)((m_fillmode == 2) ? 3 : 2);
                    }
                    else box.m_nFill = (byte)m_fillmode;
                    // A fill of 2 or more is kept only when bit 256 of env.m_modifier is set and
                    // env.m_b3DOn is true.
                    if (box.m_nFill >= 2)
                    {
                        if ((env.m_modifier & 256) == 0 || !env.m_b3DOn)
                            box.m_nFill = 0;  // if 3D mode is off
                    }
                    int c = (m_color < 0) ? path.m_color : m_color;
                    box.m_color = (byte)c;
                    c = (m_fillcolor < 0) ? path.m_fillcolor : m_fillcolor;
                    box.m_fillcolor = (byte)c;
                    box.m_linetype = (byte)((m_linetype < 0) ? path.m_linetype : m_linetype);
                    box.ToDvc(env);
                    box.DrawInDVC(g, env, 0, 0);
                    break;
                case 11: // ellipse
                    if (path.m_Ellipse == null) path.m_Ellipse = new Ellipse();
                    Ellipse ell = path.m_Ellipse;
                    path.ConvCoord(m_x1, m_y1, out ell.m_x, out ell.m_y);
                    // The second point is center plus radii. For example, center (1,2) with radii
                    // (3,1) gives (4,3).
                    path.ConvCoord(m_x1 + m_x2, m_y1 + m_y2, out ell.m_x2, out ell.m_y2);
                    ell.SetMode(m_mode, path.m_curModifier);
                    ell.m_nFill = (byte)m_fillmode;
                    // Unlike the box branch, only bit 256 is tested here; env.m_b3DOn is not
                    // checked.
                    if (ell.m_nFill >= 2 && (env.m_modifier & 256) == 0)
                        ell.m_nFill = 0; // if 3D mode is off
                    c = (m_color < 0) ? path.m_color : m_color;
                    ell.m_color = (byte)c;
                    c = (m_fillcolor < 0) ? path.m_fillcolor : m_fillcolor;
                    ell.m_fillcolor = (byte)c;
                    ell.m_linetype = (byte)((m_linetype < 0) ? path.m_linetype : m_linetype);
                    ell.ToDvc(env);
                    ell.DrawInDVC(g, env, 0, 0);
                    break;
                case 12: // polygon
                case 17:
                    // The Polygon object is created once per Path and then reused, so its closed
                    // or open setting comes from the first polygon element. Its arrays are rebuilt
                    // here for each new vertex count.
                    if (path.m_Polygon == null) path.m_Polygon = new Polygon(m_type == 12);
                    Polygon pol2 = path.m_Polygon;
                    pol2.m_Nvertices = m_mode;
                    pol2.m_Pts = new Point[m_mode];
                    pol2.m_Flags = new byte[m_mode];
                    pol2.m_size = m_mode;
                    path.m_nPolygonCounter = m_mode;
                    pol2.m_nFill = (byte)m_fillmode;
                    // Only fill modes 2 to 10 are cleared when bit 256 is off. Higher modes are
                    // kept.
                    if (pol2.m_nFill <= 10 && pol2.m_nFill >= 2 && (env.m_modifier & 256) == 0)
                        pol2.m_nFill = 0;
                    c = (m_color < 0) ? path.m_color : m_color;
                    pol2.m_color = (byte)c;
                    // Only a closed polygon sets a fill color; an open one keeps the fill color
                    // left on the reused object.
                    if (m_type == 12)
                    {
                        c = (m_fillcolor < 0) ? path.m_fillcolor : m_fillcolor;
                        pol2.m_fillcolor = (byte)c;
                    }
                    pol2.m_linetype = (byte)((m_linetype < 0) ? path.m_linetype : m_linetype);
                    break;
                case 13: // text
                    if (path.m_Text == null) path.m_Text = new Text();
                    Text text = path.m_Text;
                    // A negative m_linetype means the text point is used directly as world
                    // coordinates, without path.ConvCoord.
                    if(m_linetype < 0)
                    {
                        xx = m_x; yy = m_y;
                        env.WcToDvc(xx, yy, out m_ix, out m_iy);
                    }
                    // Text is only stored at this point. It is drawn by the font element that
                    // follows.
                    text.m_x0 = xx;
                    text.m_y0 = yy;
                    text.m_ix0 = m_ix;
                    text.m_iy0 = m_iy;
                    string ss = m_sStr;
                    // The placeholder "$MODELNAME" is replaced with the current icon's model name
                    // when an icon is set.
                    if (ss == "$MODELNAME" && env.m_curIcon != null)
                        ss = env.m_curIcon.m_sModelName;
                    text.m_sText = ss;
                    c = (m_color < 0) ? path.m_color : m_color;
                    text.m_color = (byte)c;
                    break;
                case 14: // font
                    // A font element with no earlier text element draws nothing.
                    if (path.m_Text == null) break;
                    // Converts the world-space size to pixels, rounded to the nearest integer. For
                    // example, size 12 at scale 2 gives (12+1)/2 = 6.5, which becomes 6. A result
                    // of 0 skips drawing.
                    int size = (int)((m_x + env.m_scale * 0.5f) / env.m_scale);
                    if (size == 0) break;
                    Text text2 = path.m_Text;
                    text2.m_Font = env.m_drawtool.GetFont(m_sStr, size, m_linetype, m_mode);
                    text2.ToDvc(env);
                    text2.DrawInDVC(g, env, 0, 0);
                    break;
                case 15: // line
                    path.ConvCoord(m_x1, m_y1, out xx, out yy);
                    path.ConvCoord(m_x2, m_y2, out x2, out y2);
                    env.WcToDvc(xx, yy, out m_ix1, out m_iy1);
                    env.WcToDvc(x2, y2, out m_ix2, out m_iy2);
                    c = (m_color < 0) ? path.m_color : m_color;
                    Pen pen3 = env.UsePen(c);
                    g.DrawLine(pen3, m_ix1, m_iy1, m_ix2, m_iy2);
                    break;
                default:
                    break;
            }
        }

        public string GenXaml(Pfsenv env, Path path)
        {
            string sXaml = "";
            path.ConvCoord(m_x, m_y, out float xx, out float yy);
            env.WcToDvc(xx, yy, out m_ix, out m_iy);

            switch (m_type)
            {
                case 0:// move
                case 1: // line by
                    // Vertex collection works the same as in Draw. Outside a polygon, move and
                    // line-by produce no output and do not update the current point.
                    if (path.m_nPolygonCounter > 0)
                    {
                        Polygon pol = path.m_Polygon;
                        int ip = pol.m_Nvertices - path.m_nPolygonCounter;
                        pol.m_Pts[ip].X = m_ix;
                        pol.m_Pts[ip].Y = m_iy;
                        pol.m_Flags[ip] = (byte)m_type;
                        if (--path.m_nPolygonCounter == 0) // completed
                        {
                            pol.CheckSpecialCase();
                            sXaml += pol.GenXaml(env);
                        }
                    }
                    break;
                case 10: // box			
                    if (path.m_Box == null) path.m_Box = new Box();
                    Box box = path.m_Box;
                    path.ConvCoord(m_x1, m_y1, out xx, out yy);
                    path.ConvCoord(m_x2, m_y2, out float x2, out float y2);
                    env.WcToDvc(xx, yy, out m_ix1, out m_iy1);
                    env.WcToDvc(x2, y2, out m_ix2, out m_iy2);
                    box.m_x = xx; box.m_y = yy; // set world coordinates
                    box.m_x2 = x2; box.m_y2 = y2;
                    if (m_fillmode > 1 &&
                        (path.m_curModifier == 3 || path.m_curModifier == 4 ||
                        path.m_curModifier == 6 || path.m_curModifier == 7))
                    { // rotated
                        box.m_nFill = (byte)((m_fillmode == 2) ? 3 : 2);
                    }
                    else box.m_nFill = (byte)m_fillmode;
                    if (box.m_nFill >= 2)
                    {
                        if ((env.m_modifier & 256) == 0 || !env.m_b3DOn)
                            box.m_nFill = 0;  // if 3D mode is off
                    }
                    // Attribute inheritance and the fill rules match the box branch of Draw, so
                    // the two branches should be changed together.
                    int c = (m_color < 0) ? path.m_color : m_color;
                    box.m_color = (byte)c;
                    c = (m_fillcolor < 0) ? path.m_fillcolor : m_fillcolor;
                    box.m_fillcolor = (byte)c;
                    box.m_linetype = (byte)((m_linetype < 0) ? path.m_linetype : m_linetype);
                    box.ToDvc(env);
                    sXaml += box.GenXaml(env);
                    break;
                case 11: // ellipse
                    if (path.m_Ellipse == null) path.m_Ellipse = new Ellipse();
                    Ellipse ell = path.m_Ellipse;
                    path.ConvCoord(m_x1, m_y1, out ell.m_x, out ell.m_y);
                    path.ConvCoord(m_x1 + m_x2, m_y1 + m_y2, out ell.m_x2, out ell.m_y2);
                    ell.SetMode(m_mode, path.m_curModifier);
                    ell.m_nFill = (byte)m_fillmode;
                    if (ell.m_nFill >= 2 && (env.m_modifier & 256) == 0)
                        ell.m_nFill = 0; // if 3D mode is off
                    c = (m_color < 0) ? path.m_color : m_color;
                    ell.m_color = (byte)c;
                    c = (m_fillcolor < 0) ? path.m_fillcolor : m_fillcolor;
                    ell.m_fillcolor = (byte)c;
                    ell.m_linetype = (byte)((m_linetype < 0) ? path.m_linetype : m_linetype);
                    ell.ToDvc(env);
                    sXaml += ell.GenXaml(env);
                    break;
                case 12: // polygon
                case 17:
                    if (path.m_Polygon == null) path.m_Polygon = new Polygon(m_type == 12);
                    Polygon pol2 = path.m_Polygon;
                    pol2.m_Nvertices = m_mode;
                    pol2.m_Pts = new Point[m_mode];
                    pol2.m_Flags = new byte[m_mode];
                    pol2.m_size = m_mode;
                    path.m_nPolygonCounter = m_mode;
                    pol2.m_nFill = (byte)m_fillmode;
                    // The same fill clearing and fill color rules as in Draw apply here.
                    if (pol2.m_nFill <= 10 && pol2.m_nFill >= 2 && (env.m_modifier & 256) == 0)
                        pol2.m_nFill = 0;
                    c = (m_color < 0) ? path.m_color : m_color;
                    pol2.m_color = (byte)c;
                    if (m_type == 12)
                    {
                        c = (m_fillcolor < 0) ? path.m_fillcolor : m_fillcolor;
                        pol2.m_fillcolor = (byte)c;
                    }
                    pol2.m_linetype = (byte)((m_linetype < 0) ? path.m_linetype : m_linetype);
                    break;
                // Lines are emitted with a fixed black stroke, whatever the element's color. Text
                // and font elements produce no XAML.
                case 15: // line
                    path.ConvCoord(m_x1, m_y1, out xx, out yy);
                    path.ConvCoord(m_x2, m_y2, out x2, out y2);
                    env.WcToDvc(xx, yy, out m_ix1, out m_iy1);
                    env.WcToDvc(x2, y2, out m_ix2, out m_iy2);
                    sXaml += "<Line Stroke=\"Black\" X1=\"" + m_ix1.ToString() + "\" Y1=\"" + m_iy1.ToString() +
                        "\" X2=\"" + m_ix2.ToString() + "\" Y2=\"" + m_iy2.ToString() + "\"/>\r\n";
                    break;
                default:
                    break;
            }
            return sXaml;
        }

        /// <summary>
        /// Widens xl/xr/yt/yb in world coordinates, where yt is the largest y and yb the smallest,
        /// and updates the running current point in curx/cury. Polygon vertices are counted down on
        /// path.m_nPolygonCounter just as in Draw, so the elements must be passed in path order.
        /// </summary>
        public void getRange(ref float xl, ref float xr, ref float yt, ref float yb, ref float curx, ref float cury, Path path)
        {
            float x = 0.0f, y = 0.0f, x2 = 0.0f, y2 = 0.0f;
            switch (m_type)
            {
                case 0: /* move */
                case 1: /* line by */
                    // A line-by includes both its start point (the previous current point) and its
                    // end point. A move counts only when it is a polygon vertex.
                    if (m_type == 1)
                        CheckRange(ref xl, ref xr, ref yt, ref yb, curx, cury);
                    path.ConvCoord(m_x, m_y, out curx, out cury);
                    if (m_type == 1 || path.m_nPolygonCounter > 0)
                        CheckRange(ref xl, ref xr, ref yt, ref yb, curx, cury);
                    if (path.m_nPolygonCounter > 0)
                        path.m_nPolygonCounter--;
                    break;
                case 10: /* box */
                case 15:
                case 18:
                    // A box, a line or kind 18 contributes both stored corners and leaves the
                    // current point at the second corner.
                    path.ConvCoord(m_x1, m_y1, out curx, out cury);
                    CheckRange(ref xl, ref xr, ref yt, ref yb, curx, cury);
                    path.ConvCoord(m_x2, m_y2, out x, out y);
                    CheckRange(ref xl, ref xr, ref yt, ref yb, x, y);
                    curx = x; cury = y;
                    break;
                case 11: /* ellipse */
                    if (path.m_Ellipse == null) path.m_Ellipse = new Ellipse();
                    Ellipse ell = path.m_Ellipse;
                    path.ConvCoord(m_x1, m_y1, out ell.m_x, out ell.m_y);
                    path.ConvCoord(m_x1 + m_x2, m_y1 + m_y2, out ell.m_x2, out ell.m_y2);
                    // The ellipse's own extent, which depends on its mode, supplies the two
                    // corners. Here path.m_modifier is used rather than path.m_curModifier.
                    ell.SetMode(m_mode, path.m_modifier);
                    ell.getRange(ref x, ref x2, ref y, ref y2);
                    CheckRange(ref xl, ref xr, ref yt, ref yb, x, y);
                    CheckRange(ref xl, ref xr, ref yt, ref yb, x2, y2);
                    break;
                case 12:
                case 17:
                    // Only the vertex countdown is set; the vertex elements that follow supply the
                    // points.
                    if (path.m_Polygon == null) path.m_Polygon = new Polygon(m_type == 12);
                    path.m_Polygon.m_Nvertices = m_mode;
                    path.m_nPolygonCounter = m_mode;
                    break;
                case 13: /* text */
                case 14:
                case 16:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Values of 1e+30 or more are skipped on that axis only, so a point can widen x while its
        /// y is ignored.
        /// </summary>
        private void CheckRange(ref float xl, ref float xr, ref float yt, ref float yb, float x, float y)
        {
            if (x < 1e+30f)
            {
                if (x < xl) xl = x;
                if (x > xr) xr = x;
            }
            if (y < 1e+30f)
            {
                if (y < yb) yb = y;
                if (y > yt) yt = y;
            }
        }
    }
}
