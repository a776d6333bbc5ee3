/*
 * Hands out GDI+ pens, brushes and fonts, using a fixed 17-entry palette and a 26-step shaded
 * ramp. A colour number of zero or more indexes the palette; a negative number -k picks ramp entry
 * k - 1, so -1 to -26 are valid. Reset3DColor rebuilds the ramp from one palette colour. GetPen
 * and GetBrush keep only the last object they made and dispose it when a different colour is
 * requested, so a returned pen or brush can be used only until the next request for another
 * colour.
 */
using System;
using System.Drawing;
using System.Collections;

namespace pfsicon
{
	public class DrawTool
	{
		byte[,] PalRGB = new byte[,] { { 0, 0,  0},
                            { 0, 0,128},{ 0,128, 0}, { 0,128,128}, {128, 0,  0}, {128, 0,128},
                            {128,128, 0},{192,192,192}, {128,128,128},{0, 0,255}, {0, 255, 0},
                            {0,255,255},{255,  0,  0},{255,  0,255},{255,255,  0},{255,255,255},
                            {235,235,235} };
		byte[,] RGB3D = new byte[,] {
						 {0, 0, 0},
						 {255, 255, 230}
		};
		int m_N3Dcolors = 26;
		System.Drawing.Color[] m_colors;
		System.Drawing.Color[] m_3Dcolors;
		/// <summary>
		/// These start values match no valid request, so the first call to Reset3DColor, GetPen or
		/// GetBrush always builds its object.
		/// </summary>
		int m_cur3DColor = -1;
		int m_curPenColor = -100;
		int m_curBrushColor = -100;
		System.Drawing.Pen m_curPen;
		System.Drawing.Brush m_curBrush;
		ArrayList m_Fonts;
		public DrawTool()
		{
			m_Fonts = new ArrayList();
			m_colors = new System.Drawing.Color[17];
			for (int i = 0; i < 17; i++)
			{
				m_colors[i] = System.Drawing.Color.FromArgb(PalRGB[i, 0], PalRGB[i, 1], PalRGB[i, 2]);
			}
			m_3Dcolors = new System.Drawing.Color[m_N3Dcolors];
			Reset3DColor(0);
		}
		public void Reset3DColor(int color)
		{
			// Palette entry 15 is mapped to entry 0, so a white request yields the same ramp as
			// black. The method returns early if the ramp was already built from this colour.
			if (color == 15)
				color = 0; //White is specialcase

			if (color == m_cur3DColor) return;
			m_cur3DColor = color;
			for (int k = 0; k < 3; k++)
			{
				RGB3D[0, k] = PalRGB[color, k];
			}
			float dR, dG, dB;
			dR = RGB3D[1, 0] - RGB3D[0, 0];
			dG = RGB3D[1, 1] - RGB3D[0, 1];
			dB = RGB3D[1, 2] - RGB3D[0, 2];
			// Each step blends from the base colour toward the fixed end colour by t = (1 - r +
			// sqrt(1 - r*r)) / 2, with r falling from 1 to 0. Step 0 has t = 0 and is the base
			// colour, and step 25 has t = 1 and is the end colour. Step 13 has r = 0.48 and t of
			// about 0.70, so starting from black its red is 178.
			for (int i = 0; i < m_N3Dcolors; i++)
			{
				float r = (float)(m_N3Dcolors - 1 - i) / (m_N3Dcolors - 1);
				float t = (float)Math.Sqrt(1.0f - r * r);
				t = (1.0f - r + t) * .5f;
				int nR, nG, nB;
				nR = (int)(dR * t + RGB3D[0, 0]);
				nG = (int)(dG * t + RGB3D[0, 1]);
				nB = (int)(dB * t + RGB3D[0, 2]);
				m_3Dcolors[i] = System.Drawing.Color.FromArgb(nR, nG, nB);
			}
		}
		public System.Drawing.Pen GetPen(int color)
		{
			if (color == m_curPenColor) return m_curPen;
			System.Drawing.Color c;
			if (color < 0)
			{
				c = m_3Dcolors[(-color) - 1];
			}
			else
			{
				c = m_colors[color];
			}
			// The previous pen is disposed here, so callers must neither hold on to nor dispose a
			// pen they were given.
			if (m_curPen != null) m_curPen.Dispose();
			m_curPen = new System.Drawing.Pen(c);
			m_curPenColor = color;
			return m_curPen;
		}
		public System.Drawing.Brush GetBrush(int color)
		{
			if (color == m_curBrushColor) return m_curBrush;
			System.Drawing.Color c;
			if (color < 0)
			{
				c = m_3Dcolors[(-color) - 1];
			}
			else
			{
				c = m_colors[color];
			}
			if (m_curBrush != null) m_curBrush.Dispose();
			m_curBrush = new System.Drawing.SolidBrush(c);
			m_curBrushColor = color;
			return m_curBrush;
		}
		public Pfsfont GetFont(string sName0, int size0, int orientation0, int style0)
		{
			// Fonts are matched on name, size, orientation and style by a linear search. A miss
			// creates a new font and keeps it for later calls, so the list only grows.
			foreach (Pfsfont f in m_Fonts)
			{
				string sName;
				int size, style, orientation;
				f.GetFontInfo(out sName, out size, out orientation, out style);
				if ((sName == sName0) && (size == size0) && (orientation == orientation0) && (style == style0)) return f;
			}
			Pfsfont newf = new Pfsfont(sName0, size0, orientation0, style0);
			m_Fonts.Add(newf);
			return newf;
		}
	}
}
