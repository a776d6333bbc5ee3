/*
 * Base class for drawable shapes. It holds two world-coordinate points as floats and their
 * device-pixel counterparts as ints, along with colour, line and fill attributes. Subclasses
 * override Draw, DrawInDVC and GenXaml, which here draw nothing and return an empty string.
 * Subclasses also extend ToDvc, whose conversion of both points must run before any device field
 * is read.
 */
using System;
using System.Drawing;

namespace pfsicon
{
    public class Display
    {
        internal float m_x, m_y;
        internal float m_x2, m_y2;
        protected int m_ix, m_iy;
        protected int m_ix2, m_iy2;
        int m_bx, m_by;
        internal byte m_color;
        internal byte m_fillcolor;
        internal byte m_linetype;
        internal byte m_width;
        byte m_flag;
        internal Int32 m_Color;
        internal Int32 m_FillColor;
        internal char m_assoc;
        internal byte m_nFill;
        private int m_sourceLine;
        public Display()
        {
            m_assoc = '\0';
            m_color = 0;
            // A value of 255 marks the fill colour, and below the fill mode, as unset; Ellipse
            // treats a fill colour of 255 as meaning no fill.
            m_fillcolor = 255;
            m_width = 0;
            m_linetype = 1;
            m_Color = 0;
            m_FillColor = 0;
            m_bx = m_by = 0;
            m_flag = 0;
            m_nFill = 255;
            m_x = m_y = m_x2 = m_y2 = 0.0f;
        }
        /// <summary>
        /// Returns the two stored points unchanged as the extent. Ellipse overrides this because
        /// its points are a centre and an edge point.
        /// </summary>
        public virtual void getRange(ref float xl, ref float xr, ref float yt, ref float yb)
        {
            xl = m_x;
            xr = m_x2;
            yt = m_y;
            yb = m_y2;
        }
        public virtual void Draw(Graphics g, Pfsenv env)
        {
        }
        public virtual void DrawInDVC(Graphics g, Pfsenv env, int dx, int dy)
        {
        }
        public virtual string GenXaml(Pfsenv env)
        {
            return "";
        }
        public virtual void ToDvc(Pfsenv env)
        {
            // Each point is converted on its own, so m_ix/m_iy always comes from the first point
            // and m_ix2/m_iy2 from the second.
            env.WcToDvc(m_x, m_y, out m_ix, out m_iy);
            env.WcToDvc(m_x2, m_y2, out m_ix2, out m_iy2);
        }
    }
}
