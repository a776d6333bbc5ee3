/*
 * Describes an axis-aligned rectangle that can paint itself with GDI+ or write itself out as a
 * XAML Rectangle element. Draw first calls ToDvc, which puts the world-coordinate corners in order
 * and has the base class convert them to device pixels, and only then paints through DrawInDVC.
 * GenXaml reads the same device fields, so ToDvc must have run before it is called. The value of
 * m_nFill chooses between an outline, a solid fill and a banded gradient fill.
 */
using System.Drawing;

namespace pfsicon
{
    public class Box : Display
    {
        public Box()
        {
            m_assoc = 'b'; // type = BOX
            m_nFill = 0;
        }
        public override void Draw(Graphics g, Pfsenv env)
        {
            ToDvc(env);
            DrawInDVC(g, env, 0, 0);
        }
        public override void DrawInDVC(Graphics g, Pfsenv env, int dx, int dy)
        {
            if (m_nFill == 0)
            {
                Pen p = env.UsePen(m_color);
                // Corners are treated as inclusive pixel positions, so a box running from x 10 to
                // x 20 is given a width of 11.
                g.DrawRectangle(p, m_ix, m_iy, (m_ix2 - m_ix + 1), (m_iy2 - m_iy + 1));
            }
            else if (m_nFill == 1)
            {
                Brush b = env.UseBrush(m_color);
                g.FillRectangle(b, m_ix, m_iy, (m_ix2 - m_ix + 1), (m_iy2 - m_iy + 1));
            }
            else
            {
                // ix is the inset of the current band from each edge; it starts at 0, so the first
                // band covers the whole rectangle.
                int ix = 0;
                int size;
                // In mode 2 the bands shrink in from the left and right sides, so the half-width
                // sets the depth. Any other mode above 1 uses the half-height and shrinks the
                // bands in from the top and bottom.
                if (m_nFill == 2) size = (m_ix2 - m_ix) >> 1; else size = (m_iy2 - m_iy) >> 1;
                int[] len = new int[25]; // maximum colors
                int[] offsets = new int[26];//maximum offsets
                int n = env.Get3DLevels(1.0f, size, ref len, 0, ref len, ref offsets, m_color);
                // The loop runs to n inclusive, so n + 1 bands are painted, each one on top of the
                // last. Example in mode 2 with x from 0 to 20: band 0 is 21 pixels wide; if len[0]
                // is 3, band 1 starts at x 3 and is 20 - 6 + 1 = 15 wide.
                for (int i = 0; i <= n; i++)
                {
                    int iy = len[i];
                    // offsets[i] serves as the colour number for band i.
                    Brush b = env.UseBrush(offsets[i]);
                    if (m_nFill == 2)
                    {
                        g.FillRectangle(b, m_ix + ix, m_iy, (m_ix2 - m_ix - ix - ix + 1), (m_iy2 - m_iy + 1));
                    }
                    else
                    {
                        g.FillRectangle(b, m_ix, m_iy + ix, (m_ix2 - m_ix + 1), (m_iy2 - m_iy - ix - ix + 1));
                    }
                    // The boundary returned for this band becomes the inset of the next band.
                    ix = iy;
                }
            }
        }
        public override string GenXaml(Pfsenv env)
        {
            string rec = "";
            int width = m_ix2 - m_ix + 1;
            int height = m_iy2 - m_iy + 1;
            // The XAML output is black, or black to white to black, whatever m_color holds.
            if (m_nFill == 0)
            {
                rec = "<Rectangle Stroke=\"Black\" Width=\"" + width.ToString() + "\" Height=\"" + height.ToString() + "\" Canvas.Top=\"" + m_iy.ToString() + "\" Canvas.Left=\"" + m_ix.ToString() + "\" />";
            }
            else if (m_nFill == 1)
            {
                rec = "<Rectangle Fill=\"Black\" Width=\"" + width.ToString() + "\" Height=\"" + height.ToString() + "\" Canvas.Top=\"" + m_iy.ToString() + "\" Canvas.Left=\"" + m_ix.ToString() + "\" />";
            }
            else //with gradient color
            {
                rec = "<Rectangle Width=\"" + width.ToString() + "\" Height=\"" + height.ToString() + "\" Canvas.Top=\"" + m_iy.ToString() + "\" Canvas.Left=\"" + m_ix.ToString() + "\" >\r\n";
                rec += "<Rectangle.Fill>";
                if (m_nFill == 2)
                {
                    // Fill mode 2 runs the gradient from left to right, matching the side-inset
                    // bands in DrawInDVC; every other gradient mode runs it from top to bottom.
                    rec += "<LinearGradientBrush StartPoint=\"0,0.5\" EndPoint=\"1,0.5\">";
                }
                else
                {
                    rec += "<LinearGradientBrush StartPoint=\"0.5,0\" EndPoint=\"0.5,1\">";
                }
                rec += "<LinearGradientBrush.GradientStops><GradientStop Color=\"Black\" Offset=\"0.0\" /><GradientStop Color=\"White\" Offset=\"0.5\" /><GradientStop Color=\"Black\" Offset=\"1.0\" /></LinearGradientBrush.GradientStops></LinearGradientBrush></Rectangle.Fill></Rectangle>";
            }
            rec += "\r\n";
            return rec;
        }
        public override void ToDvc(Pfsenv env)
        {
            // Swaps the corners so the first one has the smaller x and the larger y, which is the
            // top edge. The width and height arithmetic then always sees the corners in the same
            // order, even when they were given reversed.
            if (m_x > m_x2) { float tmp = m_x; m_x = m_x2; m_x2 = tmp; }
            if (m_y < m_y2) { float tmp = m_y; m_y = m_y2; m_y2 = tmp; }
            base.ToDvc(env);
        }

    }
}
