/*
 * Holds a tree of nested paths and drawing elements with their own transforms. Draw combines the
 * environment's modifier with this path's modifier through the two digit tables, then draws child
 * paths before its own elements. ConvCoord applies scaling about the centre, then the shift, then
 * the chosen mirror or rotation. getRange and GenXaml visit child paths first, then this path's
 * elements.
 */
using System;
using System.Collections;
using System.Drawing;

namespace pfsicon
{
	public class Path:Display
	{
		static string[] ConvCode/*[4]*/ =
		{
			"36750421",
			"47605312",
			"10576243",
			"25067134",
		};
		
		/// <summary>
		/// Indexed by the environment modifier. Each nonzero digit d applies row d-1 of ConvCode in
		/// turn.
		/// </summary>
		static string[] MultiplyModifier/*[8]*/ =
		{
			"00","30","40","10","20","34","42","41"
		};

		ArrayList m_elements;
		ArrayList m_paths;
		Path m_parentPath;
		internal Box m_Box;
		internal Ellipse m_Ellipse;
		internal Polygon m_Polygon;
		internal Text m_Text;
		internal int m_nPolygonCounter;
		internal int m_modifier;
		internal int m_curModifier;
		internal int m_curX, m_curY;
		float m_dx, m_dy;	// Shift value
		float m_cx, m_cy;	// Center
		float m_scalex = 1, m_scaley = 1;	// Scale
		bool m_bSubroutine;	// flag whether this path is subroutine

		public Path()
		{
			m_assoc = 'p';

			m_elements = new ArrayList();
			m_paths = new ArrayList();
			m_nPolygonCounter = -1;
		}

		public override void Draw(Graphics g, Pfsenv env)
		{
			m_curModifier = m_modifier;
			for (int ind = 0; ind < 2; ind ++)
			{
				// The low byte of env.m_modifier must be 0–7, and 0x30 turns a digit character
				// into its value. For env modifier 5 ("34") and m_modifier 0: ConvCode[2][0] gives
				// 1, then ConvCode[3][1] gives 5.
				int cur = MultiplyModifier[env.m_modifier & 0xff][ind] - 0x30;
				if (cur > 0)
					m_curModifier = ConvCode[cur - 1][m_curModifier] - 0x30;
			}
			foreach (Path path in m_paths)
				path.Draw(g, env);

			foreach (PathElem pelem in m_elements)
				pelem.Draw(g, env, this);
		}

		public override void getRange(ref float xl, ref float xr, ref float yt, ref float yb)
		{
			float pxl = 1e30F;
			float pxr = -1e30F;
			float pyt = -1e30F;
			float pyb = 1e30F;
			float dx = 1e30F;
			float dy = 1e30F;
			foreach (Path path in m_paths)
			{
				float dpxl = pxl;
				float dpxr = pxr;
				float dpyt = pyt;
				float dpyb = pyb;
				path.getRange(ref dpxl, ref dpxr, ref dpyt, ref dpyb);
				if (dpxl < pxl)
					pxl = dpxl;
				if (dpxr > pxr)
					pxr = dpxr;
				if (dpyt > pyt)
					pyt = dpyt;
				if (dpyb < pyb)
					pyb = dpyb;
			}
			
			// A subroutine path adds only its children's extent. The own-modifier swap keeps the
			// environment's modifier out of the measurement, and the previous value is restored
			// afterwards.
			if (!m_bSubroutine)
			{
				int oldModifier = m_curModifier;
				m_curModifier = m_modifier;
				foreach (PathElem pelem in m_elements)
					pelem.getRange(ref pxl, ref pxr, ref pyt, ref pyb, ref dx, ref dy, this);
				m_curModifier = oldModifier;
			}

			// The caller's bounds are overwritten only when something was actually measured.
			if (pxl < 1e30F)
				xl = pxl;
			if (pxr > -1e30F)
				xr = pxr;
			if (pyb < 1e30F)
				yb = pyb;
			if (pyt > -1e30F)
				yt = pyt;
		}
	
		public override string GenXaml(Pfsenv env)
		{
			string str = "";
			foreach (Path path in m_paths)
			{
				// Each child path is wrapped in its own Canvas.
				str += "<Canvas>\r\n";
				str += path.GenXaml(env);
				str += "</Canvas>\r\n";
			}
			foreach (PathElem pelem in m_elements)
				str += pelem.GenXaml(env, this);
			return str;
		}
	
		public void AddElement(PathElem elem)
		{
			m_elements.Add(elem);
		}

		public void AddPath(Path path)
		{
			// Setting the parent makes ConvCoord use m_modifier rather than the combined
			// m_curModifier.
			path.m_parentPath = this;
			m_paths.Add(path);
		}

		public void Shift(float dx, float dy, bool bRelative)
		{
			if (bRelative)
			{
				// A relative shift accumulates, and an absolute shift replaces the current one.
				m_dx += dx;
				m_dy += dy;
			}
			else
			{
				m_dx = dx;
				m_dy = dy;
			}
		}

		public void Scale(float sx, float sy)
		{
			m_scalex = sx;
			m_scaley = sy;
		}

		public void Center(float x, float y)
		{
			m_cx = x;
			m_cy = y;
		}

		public void ConvCoord(float x, float y, out float xx, out float yy)
		{
			// Convert <X> with <CX> & <SCX>
			x = m_scalex * (x - m_cx) + m_cx;
			// Convert <Y> with <CY> & <SCY>
			y = m_scaley * (y - m_cy) + m_cy;
			
			// shift coordinates
			x += m_dx;
			y += m_dy;
			
			int m = m_parentPath != null ? m_modifier : m_curModifier;
			if (m > 0)
			{
				// The origin is zero, so the offset terms cancel. For example, case 3 maps (2,1)
				// to (-1,2).
				float xori = 0;
				float yori = 0;

				switch (m)
				{
				case 1:
					x = -x + xori + xori;
					break;
				case 2:
					y = -y + yori + yori;
					break;
				case 3:
					{
						float tmp = x;
						x = -y + yori + xori;
						y = tmp - xori + yori;
					}
					break;
				case 4:
					{
						float tmp = x;
						x = y - yori + xori;
						y = -tmp + xori + yori;
					}
					break;
				case 5:
					x = -x + xori + xori;
					y = -y + yori + yori;
					break;
				case 6:
					{
						float tmp = x;
						x = -y + yori + xori;
						y = -tmp + xori + yori;
					}
					break;
				case 7:
					{
						float tmp = x;
						x = y - yori + xori;
						y = tmp - xori + yori;
					}
					break;
				}
			}
			xx = x;
			yy = y;
		}
	}
}
