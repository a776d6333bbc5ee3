/*
 * Draws shape elements onto a GDI+ Graphics, turns script calls into icon objects and path
 * elements, and rewrites XAML drawing markup as SVG text. Polygon renders its device points either
 * as outlines or, for axis-aligned triangles and four-sided shapes, as stacks of nested shaded
 * fills. The cut distances and brush levels for those fills come from Pfsenv.Get3DLevels, and
 * CheckSpecialCase must run on the points before DrawInDVC can choose them. ScriptPort,
 * ScriptLabel and ScriptPath each hold the Icon given by SetIcon and add new objects to it;
 * ScriptPath also keeps a stack so Begin and End nest paths inside each other. SVGConverter
 * threads one growing result string through static methods that each append one SVG element,
 * recursing through Canvas groups.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace pfsicon
{
    /*******************************************************************
     *  class  Polygon
	 ******************************************************************/
    public class Polygon : Display
    {
        internal int m_Nvertices;          // current count of vertices
        internal int m_size;               // size o f the array
        internal bool m_bClosed;           // closed path
        internal Point[] m_Pts;            // logical points
        internal byte[] m_Flags;           // flag bytes for each point, used in general path
        private ArrayList m_vertices;
        /// <summary>
        /// Index of the vertex CheckSpecialCase picked as the anchor of a shaded fill, or -1 when
        /// the points match no special case; DrawInDVC uses the shaded paths only when this is 0 or
        /// more.
        /// </summary>
        private int m_vertexno = -1;
        /// <summary>
        /// Set by CheckSpecialCase: 1 when the matched edges share an X value (vertical), 0 when
        /// they share a Y value (horizontal); it selects which coordinates DrawInDVC shrinks.
        /// </summary>
        private int m_orientation;

        /// <summary>
        /// A closed polygon starts with fill code 0 and an open one with 255; with 255 DrawInDVC
        /// skips its fill-mode rewrite, so an open polyline never reaches the shaded cases and is
        /// always drawn by Draw0.
        /// </summary>
        public Polygon(bool bClosed)
        {
            m_vertices = new ArrayList();
            m_Nvertices = 0;
            m_size = 0;
            m_bClosed = bClosed;
            m_assoc = 'P';
            m_nFill = (byte)(m_bClosed == true ? 0 : 255);
        }

        /// <summary>
        /// Chooses a fill mode, then draws a shaded triangle, a shaded quadrilateral or the plain
        /// lines via Draw0; both shaded cases need fill mode 2, a vertex count of 3 or 4 and an
        /// m_vertexno set by CheckSpecialCase, and idx and idy are passed on only to Draw0.
        /// </summary>
        public override void DrawInDVC(Graphics g, Pfsenv env, int idx, int idy)
        {
            int fillmode = m_nFill;
            // Modifier bit 512 forces mode 0, overriding the stored fill code.
            if ((env.m_modifier & 512) != 0)
            {
                fillmode = 0;
            }
            else if (m_nFill <= 10)
            {
                // For stored codes up to 10, unless bit 256 is set and 3D is on, the mode becomes
                // 0 when m_fillcolor is 255 and 1 otherwise; so mode 2 is reached only when
                // m_nFill is 2, bit 256 is set, 3D is on and bit 512 is clear.
                if ((env.m_modifier & 256) == 0 || env.m_b3DOn == false)
                {
                    fillmode = (m_fillcolor == 255 ? 0 : 1);
                }
            }
            // special case: triangle or 4-corner polygon
            if (fillmode == 2 && m_Nvertices == 3 && m_vertexno >= 0)
            {
                // special case for 3 corner, fill back with 3 polygons
                int cx, cy;
                int le;
                int cfy, cy1, cy2;          // used in vertical light source
                int cfx, cx1, cx2;          // used in horizontal light source
                int ridx;                   // right index
                int lidx;                   // left index
                int barydir;
                float edgelen;
                float halflen;
                float T;

                // The apex is the vertex off the axis-aligned edge, and the next two indices
                // modulo 3 are that edge's ends; m_vertexno 2 gives ridx 0 and lidx 1.
                cx = m_Pts[m_vertexno].X;
                cy = m_Pts[m_vertexno].Y;
                ridx = (m_vertexno + 1) % 3;
                lidx = (m_vertexno + 2) % 3;

                cfx = cx1 = cx2 = 0;
                cfy = cy1 = cy2 = 0;

                if (this.m_orientation != 0)
                {
                    // vertical light, left border
                    cfx = m_Pts[ridx].X;

                    // With a vertical base, cfx is its X and cy1, cy2 its end Ys; halflen halves
                    // the length with integer division, so 7 gives 3. Tracing (0,0),(0,10),(8,5)
                    // with apex 2: cfx 0, cy1 0, cy2 10, halflen 5, edgelen 8.
                    cy1 = m_Pts[ridx].Y;
                    cy2 = m_Pts[lidx].Y;
                    halflen = (cy2 - cy1) / 2;
                    edgelen = Math.Abs(cx - cfx);
                }
                else
                {
                    // horizontal light
                    cfy = m_Pts[ridx].Y;

                    // Horizontal base: the same measures with X and Y swapped; the halving is a
                    // right shift, which on a negative difference rounds down, so -5 >> 1 gives
                    // -3.
                    cx1 = m_Pts[ridx].X;
                    cx2 = m_Pts[lidx].X;
                    halflen = (cx2 - cx1) >> 1;
                    edgelen = Math.Abs(cy - cfy);
                }
                barydir = (int)halflen;
                // A zero half-length with a zero edge length would make the square root below 0
                // and T a 0/0 division, so that degenerate shape draws nothing.
                if (barydir == 0 && edgelen == 0)
                {
                    return;
                }

                // T is edgelen over the hypotenuse of halflen and edgelen, a value from 0 to 1;
                // halflen 3 with edgelen 4 gives 4/5 = 0.8.
                T = edgelen / (float)Math.Sqrt((float)barydir * barydir + edgelen * edgelen);
                int[] cutfrom = new int[25];
                // delta has one slot more than cutfrom because level i reads delta[i] but
                // cutfrom[i-1].
                int[] delta = new int[26];
                // Its result is used as the last level index, with cutfrom and delta filled in;
                // for a triangle the outer length is 0 and the same cutfrom array is passed for
                // both sides.
                le = env.Get3DLevels(T, barydir, ref cutfrom, 0, ref cutfrom, ref delta, m_color);
                // Level 0 fills the whole triangle; each later level is painted over it with the
                // base pulled in by cutfrom[i-1] at both ends while the apex stays fixed, so
                // narrower fills overlay the centre.
                for (int i = 0; i <= le; i++)
                {
                    int d;
                    GraphicsPath path = new GraphicsPath();
                    d = (i == 0) ? 0 : cutfrom[i - 1];
                    if (this.m_orientation != 0)
                    {
                        // Apex, then along the base from cy2 - d to cy1 + d, then back to the
                        // apex.
                        path.AddLine(cx, cy, cfx, cy2 - d);
                        path.AddLine(cfx, cy2 - d, cfx, cy1 + d);
                        path.AddLine(cfx, cy1 + d, cx, cy);
                    }
                    else
                    {
                        // Only two edges are added here; FillPath fills an open figure as if
                        // closed, so the edge back to the apex is implied.
                        path.AddLine(cx, cy, cx2 - d, cfy);
                        path.AddLine(cx2 - d, cfy, cx1 + d, cfy);
                    }
                    Brush brush = env.UseBrush(delta[i]);
                    g.FillPath(brush, path);
                    // Each level makes its own GraphicsPath, released here after its fill.
                    path.Dispose();
                }
            }
            else if (fillmode == 2 && m_Nvertices == 4 && m_vertexno >= 0)
            {
                // special case for 4 corner, fill back with polygons
                int itop, ibottom, otop, obottom;       // used in vertical light source
                int ileft, iright, oleft, oright;       // used in horizontal light source
                int ilen, olen;                         // inner/outer half width
                float edgelen;
                float levels;
                float T;
                // need two set of cutfrom arrays if it is 4 sides
                //      the former one is for the inner side
                //      the latter one is for the outer side

                int[] i_cutfrom = new int[25];
                int[] o_cutfrom = new int[25];

                int[] delta = new int[26];
                int le;
                int ridx, lidx, oidx;                   // right, left and opposite index
                int xleft, yleft, xright, yright;

                Point[] pts = new Point[4];

                // Walking round from m_vertexno, ridx ends the inner axis-aligned side, and lidx
                // and oidx form the opposite parallel side, with lidx across from ridx.
                ridx = (m_vertexno + 1) % 4;
                lidx = (m_vertexno + 2) % 4;
                oidx = (m_vertexno + 3) % 4;

                xleft = yleft = xright = yright = 0;
                itop = ibottom = otop = obottom = 0;
                ileft = iright = oleft = oright = 0;

                if (this.m_orientation != 0)
                {
                    // Vertical sides: the inner one runs from itop at m_vertexno to ibottom at
                    // ridx on X xleft, the outer one from otop at oidx to obottom at lidx on X
                    // xright; ilen and olen are their halves and edgelen the gap between them.
                    xleft = m_Pts[m_vertexno].X;
                    xright = m_Pts[lidx].X;

                    itop = m_Pts[m_vertexno].Y;
                    ibottom = m_Pts[ridx].Y;

                    otop = m_Pts[oidx].Y;
                    obottom = m_Pts[lidx].Y;

                    ilen = (ibottom - itop) / 2;
                    olen = (obottom - otop) / 2;

                    edgelen = Math.Abs(xleft - xright);
                }
                else
                {
                    // Horizontal sides: the same measures with X and Y swapped.
                    yleft = m_Pts[m_vertexno].Y;
                    yright = m_Pts[lidx].Y;

                    ileft = m_Pts[m_vertexno].X;
                    iright = m_Pts[ridx].X;

                    oleft = m_Pts[oidx].X;
                    oright = m_Pts[lidx].X;

                    ilen = (iright - ileft) / 2;
                    olen = (oright - oleft) / 2;

                    edgelen = Math.Abs(yleft - yright);
                }

                // The difference of the half-lengths is how far one side overhangs the other at
                // each end; sides of 20 and 8 give 10 - 4 = 6.
                levels = Math.Abs(ilen) - Math.Abs(olen);

                // Same degenerate guard as the triangle: both zero would make T a 0/0 division.
                if (levels == 0 && edgelen == 0)
                {
                    return;
                }

                // With levels 6 and edgelen 8, T = 8/10 = 0.8.
                T = edgelen / (float)Math.Sqrt(levels * levels + edgelen * edgelen);

                // Separate cutfrom arrays let the inner and outer sides shrink by different
                // amounts at each level.
                le = env.Get3DLevels(T, ilen, ref i_cutfrom, olen, ref o_cutfrom, ref delta, m_color);
                // Each level builds a quadrilateral with the inner side pulled in by din and the
                // outer side by dout at both ends, level 0 being the full shape; pts is reused
                // across levels since FillPolygon reads it during the call.
                for (int i = 0; i <= le; i++)
                {
                    int din, dout;

                    din = (i == 0) ? 0 : i_cutfrom[i - 1];
                    dout = (i == 0) ? 0 : o_cutfrom[i - 1];

                    if (m_orientation != 0)
                    {
                        // Points follow the cyclic order m_vertexno, ridx, lidx, oidx, so each
                        // shrunk shape keeps the original winding.
                        pts[0].X = xleft;
                        pts[0].Y = itop + din;

                        pts[1].X = xleft;
                        pts[1].Y = ibottom - din;

                        pts[2].X = xright;
                        pts[2].Y = obottom - dout;

                        pts[3].X = xright;
                        pts[3].Y = otop + dout;

                    }
                    else
                    {
                        pts[0].X = ileft + din;
                        pts[0].Y = yleft;

                        pts[1].X = iright - din;
                        pts[1].Y = yleft;

                        pts[2].X = oright - dout;
                        pts[2].Y = yright;

                        pts[3].X = oleft + dout;
                        pts[3].Y = yright;
                    }

                    Brush brush = env.UseBrush(delta[i]);
                    g.FillPolygon(brush, pts);
                }
            }
            else
            {
                // Every other case, including fill modes 0 and 1, draws only lines.
                Draw0(g, env, idx, idy);
            }
        }
        // generate a XAML style of polygon
        public override string GenXaml(Pfsenv env)
        {
            // Fill is fixed to Gray and env is not read; each point becomes "x,y " for every entry
            // of m_Pts, so (1,2),(3,4) gives Points="1,2 3,4 " with a trailing space.
            string msg = "<Polygon Fill=\"Gray\" Points=\"";
            int i;

            for (i = 0; i < m_Pts.Length; i++)
            {
                msg = msg + m_Pts[i].X.ToString() + "," + m_Pts[i].Y.ToString() + " ";
            }
            msg = msg + "\" />";
            return msg;
        }

        public void Draw0(Graphics g, Pfsenv env, int dx, int dy)
        {
            // Fewer than two vertices draw nothing; exactly two draw one segment even when closed;
            // an open shape draws the connected segments; a closed shape is outlined only when dx
            // and dy are both zero, and otherwise nothing is drawn.
            if (m_Nvertices < 2)
            {
                return;
            }
            Pen pen = env.UsePen(m_color);
            // special case
            if (m_Nvertices == 2)
            {
                g.DrawLine(pen, m_Pts[0], m_Pts[1]);
                return;
            }

            if (m_bClosed == false)
            {
                g.DrawLines(pen, m_Pts);
                return;
            }

            // Closed case
            if (dx == 0 && dy == 0)
            {
                g.DrawPolygon(pen, m_Pts);
                return;
            }
        }
        // for special cases
        public void CheckSpecialCase()
        {
            int cid;
            int eid;

            // Cleared first so points that no longer match keep no anchor from an earlier call.
            m_vertexno = -1;
            if (m_Nvertices == 3)
            {
                // Checks each edge i to i+1; the first edge sharing X (tested before Y) makes the
                // opposite vertex (i+2) % 3 the apex. For (0,0),(0,10),(8,5) edge 0 shares X, so
                // the apex is 2 with orientation 1.
                for (int i = 0; i < 3; i++)
                {
                    cid = (i + 1) % 3;
                    if (m_Pts[i].X == m_Pts[cid].X)
                    {
                        // vertical case
                        m_vertexno = (i + 2) % 3;
                        m_orientation = 1;       // angle  as [ /
                        break;
                    }
                    else if (m_Pts[i].Y == m_Pts[cid].Y)
                    {
                        // horzontal case
                        m_vertexno = (i + 2) % 3;
                        m_orientation = 0;      // angle as _/
                        break;
                    }
                }
            }
            else if (m_Nvertices == 4)
            {
                // Needs opposite edges i to i+1 and i+2 to i+3 both sharing X or both sharing Y,
                // and anchors at i itself; (0,0),(0,10),(8,10),(8,0) matches at i 0 with
                // orientation 1.
                for (int i = 0; i < 4; i++)
                {
                    cid = (i + 1) % 4;
                    eid = (i + 2) % 4;
                    int did = (i + 3) % 4;
                    if (m_Pts[i].X == m_Pts[cid].X && m_Pts[eid].X == m_Pts[did].X)
                    {
                        m_vertexno = i;
                        m_orientation = 1;
                        break;
                    }
                    else if (m_Pts[i].Y == m_Pts[cid].Y && m_Pts[eid].Y == m_Pts[did].Y)
                    {
                        m_vertexno = i;
                        m_orientation = 0;
                        break;
                    }
                }
            }   // else do nothing
        }
    }   // end Polygon
    /*******************************************************************
		ScriptPort class
	********************************************************************/
    public class ScriptPort
    {
        public ScriptPort()
        {
        }
        /// <summary>
        /// Later name calls add their ports to this icon; with none set, ports are still created
        /// and tracked but added nowhere.
        /// </summary>
        public void SetIcon(Icon icon)
        {
            this.m_curIcon = icon;
        }
        private Icon m_curIcon;
        /// <summary>
        /// Most recent port made by name; at, IOtype and direction change only this one and do
        /// nothing before the first name call.
        /// </summary>
        private IOPort m_curPort;

        public void name(string name)
        {
            IOPort p = new IOPort(name);
            if (this.m_curIcon != null)
            {
                this.m_curIcon.AddObject(p);
            }
            m_curPort = p;
        }
        public void at(float x, float y)
        {
            if (m_curPort != null)
            {
                m_curPort.At(x, y);
            }
        }
        public void IOtype(int type)
        {
            if (m_curPort != null)
            {
                m_curPort.IOtype = type;
            }
        }
        public void direction(int angle)
        {
            if (m_curPort != null)
            {
                m_curPort.SetDirection(angle);
            }
        }
    }
    /*******************************************************************
		ScriptLabel class
	********************************************************************/
    public class ScriptLabel
    {
        private Icon m_curIcon;

        public ScriptLabel()
        {
        }
        public void SetIcon(Icon icon)
        {
            this.m_curIcon = icon;
        }
        public void at(float x, float y)
        {
            // Each call makes a new LabelPos, so two calls give two labels; it is added to the
            // icon before At sets its position.
            LabelPos pos = new LabelPos();
            if (this.m_curIcon != null)
            {
                this.m_curIcon.AddObject(pos);
            }
            pos.At(x, y);
        }
    }
    /*******************************************************************
		ScriptPath class
	********************************************************************/
    public class ScriptPath
    {
        public ScriptPath()
        {
            m_Paths = new ArrayList();
            m_PathStack = new ArrayList();
        }
        public void SetIcon(Icon icon)
        {
            this.m_curIcon = icon;
        }

        private ArrayList m_Paths;              // list of global paths
        private ArrayList m_PathStack;          // stack of paths to track the nested path
        private Icon m_curIcon;                 // current icon to add this path
        /// <summary>
        /// Null outside Begin and End, and every element method returns silently while it is.
        /// </summary>
        private Path m_curPath = null;          // selected path

        /// <summary>
        /// Empties the global list and the stack but leaves m_curPath as it was.
        /// </summary>
        private void Clean()
        {
            m_Paths.Clear();
            m_PathStack.Clear();
        }
        private void PushPath()
        {
            // A new path nests inside the current one; with no current path it goes to the icon,
            // or to m_Paths when no icon is set. It is then pushed and made current, so each Begin
            // needs an End to return to the outer path.
            Path p = new Path();
            if (m_curPath != null)
            {
                m_curPath.AddPath(p);
            }
            else if (this.m_curIcon != null)
            {
                this.m_curIcon.AddObject(p);
            }
            else
            {
                m_Paths.Add(p);
            }
            m_PathStack.Add(p);
            m_curPath = p;
        }
        private void PopPath()
        {
            // i is the count before removal, so the new top sits at i - 2; three nested paths give
            // i 3, remove index 2 and make index 1 current. An extra End on an empty stack does
            // nothing.
            int i = m_PathStack.Count;
            if (i == 0)
            {
                return;
            }
            m_PathStack.RemoveAt(i - 1);
            if (m_PathStack.Count == 0)
            {
                m_curPath = null;
            }
            else
            {
                m_curPath = (Path)m_PathStack[i - 2];
            }
        }
        // decode color attribute from script 
        private void DecodeColor(int color, out int color1, out int color2, int fillmode)
        {
            // The last two decimal digits give color1 and the hundreds and above, minus one, give
            // color2, so 305 gives 5 and 2. Below 100, color2 repeats color1 for fill mode 1 and
            // is 255 otherwise. C# remainder keeps the sign, so -5 gives color1 -5 and t 0.
            color1 = color % 100;
            int t = (color / 100);
            if (t == 0)
            {
                if (fillmode == 1)
                {
                    color2 = color1;
                }
                else
                {
                    color2 = 255;
                }
            }
            else
            {
                color2 = (t - 1);
            }
        }

        // interface for scripting language 
        public void Begin()
        {
            // Opens the path that all following element calls add to.
            PushPath();
        }
        public void End()
        {
            PopPath();
        }
        public void Box(float x, float y, float x2, float y2, int fillmode, int color, int linetype)
        {
            if (m_curPath == null)
            {
                return;
            }
            int color1;
            int color2;
            PathElem pe = new PathElem();

            // Color decoding uses the caller's fill mode, which also goes into the element's
            // attributes.
            pe.Box(x, y, x2, y2);
            DecodeColor(color, out color1, out color2, fillmode);

            pe.Attribute(fillmode, color1, color2, linetype);
            m_curPath.AddElement(pe);

        }
        public void Line(float x, float y, float x2, float y2, int color, int linetype)
        {
            if (m_curPath == null)
            {
                return;
            }
            int color1;
            int color2;
            PathElem pe = new PathElem();

            pe.Line(x, y, x2, y2);
            // A line always decodes and stores fill mode 0, so a color under 100 gives color2 255.
            DecodeColor(color, out color1, out color2, 0);
            pe.Attribute(0, color1, color2, linetype);
            m_curPath.AddElement(pe);
        }
        public void moveto(float x, float y)
        {
            if (m_curPath == null)
            {
                return;
            }
            // Passes 0 as the first constructor argument and sets every attribute to -1; lineto
            // passes 1 and sets no attributes.
            PathElem pe = new PathElem(0, x, y);
            pe.Attribute(0, -1, -1, -1);
            m_curPath.AddElement(pe);
        }

        public void lineto(float x, float y)
        {
            if (m_curPath == null)
            {
                return;
            }
            PathElem pe = new PathElem(1, x, y);
            // no other attributes needed
            m_curPath.AddElement(pe);
        }
        public void Arrow(float x, float y, float x2, float y2, int mode, int color, int linetype, int size)
        {
            // not implemented
        }
        public void arcto(float x, float y, float xl, float yt, float xr, float yb, int direction)
        {
        }
        public void shift(float dx, float dy)
        {
            if (m_curPath == null)
            {
                return;
            }
            // shift and Shift both call Path.Shift with the same false flag, so the two spellings
            // act alike.
            m_curPath.Shift(dx, dy, false);
        }
        public void Scale(float sx, float sy)
        {
            if (m_curPath == null)
            {
                return;
            }
            m_curPath.Scale(sx, sy);
        }
        public void Shift(float sx, float sy)
        {
            if (m_curPath == null)
            {
                return;
            }

            m_curPath.Shift(sx, sy, false);
        }
        public void Modifier(int code)
        {
            if (m_curPath == null)
            {
                return;
            }
            // The code is stored on the current path as given, replacing any earlier one.
            m_curPath.m_modifier = code;
        }
        public void Center(float x, float y)
        {
            if (m_curPath == null)
            {
                return;
            }
            m_curPath.Center(x, y);
        }
        public void Ellipse(float xc, float yc, float rx, float ry, int mode, int fillmode, int color, int linetype)
        {
            if (m_curPath == null)
            {
                return;
            }
            // Both radii zero adds nothing. One zero radius turns the ellipse into a segment from
            // (xc - rx, yc - ry) to (xc + rx, yc + ry): center (10,10) with rx 0 and ry 5 gives
            // (10,5) to (10,15), stored with fill mode 0 though its colors used the given fill
            // mode.
            if (rx == 0 && ry == 0)
            {
                return;
            }

            // vertical or horizontal line will be treated as line
            int color1;
            int color2;
            DecodeColor(color, out color1, out color2, fillmode);
            PathElem pe = new PathElem();
            if (rx == 0 || ry == 0)
            {
                pe.Line(xc - rx, yc - ry, xc + rx, yc + ry);
                pe.Attribute(0, color1, color2, linetype);
            }
            else
            {
                pe.Ellipse(xc, yc, rx, ry, mode);
                pe.Attribute(fillmode, color1, color2, linetype);
            }

            m_curPath.AddElement(pe);

        }
        public void Polygon(int nVertices, int fillmode, int color, int linetype)
        {
            if (m_curPath == null)
            {
                return;
            }
            int color1;
            int color2;
            DecodeColor(color, out color1, out color2, fillmode);
            PathElem pe = new PathElem();

            // Only the vertex count and the closed flag are set here; this call gives the element
            // no points.
            pe.Polygon(nVertices, true);
            pe.Attribute(fillmode, color1, color2, linetype);

            m_curPath.AddElement(pe);
        }
        public void Polyline(int nVertices, int fillmode, int color, int linetype)
        {
            if (m_curPath == null)
            {
                return;
            }
            int color1;
            int color2;

            DecodeColor(color, out color1, out color2, fillmode);
            PathElem pe = new PathElem();

            // Same as Polygon but with the closed flag false.
            pe.Polygon(nVertices, false);
            pe.Attribute(fillmode, color1, color2, linetype);
            m_curPath.AddElement(pe);
        }
        public void Text(float x, float y, string text, int color,
            string font,
            float size, int orientation, int style)
        {
            if (m_curPath == null)
            {
                return;
            }
            int color1;
            int color2;
            // second one is to load font
            DecodeColor(color, out color1, out color2, 0);
            // Two elements are added in this order: the text carrying the style as given, which
            // may be negative, then a font element whose negative style becomes 0.
            PathElem pe = new PathElem();

            // add an PE_TEXT element
            pe.Text(x, y, text);
            pe.Attribute(0, color1, color2, style);
            m_curPath.AddElement(pe);

            // add an PE_FONT element
            pe = new PathElem();
            if (style < 0)
            {
                // negative style is converted to regular mode 
                style = 0;
            }
            pe.Font(font, size, orientation, style);
            m_curPath.AddElement(pe);
        }
        public void Arc(float bx, float by, float x, float y, float xl, float yt, float xr, float yb, int direction, int color, int linetype)
        {
            // not implemented
        }
    }
    /*******************************************************************
		Text class
	********************************************************************/
    public class Text : Display
    {
        internal float m_x0;                // anchor point
        internal float m_y0;
        /// <summary>
        /// Device position of the anchor; ToDvc must run before DrawInDVC, since until then these
        /// hold their last values, 0 at first.
        /// </summary>
        internal int m_ix0;
        internal int m_iy0;
        internal string m_sText;            // displayed text
        internal Pfsfont m_Font;            // used font

        public Text()
        {
            m_assoc = 'T';
        }

        public override void DrawInDVC(Graphics g, Pfsenv env, int dx, int dy)
        {
            // Uses brush level 0 and env.m_curFormat; dx and dy are not applied.
            Brush brush = env.UseBrush(0);
            g.DrawString(m_sText, m_Font.m_font, brush, m_ix0, m_iy0, env.m_curFormat);
        }
        public override void ToDvc(Pfsenv env)
        {
            // Converts the anchor through env.WcToDvc into m_ix0 and m_iy0.
            env.WcToDvc(m_x0, m_y0, out m_ix0, out m_iy0);
        }
    }
    /*******************************************************************
		SVGConverter class
	********************************************************************/
    public class SVGConverter
    {
        /// <summary>
        /// Walks only the direct children of node and appends each recognised element's SVG to
        /// result; unlisted names, such as comments or text nodes, are skipped. Canvas children
        /// recurse back here, so nesting depth follows the XAML.
        /// </summary>
        public static string ConvElements(string result, XmlNode node)
        {
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "Polygon":
                        result = ConvPolygon(result, n);
                        break;
                    case "Polyline":
                        result = ConvPolyline(result, n);
                        break;
                    case "Rectangle":
                        result = ConvRectangle(result, n);
                        break;
                    case "Line":
                        result = ConvLine(result, n);
                        break;
                    case "Ellipse":
                        result = ConvEllipse(result, n);
                        break;
                    case "TextBlock":
                        result = ConvText(result, n);
                        break;
                    case "Path":
                        result = ConvPath(result, n);
                        break;
                    case "Canvas":
                        result = ConvCanvas(result, n);
                        break;
                    case "Viewbox":
                        result = ConvViewbox(result, n);
                        break;
                }
            }
            return result;
        }
        /*******************************************************************
            ConvCanvas method
        *******************************************************************/
        private static string ConvCanvas(string result, XmlNode root)
        {
            XmlNode transform = root.SelectSingleNode("Canvas.RenderTransform");
            if (transform != null)
            {
                string resultstring = "";
                // The translate may sit inside a TransformGroup or directly under the
                // RenderTransform, while scale and rotate are read only from a TransformGroup;
                // translate 10,20 with scale 2,2 gives "translate(10 20) scale(2 2) ".
                XmlNode translate = transform.SelectSingleNode("TransformGroup/TranslateTransform | TranslateTransform");
                if (translate != null)
                {
                    resultstring = resultstring + "translate(" + translate.Attributes["X"].Value
                        + " " + translate.Attributes["Y"].Value + ") ";
                }

                XmlNode scale = transform.SelectSingleNode("TransformGroup/ScaleTransform");
                if (scale != null)
                {
                    resultstring = resultstring + "scale(" + scale.Attributes["ScaleX"].Value
                        + " " + scale.Attributes["ScaleY"].Value + ") ";
                }

                XmlNode rotate = transform.SelectSingleNode("TransformGroup/RotateTransform");
                if (rotate != null)
                {
                    string angle = rotate.Attributes["Angle"].Value;
                    // A rotation is dropped only when Angle is the exact string "0"; CenterY is
                    // read whenever CenterX exists.
                    if (angle != "0")
                    {
                        if (rotate.Attributes["CenterX"] != null)
                        {
                            string cx = rotate.Attributes["CenterX"].Value;
                            string cy = rotate.Attributes["CenterY"].Value;
                            resultstring = resultstring + "rotate(" + angle
                                + " " + cx + " " + cy + ")";
                        }
                        else
                        {
                            resultstring = resultstring + "rotate(" + angle + ")";
                        }
                    }
                }

                result = result + "<g transform=\"" + resultstring + "\">";
            }
            else
            {
                // Without a RenderTransform child the group has no transform.
                result = result + "<g>";
            }

            // Children are converted inside the open group before it is closed, so nested canvases
            // give nested groups.
            result = SVGConverter.ConvElements(result, root);
            result = result + "</g>";
            return result;
        }
        /*******************************************************************
            ConvPolyline method
        *******************************************************************/
        private static string ConvPolyline(string result, XmlNode root)
        {
            result = result + "<polyline ";
            // Points are copied verbatim; a missing Points attribute makes the indexer return null
            // and reading Value throws NullReferenceException.
            result = result + "points=\"" + root.Attributes["Points"].Value + "\" ";
            string style = "";
            if (root.Attributes["Stroke"] != null)
            {
                string stroke = root.Attributes["Stroke"].Value;
                // A bound stroke containing "{Binding" is left out rather than replaced.
                if (!stroke.Contains("{Binding"))
                {
                    style = "stroke:" + stroke + ";";
                }
            }

            if (root.Attributes["Fill"] != null)
            {
                // With a fill but no stroke, stroke:none comes first, so Fill red alone gives
                // "stroke:none;fill:red;".
                style = (style == "" ? "stroke:none;" : style) + "fill:"
                    + root.Attributes["Fill"].Value + ";";
            }
            if (style != "")
            {
                result = result + "style=\"" + style + "\" ";
            }
            result = result + "/>";
            return result;
        }
        /*******************************************************************
            ConvPolygon method
        *******************************************************************/
        private static string ConvPolygon(string result, XmlNode root)
        {
            int fillmode = 0;
            string fill = null;
            // The gradient kind is read from the Polygon.Fill child's markup text: "Vertical"
            // gives mode 2 and linearx, "Horizontal" gives mode 1 and lineary, with Vertical
            // checked first.
            XmlNode filltag = root.SelectSingleNode("Polygon.Fill");
            if (filltag != null)
            {
                string fillstring = filltag.InnerXml;
                if (fillstring.Contains("Vertical"))
                {
                    fillmode = 2;	// "linear-x";
                }
                else if (fillstring.Contains("Horizontal"))
                {
                    fillmode = 1;	// "linear-y";
                }
            }

            if (root.Attributes["Fill"] != null)
            {
                fill = root.Attributes["Fill"].Value;
                // A bound fill becomes black.
                if (fill.StartsWith("{Binding "))
                {
                    fill = "black";
                }
            }

            result = result + "<polygon ";
            result = result + "points=\"" + root.Attributes["Points"].Value + "\" ";
            // Any fill drops the stroke, and a gradient wins over the Fill attribute; gradients
            // are only referenced by id.
            if (fillmode > 0 || fill != null)
            {
                result = result + "stroke=\"none\" ";
            }

            if (fillmode == 1)
            {
                result = result + "fill=\"url(#lineary)\" ";
            }
            else if (fillmode == 2)
            {
                result = result + "fill=\"url(#linearx)\" ";
            }
            else if (fill != null)
            {
                result = result + "fill=\"" + fill + "\" ";
            }
            result = result + "/>";
            return result;
        }
        /*******************************************************************
            ConvRectangle method
        *******************************************************************/
        private static string ConvRectangle(string result, XmlNode root)
        {
            int fillmode = 0;
            bool stroked, filled;
            XmlNode filltag = root.SelectSingleNode("Rectangle.Fill");
            if (filltag != null)
            {
                string fillstring = filltag.InnerXml;
                if (fillstring.Contains("Vertical"))
                {
                    fillmode = 2;	// "linear-x";
                }
                else if (fillstring.Contains("Horizontal"))
                {
                    fillmode = 1;	// "linear-y";
                }
            }

            // Only the presence of Stroke and Fill counts: their values are ignored and black is
            // written.
            stroked = (root.Attributes["Stroke"] != null);
            filled = (root.Attributes["Fill"] != null);

            result = result + "<rect ";
            // Canvas.Left, Canvas.Top, Width and Height must all be present, or reading Value
            // throws.
            result = result + "x=\"" + root.Attributes["Canvas.Left"].Value + "\" ";
            result = result + "y=\"" + root.Attributes["Canvas.Top"].Value + "\" ";
            result = result + "width=\"" + root.Attributes["Width"].Value + "\" ";
            result = result + "height=\"" + root.Attributes["Height"].Value + "\" ";
            // An explicit stroke stays black even with a gradient; stroke none is written only for
            // a gradient without Stroke.
            if (stroked)
            {
                result = result + "stroke=\"black\" ";
            }
            else if (fillmode > 0)
            {
                result = result + "stroke=\"none\" ";
            }

            if (fillmode == 1)
            {
                result = result + "fill=\"url(#lineary)\" ";
            }
            else if (fillmode == 2)
            {
                result = result + "fill=\"url(#linearx)\" ";
            }
            else if (filled)
            {
                result = result + "fill=\"black\" ";
            }

            result = result + "/>";
            return result;
        }
        /*******************************************************************
            ConvLine method
        *******************************************************************/
        private static string ConvLine(string result, XmlNode root)
        {
            result = result + "<line ";
            result = result + "x1=\"" + root.Attributes["X1"].Value + "\" ";
            result = result + "y1=\"" + root.Attributes["Y1"].Value + "\" ";
            result = result + "x2=\"" + root.Attributes["X2"].Value + "\" ";
            result = result + "y2=\"" + root.Attributes["Y2"].Value + "\" ";
            if (root.Attributes["Stroke"] != null)
            {
                // The stroke goes through ConvBinding, so a binding becomes black, whereas
                // ConvPolyline drops it.
                result = result + "style=\"stroke:"
                    + ConvBinding(root.Attributes["Stroke"].Value) + ";\" ";
            }
            result = result + "/>";
            return result;
        }
        /*******************************************************************
            ConvBinding method
        *******************************************************************/
        private static string ConvBinding(string value)
        {
            // Only values starting with "{Binding " including the space are replaced; anything
            // else, such as a named color, is returned unchanged.
            if (value.StartsWith("{Binding "))
            {
                value = "black";
            }
            return value;
        }
        /*******************************************************************
            ConvEllipse method
        *******************************************************************/
        private static string ConvEllipse(string result, XmlNode root)
        {
            double left, top, width, height;
            bool filled = false;

            // Numbers are parsed and written with the invariant culture, so the decimal separator
            // stays '.' whatever the machine's locale; a non-numeric value throws FormatException.
            left = double.Parse(root.Attributes["Canvas.Left"].Value,
                CultureInfo.InvariantCulture.NumberFormat);
            top = double.Parse(root.Attributes["Canvas.Top"].Value,
                CultureInfo.InvariantCulture.NumberFormat);
            width = double.Parse(root.Attributes["Width"].Value,
                CultureInfo.InvariantCulture.NumberFormat);
            height = double.Parse(root.Attributes["Height"].Value,
                CultureInfo.InvariantCulture.NumberFormat);

            XmlNode filltag = root.SelectSingleNode("Ellipse.Fill");
            if (filltag != null)
            {
                string fillstring = filltag.InnerXml;
                // Only a fill whose markup mentions "Sphere" becomes the radial gradient; other
                // fills are not carried over.
                if (fillstring.Contains("Sphere"))
                {
                    filled = true;
                }
            }

            result = result + "<ellipse ";
            // XAML gives the bounding box and SVG wants center and radii: Left 10, Top 0, Width
            // 20, Height 6 gives cx 20, cy 3, rx 10, ry 3.
            result = result + "cx=\""
                + (left + width / 2.0).ToString(
                CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            result = result + "cy=\""
                + (top + height / 2.0).ToString(
                CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            result = result + "rx=\"" + (width / 2.0).ToString(
                CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            result = result + "ry=\"" + (height / 2.0).ToString(
                CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            if (filled == true)
            {
                result = result + "stroke=\"none\" ";
                result = result + "fill=\"url(#radial)\" ";
            }
            else if (root.Attributes["Stroke"] != null)
            {
                // The stroke value is copied verbatim, with no binding replacement.
                result = result + "style=\"stroke:"
                    + root.Attributes["Stroke"].Value + ";\" ";
            }
            result = result + "/>";
            return result;
        }
        /*******************************************************************
            ConvText method
        *******************************************************************/
        private static string ConvText(string result, XmlNode root)
        {
            double x, y;
            // The font size defaults to "0" when missing or empty, so the parse below and the
            // font-size output always get a value.
            string fontsize = "0";
            string text = "";

            if (root.Attributes["FontSize"] != null)
            {
                fontsize = root.Attributes["FontSize"].Value;
                if (string.IsNullOrEmpty(fontsize))
                {
                    fontsize = "0";
                }
            }

            // The Text attribute wins; otherwise InnerText, which already joins the text of every
            // descendant, including Runs.
            if (root.Attributes["Text"] != null)
            {
                text = root.Attributes["Text"].Value;
            }
            else
            {
                text = root.InnerText;
            }

            //For WPF style TextBlock component
            x = 0;
            y = 0;
            foreach (XmlNode child in root.ChildNodes)
            {
                // Only a TranslateTransform inside a TransformGroup sets the position, otherwise
                // the text stays at 0,0; y is moved down by the font size because SVG places text
                // by its baseline, so Y 5 with size 12 gives 17.
                if (child.Name == "TextBlock.RenderTransform")
                {
                    XmlNode translate = child.SelectSingleNode("TransformGroup/TranslateTransform");
                    if (translate != null)
                    {
                        x = double.Parse(translate.Attributes["X"].Value,
                            CultureInfo.InvariantCulture.NumberFormat);
                        y = double.Parse(translate.Attributes["Y"].Value,
                            CultureInfo.InvariantCulture.NumberFormat) +
                            double.Parse(fontsize,
                            CultureInfo.InvariantCulture.NumberFormat);
                    }
                }
                else if (child.Name == "TextBlock.Inlines" && root.Attributes["Text"] != null)
                {
                    // Runs are appended only when the Text attribute was used, because InnerText
                    // would already contain them.
                    foreach (XmlNode inner in child.ChildNodes)
                    {
                        if (inner.Name == "Run")
                        {
                            text = text + inner.InnerText;
                        }
                    }
                }
            }
            // & is escaped before < and > so the ampersands of the new entities are not escaped
            // again; "a<b&c" becomes "a&lt;b&amp;c".
            if (text.Contains("&"))
            {
                text = text.Replace("&", "&amp;");
            }
            text = text.Replace("<", "&lt;").Replace(">", "&gt;");

            // Text is always black, and the font size string is written exactly as read.
            result = result + "<text x=\"" + x.ToString(
                CultureInfo.InvariantCulture.NumberFormat)
                + "\" y=\"" + y.ToString(
                CultureInfo.InvariantCulture.NumberFormat) + "\" "
                + "font-size=\"" + fontsize + "\" fill=\"black\">"
                + text + "</text>";
            return result;
        }

        /*******************************************************************
            ConvViewbox method
        *******************************************************************/
        private static string ConvViewbox(string result, XmlNode root)
        {
            double left, top, width, height;
            // The Canvas position and size are parsed even when no TextBlock follows, so they must
            // be present and numeric.
            left = double.Parse(root.Attributes["Canvas.Left"].Value,
                CultureInfo.InvariantCulture.NumberFormat);
            top = double.Parse(root.Attributes["Canvas.Top"].Value,
                CultureInfo.InvariantCulture.NumberFormat);
            width = double.Parse(root.Attributes["Width"].Value,
                CultureInfo.InvariantCulture.NumberFormat);
            height = double.Parse(root.Attributes["Height"].Value,
                CultureInfo.InvariantCulture.NumberFormat);

            // Only the first TextBlock child is used; its text is escaped as in ConvText and
            // placed at the box's top-left with width and height attributes.
            XmlNode textblock = root.SelectSingleNode("TextBlock");
            if (textblock != null)
            {
                string text;
                if (textblock.Attributes["Text"] != null)
                {
                    text = textblock.Attributes["Text"].Value;
                }
                else
                {
                    text = textblock.InnerText;
                }

                if (text.Contains("&"))
                {
                    text = text.Replace("&", "&amp;");
                }
                text = text.Replace("<", "&lt;").Replace(">", "&gt;");

                result = result + "<text x=\"" + left.ToString(
                    CultureInfo.InvariantCulture.NumberFormat) + "\" y=\""
                    + top.ToString(CultureInfo.InvariantCulture.NumberFormat)
                    + "\" width=\"" + width.ToString(
                    CultureInfo.InvariantCulture.NumberFormat) + "\" height=\""
                    + height.ToString(CultureInfo.InvariantCulture.NumberFormat)
                    + "\" fill=\"black\">"
                    + text + "</text>";
            }
            return result;
        }

        /*******************************************************************
            ConvPath method
        *******************************************************************/
        private static string ConvPath(string result, XmlNode root)
        {
            string fill = null;
            XmlNode filltag = root.SelectSingleNode("Path.Fill");
            if (filltag != null)
            {
                string fillstring = filltag.InnerXml;
                // The radial gradient name comes from the first of Bottom, Top, Left, Right found
                // in the Path.Fill markup, so markup with both Top and Left gives topradial.
                if (fillstring.Contains("Bottom"))
                {
                    fill = "bottomradial";
                }
                else if (fillstring.Contains("Top"))
                {
                    fill = "topradial";
                }
                else if (fillstring.Contains("Left"))
                {
                    fill = "leftradial";
                }
                else if (fillstring.Contains("Right"))
                {
                    fill = "rightradial";
                }
            }

            result = result + "<path ";
            // The Data attribute is copied verbatim as the path data.
            result = result + "d=\"" + root.Attributes["Data"].Value + "\" ";
            if (fill != null)
            {
                result = result + "stroke=\"none\" ";
                result = result + "fill=\"url(#" + fill + ")\" ";
            }
            else
            {
                // Without a recognised radial fill only a black stroke is written and no fill
                // attribute.
                result = result + "stroke=\"black\" ";
            }
            result = result + "/>";
            return result;
        }
    }
}
