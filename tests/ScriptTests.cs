/*
 * Drives ScriptPath, ScriptPort and ScriptLabel in the way an icon's script does, then checks the
 * resulting field, ports, label, drawing, Xaml and saved XML. It also covers ports added after
 * loading and how vertices extend the field. The last test shows that a nested path's modifier
 * replaces its parent's instead of adding to it.
 */
using System.IO;
using pfsicon;
using Xunit;

public class ScriptTests
{
    [Fact]
    public void ScriptBuildsPathsPortsAndLabel()
    {
        PfsIcon lib = Lib.Load(Lib.Legacy);
        Icon icon = lib.SelectIcon("Pump", "BLOCK");
        ScriptPath path = new ScriptPath();
        path.SetIcon(icon);
        path.Begin();
        path.Box(-0.4f, 0.3f, 0f, -0.3f, 0, 0, 1);
        path.Begin();                   // nested: x' = 0.5 * (x - 0.3) + 0.3 + 0.1
        path.Center(0.3f, 0);
        path.Scale(0.5f, 0.5f);
        path.shift(0.1f, 0);
        // With the nested transform, x 0.1 becomes 0.3, x 0.5 stays 0.5 and y 0.2 becomes 0.1.
        path.Line(0.1f, 0.2f, 0.5f, 0.2f, 0, 1);
        path.End();
        path.Polyline(3, 0, 0, 1);
        path.moveto(-0.3f, -0.2f);
        path.lineto(-0.2f, 0f);
        path.lineto(-0.1f, -0.2f);
        path.End();
        ScriptPort port = new ScriptPort();
        port.SetIcon(icon);
        port.name("OUT"); port.at(0.4f, 0); port.IOtype(1); port.direction(0);
        port.name("IN"); port.at(-0.4f, 0); port.IOtype(0); port.direction(180);
        ScriptLabel label = new ScriptLabel();
        label.SetIcon(icon);
        label.at(0, -0.5f);
        icon.PostCompile();
        // Calling PostCompile a second time still leaves two ports.
        icon.PostCompile();

        Assert.Equal(new[] { -0.4f, 0.5f, 0.3f, -0.3f }, Lib.Field(icon));
        Assert.Equal(2, icon.NumberOfPorts);
        // IN comes first although it was declared second.
        Assert.Equal("IN", icon.GetPort(0).PortName);
        Assert.Equal('R', icon.GetPort(1).Attribute);
        float x, y;
        icon.getLabelPos(out x, out y);
        Assert.Equal(new[] { 0f, -0.5f }, new[] { x, y });

        Assert.True(Lib.Ink(Lib.Draw(lib, icon, 0), 10, 60, 18, 72));             // polyline
        string xaml = lib.GenXaml(icon, 0, 0, new System.Drawing.Rectangle(0, 0, 90, 60), true, 1, 1, 0, -1, null);
        // The field's left -0.4 and top 0.3 land on the rectangle's corner at 100 pixels per unit,
        // so the nested line from x 0.3 to 0.5 at y 0.1 becomes X 70 to 90 at Y 20.
        Assert.Contains("<Line Stroke=\"Black\" X1=\"70\" Y1=\"20\" X2=\"90\" Y2=\"20\"/>", xaml);
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pfsicon-script.xml");
        lib.SaveXml(file, true);
        string saved = File.ReadAllText(file);
        Assert.Contains("<Port name=\"IN\" type=\"0\" attrib=\"r\" x=\"-0.4\" y=\"0\" />", saved);
        Assert.Contains("<Port name=\"OUT\" type=\"1\" attrib=\"r\" x=\"0.4\" y=\"0\" />", saved);
    }

    [Fact]
    public void AddedPortsAreListedAndSaved()
    {
        PfsIcon lib = Lib.Load(Lib.Legacy);
        Icon p1 = lib.SelectIcon("Pump", "P1");
        // The added port's coordinates are in hundredths, so y -20 is saved as -0.2, and attribute
        // d reads back as D.
        IOPort port = p1.AddIconPort("AUX", 1, 'd', 0, -20);
        Assert.Equal(3, p1.NumberOfPorts);
        Assert.Same(port, p1.GetPort(2));
        Assert.Equal('D', port.Attribute);
        p1.PostCompile();
        Assert.Equal(3, p1.NumberOfPorts);
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pfsicon-added.xml");
        lib.SaveXml(file, true);
        Assert.Contains("<Port name=\"AUX\" type=\"1\" attrib=\"d\" x=\"0\" y=\"-0.2\" />", File.ReadAllText(file));
    }

    [Fact]
    public void LinesAndPolygonVerticesSetTheField()
    {
        Icon icon = new Icon(0);
        ScriptPath path = new ScriptPath();
        path.SetIcon(icon);
        path.Begin();
        path.moveto(-0.5f, 0.1f);
        path.lineto(0.2f, 0.6f);
        path.Polygon(3, 0, 0, 1);
        path.moveto(0.7f, 0f);
        path.lineto(0.1f, -0.3f);
        path.lineto(0.4f, -0.1f);
        path.End();
        // Points given before Polygon count too: left -0.5 and top 0.6 come from the first moveto
        // and lineto.
        Assert.Equal(new[] { -0.5f, 0.7f, 0.6f, -0.3f }, Lib.Field(icon));
    }

    [Fact]
    public void EachPathKeepsItsOwnModifier()
    {
        PfsIcon lib = new PfsIcon();
        Icon icon = new Icon(0);
        ScriptPath path = new ScriptPath();
        path.SetIcon(icon);
        path.Begin();
        path.Modifier(1);               // mirror x
        path.Box(0.1f, 0.3f, 0.3f, -0.3f, 1, 12, 1);
        path.Begin();
        path.Modifier(2);               // mirror y only
        path.Box(0.1f, 0.4f, 0.2f, 0.35f, 0, 0, 1);
        path.End();
        path.End();
        // The outer box, mirrored in x, spans -0.3 to -0.1; the inner box is flipped in y only, to
        // -0.4 to -0.35, and keeps x 0.1 to 0.2, so its parent's mirror does not apply to it.
        Assert.Equal(new[] { -0.3f, 0.2f, 0.3f, -0.4f }, Lib.Field(icon));
        Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), Lib.Draw(lib, icon, 0).GetPixel(28, 43).ToArgb());
    }
}
