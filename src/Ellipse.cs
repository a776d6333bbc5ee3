/*
 * Describes a full, half or quarter ellipse, given by a centre point (m_x, m_y) and a second point
 * whose distances from the centre are the radii. m_mode picks the upper or lower half and m_mode2
 * the right or left half; with both set the shape is a quarter. ToDvc converts both points to
 * device pixels, then works out the bounding box of the full ellipse and the GDI+ start and sweep
 * angles. DrawInDVC and GenXaml depend on those fields, so ToDvc must run first, as Draw does.
 * Both output paths choose an outline, a solid fill or a gradient fill from the environment's
 * modifier bits.
 */
using System;
using System.Drawing;

namespace pfsicon
{

    public class Ellipse : Display
    {
        /// <summary>
        /// Each row serves one mode from 1 to 4, and each character in it one modifier from 1 to 7;
        /// the digit found there becomes the new mode.
        /// </summary>
        private static string[] convmode = new string[] {"1243243","2134134","4312421","3421312"};
        private int m_mode; // 0 none, 1 half upper, -1 half lower
        private int m_mode2; //0 none, 1 half right, -1 half left
        /// <summary>
        /// Device bounding box of the whole ellipse. Halves and quarters use it too, because GDI+
        /// trims the shape by angle.
        /// </summary>
        private int m_ixl, m_ixr, m_iyt, m_iyb;
        /// <summary>
        /// GDI+ angles in degrees, measured clockwise on screen from the positive x axis.
        /// </summary>
        private int m_start, m_sweep;
        //
        public Ellipse()
        {
            m_nFill = 0;
            m_mode = m_mode2 = 0;
        }
        public override void Draw(Graphics g, Pfsenv env)
        {
            ToDvc(env);
            DrawInDVC(g, env, 0, 0);
        }
        public override void DrawInDVC(Graphics g, Pfsenv env, int dx, int dy)
        {
            int nFill = m_nFill;
            // Bit 512 forces an outline. Unless bit 256 is set and m_b3DOn is true, the stored
            // m_nFill is ignored and the fill colour alone decides, with 255 meaning an outline.
            // Only when both hold is m_nFill used, so gradient mode 2 can only occur then.
            if ((env.m_modifier & 512) != 0) nFill = 0; //B/W
            else if (!(((env.m_modifier & 256) != 0) && env.m_b3DOn)) //Standard Colored
            {
                if (m_fillcolor == 255) nFill = 0;
                else nFill = 1;
            }
            if (nFill == 1) //color fill
            {
                Brush br = env.UseBrush(m_fillcolor);
                // Fills the whole ellipse when no half is chosen; otherwise fills a pie using the
                // angles from GetAngle.
                if (m_mode == 0 && m_mode2 == 0)
                    g.FillEllipse(br, m_ixl, m_iyt, m_ixr - m_ixl + 1, m_iyb - m_iyt + 1);
                else
                    g.FillPie(br, m_ixl, m_iyt, m_ixr - m_ixl + 1, m_iyb - m_iyt + 1, m_start, m_sweep);
            }
            else if (nFill == 2) // 3D or B/W (filled with gradiants)
            {
                int[] w = new int[25]; //max colors
                int[] h = new int[25];
                int[] o = new int[26]; //max offsets
                // The levels are requested for both the half-width and the half-height, so the
                // bands shrink in both directions.
                int nC = env.Get3DLevels(1.0f, (m_ixr - m_ixl) >> 1, ref w, (m_iyb - m_iyt) >> 1, ref h, ref o, m_color);
                for (int i = 0; i <= nC; i++)
                {
                    // Band 0 covers the whole box, and band i is inset by the boundaries of band i
                    // - 1. For example, with w[0] = 4 and h[0] = 2, band 1 starts 4 pixels in from
                    // each side and 2 pixels in from the top and bottom.
                    int ix = (i == 0) ? 0 : w[i - 1];
                    int iy = (i == 0) ? 0 : h[i - 1];
                    Brush br = env.UseBrush(o[i]);
                    if (m_mode == 0 && m_mode2 == 0)
                        g.FillEllipse(br, m_ixl + ix, m_iyt + iy, m_ixr - m_ixl - ix - ix + 1, m_iyb - m_iyt - iy - iy + 1);
                    else
                        g.FillPie(br, m_ixl + ix, m_iyt + iy, m_ixr - m_ixl - ix - ix + 1, m_iyb - m_iyt - iy - iy + 1, m_start, m_sweep);
                }
            }
            else //line only 
            {
                // Any fill value other than 1 or 2 draws an outline or an arc.
                Pen pen = env.UsePen(m_color);
                if (m_mode == 0 && m_mode2 == 0)
                    g.DrawEllipse(pen, m_ixl, m_iyt, m_ixr - m_ixl + 1, m_iyb - m_iyt + 1);
                else
                    g.DrawArc(pen, m_ixl, m_iyt, m_ixr - m_ixl + 1, m_iyb - m_iyt + 1, m_start, m_sweep);
            }
        }
        public override string GenXaml(Pfsenv env)
        {
            string e = "";
            // The radii come from the device-space centre and second point set by the base ToDvc,
            // and left and top place the box of the full ellipse. For example, centre (50, 40) and
            // second point (60, 45) give rx 10, ry 5 and a 20 by 10 box at (40, 35).
            int rx = Math.Abs(m_ix2 - m_ix);
            int ry = Math.Abs(m_iy2 - m_iy);
            int left = m_ix - rx;
            int top = m_iy - ry;
            int width = rx * 2;
            int height = ry * 2;
            // Chooses the fill by the same rules as DrawInDVC.
            int nFill = m_nFill;
            if ((env.m_modifier & 512) != 0) nFill = 0; //B/W
            else if (!(((env.m_modifier & 256) != 0) && env.m_b3DOn)) //Standard Colored
            {
                if (m_fillcolor == 255) nFill = 0;
                else nFill = 1;
            }
            if (nFill == 1)
            {
                if (m_mode == 0 && m_mode2 == 0)
                    e += "<Ellipse Fill=\"Black\"" + " Canvas.Left=\"" + left.ToString() + "\" Canvas.Top=\"" + top.ToString() + "\" Width=\"" + width.ToString() + "\" Height=\"" + height.ToString() + "\"/>\r\n";
                else
                {
                    int startX, startY, endX, endY;
                    GetEndPoints(out startX, out startY, out endX, out endY);
                    // The arc segment uses radii rx and ry, no rotation, and large-arc and sweep
                    // flags of 0, running from the start point to the end point returned by
                    // GetEndPoints.
                    e += "<Path Fill=\"Black\" Data=\"M " + startX.ToString() + "," + startY.ToString() + " A " + rx.ToString() + "," + ry.ToString() + " 0 0 0 " + endX.ToString() + "," + endY.ToString() + "\"/>\r\n";
                }
            }
            else if (nFill == 2) // 3D or B/W
            {
                if (m_mode == 0 && m_mode2 == 0)
                {
                    e += "<Ellipse" + " Canvas.Left=\"" + left.ToString() + "\" Canvas.Top=\"" + top.ToString() + "\" Width=\"" + width.ToString() + "\" Height=\"" + height.ToString() + "\">\r\n";
                    e += "<Ellipse.Fill>\r\n";
                    e += "<RadialGradientBrush>\r\n";
                    e += "<RadialGradientBrush.GradientStops>\r\n";
                    e += "<GradientStop Color=\"White\" Offset=\"0.0\" />\r\n";
                    e += "<GradientStop Color=\"Black\" Offset=\"1.0\" />\r\n";
                    e += "</RadialGradientBrush.GradientStops>\r\n";
                    e += "</RadialGradientBrush>\r\n";
                    e += "</Ellipse.Fill>\r\n";
                    e += "</Ellipse>\r\n";
                }
                else
                {
                    int startX, startY, endX, endY;
                    GetEndPoints(out startX, out startY, out endX, out endY);
                    e += "<Path Data=\"M " + startX.ToString() + "," + startY.ToString() + " A " + rx.ToString() + "," + ry.ToString() + " 0 0 0 " + endX.ToString() + "," + endY.ToString() + "\">\r\n";
                    e += "<Path.Fill><RadialGradientBrush GradientOrigin=\"0.5,0.5\" ";
                    // Places the gradient centre on the straight edge of the half shape. A left
                    // half centres on its right side and a right half on its left; an upper half
                    // centres on its bottom and a lower half on its top. Quarters take the m_mode
                    // branch.
                    if (m_mode == 0)
                    {
                        if (m_mode2 < 0)
                        {
                            e += "Center=\"1,0.5\" RadiusX=\"1.0\" RadiusY=\"0.5\" >";
                        }
                        else
                        {
                            e += "Center=\"0,0.5\" RadiusX=\"1.0\" RadiusY=\"0.5\" >";
                        }
                    }
                    else
                    {
                        if (m_mode > 0)
                        {
                            e += "Center=\"0.5,1\" RadiusX=\"0.5\" RadiusY=\"1.0\" >";
                        }
                        else
                        {
                            e += "Center=\"0.5,0\" RadiusX=\"0.5\" RadiusY=\"1.0\" >";
                        }
                    }
                    e += "<RadialGradientBrush.GradientStops><GradientStop Color=\"White\" Offset=\"0.0\" /><GradientStop Color=\"Black\" Offset=\"1.0\" /></RadialGradientBrush.GradientStops></RadialGradientBrush></Path.Fill></Path>\r\n";
                }
            }
            else
            {
                if (m_mode == 0 && m_mode2 == 0)
                    e += "<Ellipse" + " Stroke=\"Black\" Canvas.Left=\"" + left.ToString() + "\" Canvas.Top=\"" + top.ToString() + "\" Width=\"" + width.ToString() + "\" Height=\"" + height.ToString() + "\"/>\r\n";
                else
                {
                    int startX, startY, endX, endY;
                    GetEndPoints(out startX, out startY, out endX, out endY);
                    e += "<Path" + " Stroke=\"Black\"";
                    e += " Data=\"M " + startX.ToString() + "," + startY.ToString() + " A " + rx.ToString() + "," + ry.ToString() + " 0 0 0 " + endX.ToString() + "," + endY.ToString() + "\"/>\r\n";
                }
            }
            return e;
        }

        public void SetMode(int mode, int modifier)
        {
            // Example: mode 1 with modifier 2 reads character 1 of "1243243", which is '2', so the
            // lower half is drawn. A mode or modifier of zero or less skips the remap, and a mode
            // above 4 or a modifier above 7 indexes past the table and throws.
            if ((mode > 0) && modifier > 0)
            {
                mode = convmode[mode - 1][modifier - 1] - '0';
            }
            // Mode 1 or 2 selects the upper or lower half, and mode 3 or 4 the right or left half;
            // any other value gives a full ellipse. Only one of the two fields is set here.
            m_mode = 0;
            m_mode2 = 0;
            if (mode == 1) m_mode = 1;
            else if (mode == 2) m_mode = -1;
            else if (mode == 3) m_mode2 = 1;
            else if (mode == 4) m_mode2 = -1;

        }
        private void GetDimension(Pfsenv env, out int xl, out int xr, out int yt, out int yb)
        {
            int xc, yc;
            env.WcToDvc(m_x, m_y, out xc, out yc); //center

            int xe, ye;
            env.WcToDvc(m_x2, m_y2, out xe, out ye); //End 

            // Adding and subtracting the absolute offsets at the centre gives the same box
            // whichever side of the centre the second point lies on.
            int dx = Math.Abs(xe - xc);
            int dy = Math.Abs(ye - yc);
            xl = xc - dx;
            xr = xc + dx;
            yt = yc - dy;
            yb = yc + dy;
        }
        /// <summary>
        /// The points lie where the bounding box meets the centre lines, ordered so that the arc
        /// with sweep flag 0, counter-clockwise on screen, covers the chosen part. For the upper
        /// half it runs from (m_ixr, m_iy) over the top to (m_ixl, m_iy).
        /// </summary>
        private void GetEndPoints(out int startX, out int startY, out int endX, out int endY)
        {
            // These defaults are replaced in every branch below.
            startX = endX = m_ixl;
            startY = endY = m_iy;
            if (m_mode == 0)
            {
                // For a right or left half the chord is vertical through the centre; a right half
                // runs from the bottom to the top.
                startX = endX = m_ix;
                if (m_mode2 > 0)
                {
                    startY = m_iyb;
                    endY = m_iyt;
                }
                else
                {
                    startY = m_iyt;
                    endY = m_iyb;
                }
                return;
            }
            if (m_mode > 0)
            {
                if (m_mode2 == 0)
                {
                    startY = endY = m_iy;
                    startX = m_ixr;
                    endX = m_ixl;
                }
                else
                    if (m_mode2 < 0)
                    {

                        startX = m_ix;
                        startY = m_iyt;
                        endX = m_ixl;
                        endY = m_iy;
                    }
                    else
                    {
                        startX = m_ixr;
                        startY = m_iy;
                        endX = m_ix;
                        endY = m_iyt;
                    }
                return;
            }
            if (m_mode2 == 0)
            {
                startY = endY = m_iy;
                startX = m_ixl;
                endX = m_ixr;
            }
            else
                if (m_mode2 < 0)
                {
                    startX = m_ixl;
                    startY = m_iy;
                    endX = m_ix;
                    endY = m_iyb;
                }
                else
                {
                    startX = m_ix;
                    startY = m_iyb;
                    endX = m_ixr;
                    endY = m_iy;
                }
        }
        /// <summary>
        /// A right half starts at -90, the top, and sweeps 180 through the right side; a left half
        /// starts at 90, the bottom. An upper half starts at 180, the left, and passes over the
        /// top; a lower half starts at 0. Quarters sweep 90 from the left for upper-left, the top
        /// for upper-right, the bottom for lower-left and the right for lower-right.
        /// </summary>
        private void GetAngle(out int start, out int sweep)
        {
            start = 0;
            sweep = 180;
            if (m_mode == 0)
            {
                if (m_mode2 > 0)
                    start = -90;
                else
                    start = 90;
            }
            else
                if (m_mode > 0)
                {
                    if (m_mode2 == 0)
                        start = 180; // left
                    else
                        if (m_mode2 < 0)
                        {
                            start = 180;
                            sweep = 90;
                        }
                        else
                        {
                            start = 270;
                            sweep = 90;
                        }
                }
                else
                {
                    if (m_mode2 == 0)
                        start = 0;
                    else
                        if (m_mode2 < 0)
                        {
                            start = 90;
                            sweep = 90;
                        }
                        else
                        {
                            start = 0;
                            sweep = 90;
                        }
                }

        }
        /// <summary>
        /// Returns the world extent of only the visible part, with the larger y as the top. For
        /// example, centre (10, 5), second point (14, 8) and the upper half give xl 6, xr 14, yt 8
        /// and yb 5.
        /// </summary>
        public override void getRange(ref float xl, ref float xr, ref float yt, ref float yb)
        {
            float dx = Math.Abs(m_x2 - m_x);
            float dy = Math.Abs(m_y2 - m_y);
            if (m_mode == 0)
            {
                yt = m_y + dy;
                yb = m_y - dy;
                if (m_mode2 == 0)
                {
                    xl = m_x - dx;
                    xr = m_x + dx;
                }
                else
                    if (m_mode2 < 0)
                    {
                        xl = m_x - dx;
                        xr = m_x;
                    }
                    else
                    {
                        xl = m_x;
                        xr = m_x + dx;
                    }
                return;
            }
            if (m_mode > 0)
            {
                yt = m_y + dy;
                yb = m_y;
            }
            else
            {
                yt = m_y;
                yb = m_y - dy;
            }
            if (m_mode2 == 0)
            {
                xl = m_x - dx;
                xr = m_x + dx;
            }
            else
                if (m_mode2 > 0)
                {
                    xl = m_x;
                    xr = m_x + dx;
                }
                else
                {
                    xl = m_x - dx;
                    xr = m_x;
                }

        }
        public override void ToDvc(Pfsenv env)
        {
            // The base call fills m_ix/m_iy with the centre and m_ix2/m_iy2 with the second point,
            // which GenXaml and GetEndPoints read. The box and the angles are worked out after it.
            base.ToDvc(env);
            GetDimension(env, out  m_ixl, out m_ixr, out m_iyt, out m_iyb);
            GetAngle(out m_start, out m_sweep);
        }
    }

}
