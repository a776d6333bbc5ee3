/*
 * Holds the drawable parts of one icon phase and computes the world-space field they occupy.
 * Objects are appended with AddObject or AddPort, and PostCompile then sorts the IOPort objects
 * into input and output lists, picks up the last LabelPos as the label position, and recomputes
 * the bounding field. The drawing and XAML methods feed that field to Pfsenv.SetCoefficient so
 * that world coordinates map onto a target rectangle. IOPort turns its one-letter direction
 * attribute into angles, arrows and XAML connectors, and the modifier tables rotate or mirror it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Drawing;

namespace pfsicon
{
	public class IconPhase
	{
		private int m_phase;
		/// <summary>
		/// Parallel lists: entry i of m_fieldbase is the left/top corner and entry i of m_fieldend
		/// is the right/bottom corner of extra field i.
		/// </summary>
		private List<System.Windows.Point> m_fieldbase;
		private List<System.Windows.Point> m_fieldend;
		private ArrayList m_objects;
		private List<IOPort> m_inputs;
		private List<IOPort> m_outputs;
		private float m_labx, m_laby;
		/// <summary>
		/// World-space bounds of the phase. Y grows upward, so yt is above yb. They keep these ±0.4
		/// defaults, or the SetField values, until UpdateSize finds at least one 'p' object.
		/// </summary>
		private float m_xl = -0.4f;
		private float m_yt = 0.4f;
		private float m_xr = 0.4f;
		private float m_yb = -0.4f;

		public IconPhase(int phase)
		{
			m_phase = phase;
			m_objects = new ArrayList();
			m_inputs = new List<IOPort>();
			m_outputs = new List<IOPort>();
			m_fieldbase = new List<System.Windows.Point>();
			m_fieldend = new List<System.Windows.Point>();
		}
		public void Clear()
		{
			m_objects.Clear();
			m_inputs.Clear();
			m_outputs.Clear();
		}
		public void AddObject(Display obj)
		{
			m_objects.Add(obj);
		}
		public void PostCompile()
		{
			// The lists are rebuilt from scratch, so calling this again after more AddObject calls
			// does not add duplicates.
			m_inputs.Clear();
			m_outputs.Clear();
			foreach (Display d in m_objects)
			{
				if (d is IOPort)
				{
					IOPort io = (IOPort)d;
					if (io.IOtype == PfsDef.INPUT)
						m_inputs.Add(io);
					else
						m_outputs.Add(io);
				}
				else if (d is LabelPos)
				{
					m_labx = d.m_x;
					m_laby = d.m_y;
				}
			}
			UpdateSize();
		}
		public void SetField(float xl, float xr, float yt, float yb)
		{
			m_xl = xl;
			m_xr = xr;
			m_yt = yt;
			m_yb = yb;
		}
		public void AddField(float xl, float xr, float yt, float yb)
		{
			System.Windows.Point pb = new System.Windows.Point(xl, yt);
			System.Windows.Point pe = new System.Windows.Point(xr, yb);
			m_fieldbase.Add(pb);
			m_fieldend.Add(pe);
		}
		public int FieldsCount{
			get {
				return m_fieldbase.Count;
			}
		}
		public void GetField(int ith, out double xl,out double yt ,out double xr,out double yb)
		{
			xl = m_fieldbase[ith].X;
			yt = m_fieldbase[ith].Y;
			xr = m_fieldend[ith].X;
			yb = m_fieldend[ith].Y;
		}

		public void getField(out float xl, out float xr, out float yt, out float yb)
		{
			// The bounds are recomputed first, so any 'p' object overrides values given to
			// SetField.
			UpdateSize();
			xl = m_xl;
			xr = m_xr;
			yt = m_yt;
			yb = m_yb;
		}
		public void getLabelPos(out float x, out float y)
		{
			x = m_labx;
			y = m_laby;
		}
		public void setLabelPos(float x, float y)
		{
			m_labx = x;
			m_laby = y;
		}

		public void Draw(Graphics g, Pfsenv env)
		{
			// Draws every object, whatever its m_assoc, using whatever coordinate mapping env
			// already holds.
			if (m_objects.Count == 0)
				return;

			foreach (Display d in m_objects)
				d.Draw(g, env);
		}

		public void Draw(Graphics g, Pfsenv env, Rectangle rect)
		{
			if (m_objects.Count == 0)
				return;
			// A target smaller than 5 pixels in either direction draws nothing, and the
			// coefficients are left untouched.
			if (rect.Width < 5 || rect.Height < 5)
				return;

			env.SetCoefficient(rect, m_xl, m_yt, m_xr, m_yb);
			foreach (Display d in m_objects)
			{
				if (d.m_assoc == 'p')
					d.Draw(g, env);
			}
		}

		public int NumberOfPorts
		{
			get { return m_inputs.Count + m_outputs.Count; }
		}
		/// <summary>
		/// Ports are numbered with inputs first, then outputs. With 2 inputs and 3 outputs, index 3
		/// returns outputs[1] and index 5 returns null.
		/// </summary>
		public IOPort GetPort(int index)
		{
			if (index < m_inputs.Count)
				return m_inputs[index];
			else if (index < m_inputs.Count + m_outputs.Count)
				return m_outputs[index - m_inputs.Count];
			else
				return null;
		}
		/// <summary>
		/// x and y are in hundredths of a world unit: 40 becomes 0.4. PostCompile then puts the new
		/// port into the right list and refreshes the field.
		/// </summary>
		public IOPort AddPort(string name, int IOtype, char attrib, double x, double y)
		{
			IOPort ip = new IOPort(name);
			ip.IOtype = IOtype;
			ip.At((float)(x/100), (float)(y/100));
			ip.Attribute = attrib;
			AddObject(ip);
			PostCompile();
			return (ip);
		}
		/// <summary>
		/// Only 'p' objects count toward the bounds. Each getRange call is seeded with the current
		/// extremes, so an object that reports nothing leaves them unchanged. If no 'p' object
		/// exists, the previous field stays.
		/// </summary>
		void UpdateSize()
		{
			if (m_objects.Count == 0)
				return;
			int nc = 0;
			float pxl = 1e30f;
			float pxr = -1e30f;
			float pyt = -1e30f;
			float pyb = 1e30f;
			foreach (Display d in m_objects)
			{
				float dpxl = pxl;
				float dpxr = pxr;
				float dpyt = pyt;
				float dpyb = pyb;
				if (d.m_assoc == 'p')
				{
					d.getRange(ref dpxl, ref dpxr, ref dpyt, ref dpyb);
					nc ++;
					if (dpxl < pxl)
						pxl = dpxl;
					if (dpxr > pxr)
						pxr = dpxr;
					if (dpyt > pyt)
						pyt = dpyt;
					if (dpyb < pyb)
						pyb = dpyb;
				}
			}
			if (nc > 0)
			{
				m_xl = pxl;
				m_xr = pxr;
				m_yt = pyt;
				m_yb = pyb;
			}
		}

		public string GenXaml(Pfsenv env, Rectangle rect)
		{
			// An empty rectangle keeps the coefficients env already has.
			if (!rect.IsEmpty)
				env.SetCoefficient(rect, m_xl, m_yt, m_xr, m_yb);

			string str = "";
			foreach (Display d in m_objects)
			{
				if (d.m_assoc == 'p')
					str += d.GenXaml(env);
			}
			return str;
		}

		public string GenXamlConnectors(List<string> occupiedports, double scale)
		{
			string str = "";
			// Inputs are emitted before outputs. A null occupiedports list marks every connector
			// as unoccupied.
			foreach (IOPort io in m_inputs)
			{
				bool bOcc = occupiedports == null ? false : occupiedports.Contains(io.PortName);
				str += io.GenXamlConnector(bOcc, scale);
			}
			foreach (IOPort io in m_outputs)
			{
				bool bOcc = occupiedports == null ? false : occupiedports.Contains(io.PortName);
				str += io.GenXamlConnector(bOcc, scale);
			}
			return str;
		}
	}

	public class IOPort:Display
	{
		string m_sName;
		int m_IOtype;
		char m_attrib;
		bool m_bRanged;
		float m_x1, m_y1;
		/// <summary>
		/// Direction codes. Lowercase letters are given to inputs and uppercase letters to outputs
		/// by SetDirection. A code's position in this string selects its row in convcode.
		/// </summary>
		static string attribs/*[8]*/ = "lrudLRUD";
		/// <summary>
		/// Row = attribute index, column = modifier - 1. Modifier 3 on 'l' reads convcode[0][2] and
		/// yields 'd', which matches ConvCoord case 3 turning (-1,0) into (0,-1).
		/// </summary>
		static string[] convcode/*[8][7]*/ =
			{
				"rldurud",
			   	"lrudldu",
				"udlrdlr",
				"durlurl",
				"RLDURUD",
				"LRUDLDU",
				"UDLRDLR",
				"DURLURL",
			};
		public IOPort(string name)
		{
			m_sName = name;
		}
		public int IOtype {
			get {return m_IOtype;}
			set {m_IOtype = value;}
		}
		public string PortName {
			get {return m_sName;}
		}
		public bool Ranged {
			get { return m_bRanged; }
		}
		public string DefPort{ get; set; }
		public string Group{ get; set; }
		public string PortType{ get; set; }

		public void At(float x, float y)
		{
			m_x = x;
			m_y = y;
		}
		/// <summary>
		/// The position becomes the midpoint. The port counts as ranged when either half-span
		/// exceeds 0.05. For example, x1=0 and x2=0.2 give m_x=0.1 and a half-span of 0.1, so the
		/// port is ranged.
		/// </summary>
		public void Range(float x1, float y1, float x2, float y2)
		{
			m_x1 = x1;
			m_y1 = y1;
			m_x2 = x2;
			m_y2 = y2;
			m_x = (m_x1 + m_x2)/2;
			m_y = (m_y1 + m_y2)/2;
			if (Math.Abs(m_x2 - m_x) > 0.05f || Math.Abs(m_y2 - m_y) > 0.05f)
				m_bRanged = true;
		}
		public int Direction{get{
			if (m_attrib == 'l' || m_attrib == 'L' || m_attrib == 'r' || m_attrib == 'R')
				return PfsDef.H;
			else
				return PfsDef.V;
		}}
		public int PortDirection(int modifier)
		{
			char attrib = ConvAttrib(modifier, m_attrib);
			if (attrib == 'l' || attrib == 'L' || attrib == 'r' || attrib == 'R')
				return PfsDef.H;
			else
				return PfsDef.V;
		}
		public char Attribute {
			get {return m_attrib;}
			set {m_attrib = value;}
		}
		public string Moniker{ get; set; }
		/// <summary>
		/// Matches exactly, or treats a stored moniker ending in ".[]" as a wildcard for its last
		/// segment. Stored "a.b.[]" matches "a.b.x" because both prefixes before the last dot are
		/// "a.b".
		/// </summary>
		public bool MatchMoniker(string moniker)
		{
			if (moniker == Moniker)
				return true;
			if (Moniker != null)
			{
				if (Moniker.EndsWith(".[]"))
				{
					int p1 = moniker.LastIndexOf('.');
					int p2 = Moniker.LastIndexOf('.');
					if (p1 >= 0 && p2 >= 0)
					{
						if (moniker.Substring(0, p1) == Moniker.Substring(0, p2))
							return true;
					}
				}
			}
			return false;
		}

		public char Attrib(int modifier, bool ToLower = true)
		{
			char attrib = ConvAttrib(modifier, m_attrib);
			if (ToLower)
				return char.ToLower(attrib);
			return attrib;
		}
		/// <summary>
		/// Modifiers 3 and 4 are the two opposite quarter turns. Swapping them converts the code
		/// with the reverse rotation before lowering its case.
		/// </summary>
		public char Attrib(int modifier, char attrib)
		{
			if (modifier == 3)
				modifier = 4;
			else if (modifier == 4)
				modifier = 3;
			return char.ToLower(ConvAttrib(modifier, attrib));
		}
		/// <summary>
		/// Snaps the angle to the nearest quarter. Degrees 100 give (100+45)/90 = 1, which is 'U'
		/// for an output and 'd' otherwise. Degrees 350 give 4, which falls to the last branch, the
		/// same as 270.
		/// </summary>
		public void SetDirection(int angle)
		{
			if (angle < 0)
				angle += 360;
			else if (angle >= 360)
				angle -= 360;
			int d = (angle + 45)/90;
			if (d == 0)
				m_attrib = m_IOtype == PfsDef.OUTPUT ? 'R' : 'l';
			else if (d == 1)
				m_attrib = m_IOtype == PfsDef.OUTPUT ? 'U' : 'd';
			else if (d == 2)
				m_attrib = m_IOtype == PfsDef.OUTPUT ? 'L' : 'r';
			else
				m_attrib = m_IOtype == PfsDef.OUTPUT ? 'D' : 'u';
		}

		/// <summary>
		/// Pairs opposite-case letters, the inverse of SetDirection's choice: an output 'D' and an
		/// input 'u' both give 90.
		/// </summary>
		public int GetAngle()
		{
			if (m_attrib == 'D' || m_attrib == 'u')
				return 90;
			else if (m_attrib == 'U' || m_attrib == 'd')
				return -90;
			else if (m_attrib == 'L' || m_attrib == 'r')
				return 180;
			else
				return 0;
		}
		/// <summary>
		/// Pairs same letters regardless of case. This angle is the rotation applied to the
		/// connector polygon in GenXamlConnector.
		/// </summary>
		public int GetAngle2()
		{
			if (m_attrib == 'U' || m_attrib == 'u')
				return 90;
			else if (m_attrib == 'D' || m_attrib == 'd')
				return -90;
			else if (m_attrib == 'R' || m_attrib == 'r')
				return 180;
			else
				return 0;
		}

		void ConvCoord(int modifier, ref float x, ref float y)
		{
			switch (modifier)
			{
			case 1:
				x = -x;
				break;
			case 2:
				y = -y;
				break;
			case 3:
				{
					float tmp = x;
					x = -y;
					y = tmp;
				}
				break;
			case 4:
				{
					float tmp = x;
					x = y;
					y = -tmp;
				}
				break;
			case 5:
				x = -x;
				y = -y;
				break;
			case 6:
				{
					float tmp = x;
					x = -y;
					y = -tmp;
				}
				break;
			case 7:
				{
					float tmp = x;
					x = y;
					y = tmp;
				}
				break;
			}
		}

		/// <summary>
		/// Modifier 0 and unknown characters pass through unchanged. Any other modifier must lie
		/// between 1 and 7 to index convcode.
		/// </summary>
		public static char ConvAttrib(int modifier, char attrib)
		{
			if (modifier == 0)
				return attrib;
			int ath = attribs.IndexOf(attrib);
			if (ath < 0)
				return attrib;
			return convcode[ath][modifier - 1];
		}
		public static int PortDirection(int modifier, char attrib0)
		{
			char attrib = ConvAttrib(modifier, attrib0);
			if (attrib == 'l' || attrib == 'L' || attrib == 'r' || attrib == 'R')
				return PfsDef.H;
			else
				return PfsDef.V;
		}

		public string GenXamlConnector(bool occupied, double iconscale)
		{
			const double baseScale = 0.6;
			// The connector is scaled against the icon scale so that its size stays steady. For
			// example, an iconscale of 2 gives 0.3.
			double portscale = baseScale / Math.Abs(iconscale);
			string color = "Green";
			string str = "<yy:Connector ID=\"" + m_sName + "\" ";
			str += "IOtype=\"" + IOtype.ToString() + "\" ";
			str += "PortType=\"" + PortType + "\" ";
			str += "ToolTip=\"" + m_sName + "\" ";
			str += "Occupied=\"" + occupied.ToString() + "\" ";
			str += "Visibility=\"Hidden\" >";
			str += "<Canvas.RenderTransform>\r\n";
			str += "<TransformGroup>\r\n";
			str += "<RotateTransform Angle=\"" + GetAngle2().ToString() + "\"/>";
			str += "<ScaleTransform ScaleX=\"" + portscale.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\" ScaleY=\"" + portscale.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\"/>";
			// World units are multiplied by 100 to match the canvas, and Y is negated because
			// canvas Y grows downward. The invariant culture keeps '.' as the decimal separator on
			// every locale.
			str += "<TranslateTransform X=\"" + (m_x * 100).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\" Y=\"" + (m_y * -100).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "\"/>\r\n";
			str += "</TransformGroup>\r\n";
			str += "</Canvas.RenderTransform>\r\n";
			if (IOtype == PfsDef.OUTPUT)
				str += "<Polygon Fill=\"" + color + "\" Points=\"-20,0 -10,-5 -10,-1 0,-1 0,1 -10,1 -10,5\" />";
			else if (IOtype == PfsDef.INPUT)
				str += "<Polygon Fill=\"" + color + "\" Points=\"0,0 -10,-5 -10,-1 -20,-1 -20,1 -10,1 -10,5\" />";
			else
				str += "<Polygon Fill=\"" + color + "\" Points=\"-20,0 -13,-5 -13,-1 -7,-1 -7,-5 0,0 -7,5 -7,1 -13,1 -13,5\" />";
			str += "</yy:Connector>";
			return str;
		}

		/// <summary>
		/// The x and y arrays need at least four entries: 0 is the tip, 1 is the tail, and 2 and 3
		/// are the barbs. An input starts dx back, so its tip lands on (ix,iy). For input 'l' with
		/// ix=10, dx=8 and dx2=3, the tail is at 2, the tip at 10, and the barbs at 7, iy±3. Other
		/// attribute codes leave the arrays unchanged.
		/// </summary>
		public void PortArrow(int modifier, int ix, int iy, int dx, int dx2, ref int[] x, ref int[] y)
		{
			char attrib = ConvAttrib(modifier, m_attrib);
			if (attrib == 'l' || attrib == 'R')
			{
				if (m_IOtype == PfsDef.INPUT)
					ix -= dx;
				x[1] = ix;
				y[1] = iy;
				x[2] = ix + dx - dx2;
				y[2] = iy + dx2;
				x[3] = ix + dx - dx2;
				y[3] = iy - dx2;
				x[0] = ix + dx;
				y[0] = iy;
			}
			else if (attrib == 'r' || attrib == 'L')
			{
				if (m_IOtype == PfsDef.INPUT)
					ix += dx;
				x[1] = ix;
				y[1] = iy;
				x[2] = ix - (dx - dx2);
				y[2] = iy + dx2;
				x[3] = ix - (dx - dx2);
				y[3] = iy - dx2;
				x[0] = ix - dx;
				y[0] = iy;
			}
			else if (attrib == 'u' || attrib == 'D')
			{
				if (m_IOtype == PfsDef.INPUT)
					iy -= dx;
				x[1] = ix;
				y[1] = iy;
				x[2] = ix + dx2;
				y[2] = iy + (dx - dx2);
				x[3] = ix - dx2;
				y[3] = iy + (dx - dx2);
				x[0] = ix;
				y[0] = iy + dx;
			}
			else if (attrib == 'd' || attrib == 'U')
			{
				if (m_IOtype == PfsDef.INPUT)
					iy += dx;
				x[1] = ix;
				y[1] = iy;
				x[2] = ix + dx2;
				y[2] = iy - (dx - dx2);
				x[3] = ix - dx2;
				y[3] = iy - (dx - dx2);
				x[0] = ix;
				y[0] = iy - dx;
			}
		}

		/// <summary>
		/// Draws the same shaft and barbs as PortArrow, as three lines.
		/// </summary>
		public void DrawPort(Graphics g, Pen pen, int ix, int iy, int dx, int dx2, int modifier)
		{
			char attrib = ConvAttrib(modifier, m_attrib);
			if (attrib == 'l' || attrib == 'R')
			{
				if (m_IOtype == PfsDef.INPUT)
					ix -= dx;
				g.DrawLine(pen, ix, iy, ix + dx, iy);
				g.DrawLine(pen, ix + (dx - dx2), iy + dx2, ix + dx, iy);
				g.DrawLine(pen, ix + (dx - dx2), iy - dx2, ix + dx, iy);
			}
			else if (attrib == 'r' || attrib == 'L')
			{
				if (m_IOtype == PfsDef.INPUT)
					ix += dx;
				g.DrawLine(pen, ix, iy, ix - dx, iy);
				g.DrawLine(pen, ix - (dx - dx2), iy + dx2, ix - dx, iy);
				g.DrawLine(pen, ix - (dx - dx2), iy - dx2, ix - dx, iy);
			}
			else if (attrib == 'u' || attrib == 'D')
			{
				if (m_IOtype == PfsDef.INPUT)
					iy -= dx;
				g.DrawLine(pen, ix, iy, ix, iy + dx);
				g.DrawLine(pen, ix + dx2, iy + (dx - dx2), ix, iy + dx);
				g.DrawLine(pen, ix - dx2, iy + (dx - dx2), ix, iy + dx);
			}
			else if (attrib == 'd' || attrib == 'U')
			{
				if (m_IOtype == PfsDef.INPUT)
					iy += dx;
				g.DrawLine(pen, ix, iy, ix, iy - dx);
				g.DrawLine(pen, ix + dx2, iy - (dx - dx2), ix, iy - dx);
				g.DrawLine(pen, ix - dx2, iy - (dx - dx2), ix, iy - dx);
			}
		}
		/// <summary>
		/// Uses the stored attribute with no modifier. The +1 makes the far edge inclusive. An
		/// unrecognised code gives a 1×1 rectangle at the origin.
		/// </summary>
		public System.Drawing.Rectangle GetRegion(int ix, int iy, int dx, int dx2)
		{
			int x1 = 0, x2 = 0, y1 = 0, y2 = 0;
			if (m_attrib == 'l' || m_attrib == 'R')
			{
				if (m_IOtype == PfsDef.INPUT)
					ix -= dx;
				x1 = ix;
				x2 = ix + dx;
				y1 = iy - dx2;
				y2 = iy + dx2;
			}
			else if (m_attrib == 'r' || m_attrib == 'L')
			{
				if (m_IOtype == PfsDef.INPUT)
					ix += dx;
				x1 = ix - dx;
				x2 = ix;
				y1 = iy - dx2;
				y2 = iy + dx2;
			}
			else if (m_attrib == 'u' || m_attrib == 'D')
			{
				if (m_IOtype == PfsDef.INPUT)
					iy -= dx;
				x1 = ix - dx2;
				x2 = ix + dx2;
				y1 = iy;
				y2 = iy + dx;
			}
			else if (m_attrib == 'd' || m_attrib == 'U')
			{
				if (m_IOtype == PfsDef.INPUT)
					iy += dx;
				x1 = ix - dx2;
				x2 = ix + dx2;
				y1 = iy - dx;
				y2 = iy;
			}
			return new System.Drawing.Rectangle(x1, y1, x2 - x1 + 1, y2 - y1 + 1);
		}
		public void GetLocation(out float x, out float y)
		{
			x = m_x;
			y = m_y;
		}
		/// <summary>
		/// A port that is not ranged reports its midpoint as both corners.
		/// </summary>
		public bool GetRange(out float x, out float y, out float x2, out float y2)
		{
			if (m_bRanged)
			{
				x = m_x1;
				y = m_y1;
				x2 = m_x2;
				y2 = m_y2;
			}
			else
			{
				x = x2 = m_x;
				y = y2 = m_y;
			}
			return m_bRanged;
		}
		/// <summary>
		/// Returns a unit step: 'u' gives (0,1) and 'R' gives (1,0). Passing ' ' means using this
		/// port's own attribute after the modifier. Any code outside the eight letters falls to
		/// (-1,-1).
		/// </summary>
		public Point GetDirection(int modifier, char attrib = ' ')
		{
			Point result = new Point();
			if (attrib == ' ')
				attrib = ConvAttrib(modifier, m_attrib);
			if ("lrLR".IndexOf(attrib) >= 0)
				result.Y = 0;
			else if ("uU".IndexOf(attrib) >= 0)
				result.Y = 1;
			else
				result.Y = -1;
			if ("udUD".IndexOf(attrib) >= 0)
				result.X = 0;
			else if ("rR".IndexOf(attrib) >= 0)
				result.X = 1;
			else
				result.X = -1;
			return result;
		}
	}

	public class LabelPos : Display
	{
		public LabelPos()
		{
			// The 'L' association keeps the marker out of UpdateSize's bounds and out of the
			// rectangle-based Draw.
			m_assoc = 'L';
		}
		public void At(float x, float y)
		{
			m_x = x;
			m_y = y;
		}
		public override void Draw(Graphics g, Pfsenv env)
		{
			int ix, iy;
			// Draws a cross, 7 pixels to each side, at the device position of the label.
			env.WcToDvc(m_x, m_y, out ix, out iy);
			const int dx = 7;
			Pen pen = env.UsePen(9);
			g.DrawLine(pen, ix - dx, iy, ix + dx, iy);
			g.DrawLine(pen, ix, iy - dx, ix, iy + dx);
		}
	}

}
