/*
 * Maps between world coordinates and device pixels for drawing icons, and supplies pens, brushes
 * and 3D shading levels. The fitting methods (SetWindow, ZoomIn, ZoomOut, ZoomFull, ZoomRegion,
 * SetCoefficient) set the world window and scale, and each one ends by rebuilding the ViewCoeff
 * linear map. WcToDvc and DvcToWc then apply that map together with a pixel offset. ViewCoeff
 * holds the coefficients, and Pfsfont wraps a GDI+ font together with its requested settings.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace pfsicon
{
    public class Pfsenv
    {
        internal const int MAX3DLEVELS = 24;

        private ViewCoeff m_coeff;
        internal DrawTool m_drawtool;
        /// <summary>
        /// Bit 256 is tested when PathElem decides whether 3D fills stay on. The low byte selects
        /// the mirror or rotation case in SetCoefficient.
        /// </summary>
        internal int m_modifier = 256;
        internal bool m_b3DOn = true; // Default value is true.

        internal int m_width, m_height;
        /// <summary>
        /// The visible world window: m_yt is the top, which is the larger y, and m_yb is the
        /// bottom.
        /// </summary>
        private float m_xl, m_xr, m_yt, m_yb;
        /// <summary>
        /// World units per device pixel, so m_xr - m_xl equals m_scale * m_width.
        /// </summary>
        internal float m_scale;
        /// <summary>
        /// Bounds of the content used when fitting with scale 0 and by ZoomFull. They default to
        /// -1..1 on both axes.
        /// </summary>
        internal float m_minx, m_maxx, m_miny, m_maxy;
        /// <summary>
        /// Pixel offsets subtracted in WcToDvc and added back in DvcToWc.
        /// </summary>
        private int m_winXl, m_winXr, m_winYt, m_winYb;
        private bool m_bPrinting;

        internal Icon m_curIcon = null;
        internal System.Drawing.Font m_curFont;
        internal StringFormat m_curFormat;

        public Pfsenv()
        {
            m_drawtool = new DrawTool();
            m_coeff = new ViewCoeff();
            m_minx = m_miny = -1.0f;
            m_maxx = m_maxy = 1.0f;
            m_winXl = m_winXr = m_winYt = m_winYb = 0;
            m_curFont = new System.Drawing.Font("Arial", 10.0f);
            m_curFormat = new StringFormat();
            m_curFormat.Alignment = StringAlignment.Center;
            m_curFormat.LineAlignment = StringAlignment.Center;
        }

        internal void SetWindow()
        {
            // Nothing is computed until both device dimensions are nonzero.
            if (m_width == 0 || m_height == 0) return;
            // With a scale already set, the left and top edges are kept and the right and bottom
            // edges come from the pixel size.
            if (m_scale != 0)
            {
                m_xr = m_xl + m_scale * m_width;
                m_yb = m_yt - m_scale * m_height;
            }
            else
            {
                // With scale 0, the bounds are fitted with a 0.2 margin on each side, and
                // whichever axis needs the larger scale wins. For example, in a 200×100 panel with
                // bounds -1..1: ww = 2.4, scale1 = 0.024, hh = 0.6, scale2 = 0.012. So y spans
                // -1.2..1.2, x spans -2.4..2.4, and the scale is 0.024.
                float ww = (m_maxy - m_miny + 0.4f) * (m_width >> 1) / m_height;
                float scale1 = ww * 2.0f / m_width;
                float hh = (m_maxx - m_minx + 0.4f) * (m_height >> 1) / m_width;
                float scale2 = hh * 2.0f / m_height;

                if (scale1 > scale2)
                {
                    m_yt = m_maxy + 0.2f;
                    m_yb = m_miny - 0.2f;
                    m_xl = m_minx - ww + (m_maxx - m_minx) * 0.5f;
                    m_xr = m_xl + ww + ww;
                    m_scale = scale1;
                }
                else
                {
                    m_xl = m_minx - 0.2f;
                    m_xr = m_maxx + 0.2f;
                    m_yb = m_miny - hh + (m_maxy - m_miny) * 0.5f;
                    m_yt = m_yb + hh + hh;
                    m_scale = scale2;
                }
            }
            CalcCoefficient();
        }

        internal void ZoomIn()
        {
            // Halving the scale and moving the left and top edges in by a quarter of the span
            // keeps the center. For example, x from -2..2 becomes -1..1 once SetWindow recomputes
            // the right edge.
            m_scale *= 0.5f;
            float ratio = 0.25f;
            m_xl = m_xl + (m_xr - m_xl) * ratio;
            m_yt = m_yt - (m_yt - m_yb) * ratio;
            SetWindow();
        }

        internal void ZoomOut()
        {
            // Doubling the scale and moving the left and top edges out by half the span keeps the
            // center. For example, x from -1..1 becomes -2..2.
            m_scale *= 2.0f;
            float ratio = 0.5f;
            m_xl = m_xl - (m_xr - m_xl) * ratio;
            m_yt = m_yt + (m_yt - m_yb) * ratio;
            SetWindow();
        }

        internal void ZoomFull()
        {
            // Bounds with no extent on either axis are ignored. Otherwise a 5% margin is added on
            // each side.
            if (m_maxx - m_minx < 0.000000000000000000000000000001)
                return;
            if (m_maxy - m_miny < 0.000000000000000000000000000001)
                return;
            float maxx = m_maxx;
            float minx = m_minx;
            float maxy = m_maxy;
            float miny = m_miny;
            float dx = (maxx - minx) * 0.05f;
            float dy = (maxy - miny) * 0.05f;
            ZoomRegion(minx - dx, maxy + dy, maxx + dx, miny - dy, true);
        }

        internal void ZoomRegion(float xl, float yt, float xr, float yb, bool bZoomFull)
        {
            if (xr - xl < 0.000000000000000000000000000001)
                return;

            // Keeps the panel's aspect ratio. The axis where the requested region is relatively
            // larger is fitted exactly, and the other axis is widened around the region's center.
            // The scale is multiplied by the same factor as the fitted span, so SetWindow's
            // recomputation of the right and bottom edges agrees with the edges set here.
            float dywin = (m_yt - m_yb) / (m_xr - m_xl); // panel size ratio
            float ratio = (yt - yb) / (xr - xl); // world size ratio
                                                 // ratio<dywin; then adjust in x coordinates
            if (ratio > dywin)
            {
                m_scale = m_scale * (yt - yb) / (m_yt - m_yb);
                m_yt = yt; m_yb = yb;
                float dx = (yt - yb) / dywin * 0.5f;
                m_xl = (xl + xr) * 0.5f - dx;
                m_xr = (xl + xr) * 0.5f + dx;
            }
            else
            {
                m_scale = m_scale * (xr - xl) / (m_xr - m_xl);
                m_xl = xl;
                m_xr = xr;
                float dy = (xr - xl) * dywin * 0.5f;
                m_yt = (yt + yb) * 0.5f + dy;
                m_yb = (yt + yb) * 0.5f - dy;
            }
            SetWindow();
        }

        internal void CalcCoefficient()
        {
            // ToDvcX becomes c1*x - c2, which sends m_xl to pixel 0 and m_xr to m_width. On y the
            // coefficient is negative, so m_yt maps to 0 and m_yb to m_height, flipping y
            // downward.
            m_coeff.SetCoeff((double)m_width / (m_xr - m_xl),
                    (double)m_width * m_xl / (m_xr - m_xl),
                    (double)m_height / (m_yb - m_yt),
                    (double)m_height * m_yt / (m_yb - m_yt));
        }

        // winRect is the client rect of drawing when fitting the window
        internal void SetCoefficient(Rectangle rect, float xl, float yt, float xr, float yb)
        {
            // Modifiers 3, 4, 6 and 7 swap the device dimensions. Modifiers 1, 5, 6 and 7 mirror
            // x, and 2 and 5 mirror y.
            int modifier = m_modifier & 0xFF;
            if (modifier == 3 ||
                modifier == 4 ||
                modifier == 6 ||
                modifier == 7)
            {
                m_height = rect.Width;
                m_width = rect.Height;
            }
            else
            {
                m_width = rect.Width;
                m_height = rect.Height;
            }
            switch (modifier)
            {
                case 1: // Horizontal
                case 5:
                case 6:
                case 7: { float t = xl; xl = -xr; xr = -t; break; }
                default: break;
            }
            switch (modifier)
            {
                case 2: // Vertical
                case 5: { float t = yt; yt = -yb; yb = -t; break; }
                default: break;
            }
            switch (modifier)
            {
                case 3: // LRotation(Transpose)
                case 6:
                    {
                        // The spans are kept and the region's center (cx,cy) is moved to (-cy,cx).
                        // In case 4 below it is moved to (cy,-cx).
                        float cx = (xr + xl) * 0.5f;
                        float cy = (yt + yb) * 0.5f;
                        xr -= cx + cy; xl -= cx + cy;
                        yt += cx - cy; yb += cx - cy;
                        break;
                    }
                case 4: // RRotation
                case 7:
                    {
                        float cx = (xr + xl) * 0.5f;
                        float cy = (yt + yb) * 0.5f;
                        xr -= cx - cy; xl -= cx - cy;
                        yt -= cx + cy; yb -= cx + cy;
                        break;
                    }
                default: break;
            }
            // The same best-fit choice as SetWindow, but without the 0.2 margin.
            float height = (yt - yb) * m_width * 0.5f / m_height;
            float scale1 = height * 2.0f / m_width;
            float width = (xr - xl) * m_height * 0.5f / m_width;
            float scale2 = width * 2.0f / m_height;
            if (scale1 > scale2)
            {
                m_yt = yt;
                m_yb = yb;
                m_xl = xl - height + (xr - xl) * 0.5f;
                m_xr = m_xl + height + height;
                m_scale = scale1;
            }
            else
            {
                m_xl = xl;
                m_xr = xr;
                m_yb = yb - width + (yt - yb) * 0.5f;
                m_yt = m_yb + width + width;
                m_scale = scale2;
            }

            CalcCoefficient();
            if ((modifier == 3) || // LRotation(Transpose)	
                (modifier == 4) || // RRotation
                (modifier == 6) ||
                (modifier == 7))
            {
                // For the swapped cases, the offset also centers the swapped area. For example, a
                // 300×100 rect gives m_width 100 and m_height 300, so m_winXl = -rect.Left - 100.
                m_winXl = -rect.Left + (m_width - m_height) / 2;
                m_winYt = -rect.Top - (m_width - m_height) / 2;
            }
            else
            {
                m_winXl = -rect.Left; m_winYt = -rect.Top;
            }
        }

        public void SetViewCoeff(double c1, double c2, double c3, double c4)
        {
            m_coeff.SetCoeff(c1, c2, c3, c4);
        }

        /// <summary>
        /// Returns the absolute pixel length of the world distance dx. Both ends are rounded from
        /// the origin, and the offsets cancel. For example, with c1 = 50 and c2 = 0, dx = 0.3 gives
        /// 15.
        /// </summary>
        public void WcToDvcDelta(float dx, out int idx)
        {
            double x0 = m_coeff.ToDvcX(0);
            int x1;
            if (x0 >= 0)
                x1 = (int)(x0 + 0.5);
            else
                x1 = (int)(x0 - 0.5);
            double dx1 = m_coeff.ToDvcX(dx);
            int x2;
            if (dx1 >= 0)
                x2 = (int)(dx1 + 0.5);
            else
                x2 = (int)(dx1 - 0.5);

            idx = (x2 > x1) ? x2 - x1 : x1 - x2;
        }

        internal void WcToDvc(float x, float y, out int ix, out int iy)
        {
            // Rounds half away from zero, so -2.5 becomes -3 and 2.5 becomes 3. The window offset
            // is applied only when m_bPrinting is false.
            double x0 = m_coeff.ToDvcX(x);
            if (x0 >= 0)
                ix = (int)(x0 + 0.5);
            else
                ix = (int)(x0 - 0.5);
            if (!m_bPrinting)
                ix = ix - m_winXl;
            double y0 = m_coeff.ToDvcY(y);
            if (y0 >= 0)
                iy = (int)(y0 + 0.5);
            else
                iy = (int)(y0 - 0.5);

            if (!m_bPrinting)
                iy = iy - m_winYt;
        }

        internal void DvcToWc(int ix, int iy, out float x, out float y)
        {
            // Adds the offsets back without testing m_bPrinting.
            x = (float)m_coeff.ToWcX(ix + m_winXl);
            y = (float)m_coeff.ToWcY(iy + m_winYt);
        }

        /// <summary>
        /// Fills per-level x (and, if ydelta is nonzero, y) offsets at odd fractions
        /// (2i+1)/(48*ratio) of the deltas, skipping repeated offsets. For example, xdelta 48,
        /// ratio 1 and ydelta 0 give offsets 1, 3, …, 47 and stop at i = 24, where 49 &gt; 48.
        /// colors gets -(i+1) for each level plus one closing entry, so it needs one slot more than
        /// the returned count. A ratio of 0 returns -1.
        /// </summary>
        public int Get3DLevels(float ratio, int xdelta, ref int[] xdivisions, int ydelta, 
            ref int[] ydivisions, ref int[] colors, int basecolor)
        {
            if (ratio == 0) return -1;
            m_drawtool.Reset3DColor(basecolor);
            int nlevels = 0;
            int savedxdelta = 0, savedydelta = 0;
            int i;
            for (i = 0; i < MAX3DLEVELS + 1; i++)
            {
                int dx = (int)(xdelta * (i * 2 + 1) / (MAX3DLEVELS * 2 * ratio));
                int dy = dx;
                if (ydelta != 0)
                    dy = (int)(ydelta * (i * 2 + 1) / (MAX3DLEVELS * 2 * ratio));
                if (Math.Abs(dx) > Math.Abs(xdelta) ||
                    ((ydelta != 0) && Math.Abs(dy) > Math.Abs(ydelta)))
                    break;
                // Offsets of 0 are also skipped because the saved values start at 0. With xdelta 4
                // and ratio 1, the first level appears at i = 6.
                if (dx == savedxdelta && dy == savedydelta)
                    continue;

                xdivisions[nlevels] = dx;
                if (ydelta != 0)
                    ydivisions[nlevels] = dy;
                colors[nlevels++] = -(i + 1);
                savedxdelta = dx;
                savedydelta = dy;
            }
            colors[nlevels] = -(i + 1);
            return nlevels;
        }

        public Pen UsePen(int color)
        {
            return m_drawtool.GetPen(color);
        }

        public System.Drawing.Brush UseBrush(int color)
        {
            return m_drawtool.GetBrush(color);
        }
    }  //*** Pfsenv class

    class ViewCoeff
    { // for converting window coordinate system to device coordinate
        /// <summary>
        /// Coefficients of x' = c1*(scale*x + dx) - c2 and the matching y form. m_dx and m_dy stay
        /// 0 and m_scale stays 1, since nothing here assigns them.
        /// </summary>
        private double m_c1, m_c2, m_c3, m_c4;
        private double m_dx, m_dy, m_scale = 1.0f;

        public ViewCoeff()
        {
        }

        internal void SetCoeff(double a1, double a2, double a3, double a4)
        {
            m_c1 = a1; m_c2 = a2; m_c3 = a3; m_c4 = a4;
        }

        internal double ToDvcX(double x)
        {
            return m_c1 * (m_scale * x + m_dx) - m_c2;
        }

        internal double ToDvcY(double y)
        {
            return m_c3 * (m_scale * y + m_dy) - m_c4;
        }

        /// <summary>
        /// The inverse of ToDvcX and ToDvcY; c1 and c3 must be nonzero.
        /// </summary>
        internal double ToWcX(double x)
        {
            return (((x + m_c2) / m_c1 - m_dx) * m_scale);
        }

        internal double ToWcY(double y)
        {
            return (((y + m_c4) / m_c3 - m_dy) * m_scale);
        }
    }

    public class Pfsfont
    {
        private string m_sFaceName;
        private int m_nSize, m_nOrientation, m_nStyle;
        internal System.Drawing.Font m_font;

        /// <summary>
        /// The Italic, Bold and Underline bits of style are mapped to FontStyle flags. Size is
        /// passed as an em size in the font's default unit. Orientation is stored but not applied
        /// to m_font.
        /// </summary>
        public Pfsfont(string sName, int size, int orientation, int style)
        {
            m_sFaceName = sName;
            m_nSize = size;
            m_nOrientation = orientation;
            m_nStyle = style;
            System.Drawing.FontStyle fStyle = System.Drawing.FontStyle.Regular;
            if ((style & (int)FontFormat.Italic) != 0)
                fStyle |= System.Drawing.FontStyle.Italic;
            if ((style & (int)FontFormat.Bold) != 0)
                fStyle |= System.Drawing.FontStyle.Bold;
            if ((style & (int)FontFormat.Underline) != 0)
                fStyle |= System.Drawing.FontStyle.Underline;
            m_font = new System.Drawing.Font(sName, size, fStyle);
        }

        /// <summary>
        /// Returns the values given to the constructor, not values read back from m_font.
        /// </summary>
        public void GetFontInfo(out string sName, out int size, out int orientation, out int style)
        {
            sName = m_sFaceName;
            size = m_nSize;
            orientation = m_nOrientation;
            style = m_nStyle;
        }
    }
}
