/*
 * Checks the text exports: Xaml from GenXaml and its panel form, the gradient markers that
 * ParseCode expands, repeated Xaml blocks, KBase connectors, SVG output with its metadata, use
 * references and a whole-library icons.svg file, and SVGConverter's mapping of XAML shapes. Output
 * is parsed as XML wherever the test has to show that it is well formed or has to query it.
 */
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using pfsicon;
using Xunit;
using Icon = pfsicon.Icon;

public class ExportTests
{
    /// <summary>
    /// Wraps the fragment in one root that declares the yy prefix, so output with several top-level
    /// elements or with yy: elements still loads; a malformed fragment throws and fails the test.
    /// </summary>
    static XmlDocument Parse(string xaml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<root xmlns:yy='yy'>" + xaml + "</root>");
        return doc;
    }

    [Fact]
    public void GeneratesXamlWithTheIconsTransforms()
    {
        PfsIcon lib = Lib.Load(Lib.Legacy);
        Icon p1 = lib.SelectIcon("Pump", "P1");
        // Arguments 10, 20 and 90 come back as the translate and rotate transforms, and the Steel
        // marker in P1's Xaml is followed by the library's gradient brush.
        string xaml = lib.GenXaml(p1, 10, 20, new Rectangle(0, 0, 100, 100), true, 1, 1, 90, 0, null);
        Parse(xaml);
        Assert.Contains("<TranslateTransform X=\"10\" Y=\"20\"/>", xaml);
        Assert.Contains("<RotateTransform Angle=\"90\" />", xaml);
        Assert.Contains("<Rectangle.Fill><!-- Gradient (Steel) --><LinearGradientBrush", xaml);
        Assert.Contains("<TextBlock Text='P'/>", xaml);
        // With false and 1 in place of true and 0, the output is a yy:Icon element carrying the
        // icon's name.
        Assert.Contains("<yy:Icon IconName=\"P1\"", lib.GenXaml(p1, 0, 0, new Rectangle(0, 0, 100, 100), false, 1, 1, 0, 1, null));
        Parse(lib.GenXamlForPanel(p1, 0, 0, new Rectangle(0, 0, 60, 60)));

        // A gradient name the library lacks, here Blue, gets a solid brush of that color after the
        // marker; text without a marker comes back unchanged.
        Assert.Equal("<!-- Gradient (Blue) --><SolidColorBrush Color=\"Blue\" />", lib.ParseCode("<!-- Gradient (Blue) -->"));
        Assert.Equal("<Line/>", lib.ParseCode("<Line/>"));
    }

    [Fact]
    public void RepeatedAndRelativeXaml()
    {
        Icon p1 = Lib.Load(Lib.Legacy).SelectIcon("Pump", "P1");
        // The stored Xaml of P1 carries a translate of 0, 10 for its block with repeat and
        // relative attributes.
        Assert.Contains("<TranslateTransform X=\"0\" Y=\"10\"/>", p1.Xaml);
        // The output comes from a new, empty PfsIcon; with 3 in place of 1 the test expects three
        // Line elements and Y translations of -10 and -30.
        string tall = new PfsIcon().GenXaml(p1, 0, 0, new Rectangle(0, 0, 100, 100), true, 1, 3, 0, -1, null);
        Assert.Equal(3, Regex.Matches(tall, "<Line ").Count);
        Assert.Contains("Y=\"-10\"", tall);
        Assert.Contains("Y=\"-30\"", tall);
    }

    [Fact]
    public void KBaseIconsCarryTheirConnectors()
    {
        PfsIcon lib = Lib.Load(Lib.KBase, 3);
        Icon pump = lib.SelectIcon("EQP_PUMP", "BLOCK");
        // The list names the ports in use: Outlet comes back Occupied True and Inlet False.
        string xaml = lib.GenXaml(pump, 0, 0, new Rectangle(0, 0, 100, 100), false, 1, 1, 0, 0, null, new System.Collections.Generic.List<string> { "Outlet" });
        XmlNamespaceManager ns = new XmlNamespaceManager(new NameTable());
        ns.AddNamespace("yy", "yy");
        XmlNodeList connectors = Parse(xaml).SelectNodes("//yy:Connector", ns);
        Assert.Equal(2, connectors.Count);
        Assert.Equal("Inlet", connectors[0].Attributes["ID"].Value);
        Assert.Equal("False", connectors[0].Attributes["Occupied"].Value);
        Assert.Equal("True", connectors[1].Attributes["Occupied"].Value);
        Assert.Contains("KBaseIcon=\"true\"", xaml);
        pump.AddIconPort("Aux", 0, 'l', -25, 0);        // an added port has no port type
        // The added port still yields a connector, three in all, with no occupied list passed.
        Assert.Equal(3, Parse(lib.GenXaml(pump, 0, 0, new Rectangle(0, 0, 100, 100), false, 1, 1, 0, 0, null)).SelectNodes("//yy:Connector", ns).Count);
    }

    [Fact]
    public void ConvertsIconsToSvg()
    {
        PfsIcon lib = Lib.Load(Lib.Legacy);
        // The view is 100 per unit with y flipped, so P1's Range of -40 to 40 gives left -40 and
        // top -20 in the metadata, and port IN at x -0.4 gives -40.
        lib.SetViewCoeff(100, 0, -100, 0);
        Icon p1 = lib.SelectIcon("Pump", "P1");
        string svg = lib.SaveSvgIcon(p1, false, new System.Collections.Generic.List<string>());
        XmlNode g = Parse(svg).DocumentElement.FirstChild;
        Assert.Equal("icon.Pump.P1", g.Attributes["id"].Value);
        Assert.Equal("-40", g.SelectSingleNode("metadata/left").InnerText);
        Assert.Equal("-20", g.SelectSingleNode("metadata/top").InnerText);
        Assert.Equal("-40", g.SelectSingleNode("metadata/port[@id='IN']/@x").Value);
        Assert.Equal("1", g.SelectSingleNode("metadata/port[@id='OUT']/@iotype").Value);
        Assert.Equal("black", g.SelectSingleNode("rect/@stroke").Value);
        Assert.Equal("translate(0 10) ", g.SelectSingleNode("g[line]/@transform").Value);
        // Naming the icon in the list makes the call return nothing, where the call above with an
        // empty list returned the group.
        Assert.Equal("", lib.SaveSvgIcon(p1, false, new System.Collections.Generic.List<string> { "Pump.P1" }));
        // With true, an icon that has only Code yields an empty group.
        Assert.Equal("<g id=\"icon.Pump.BLOCK\"></g>", lib.SaveSvgIcon(lib.SelectIcon("Pump", "BLOCK"), true, null));   // Code only
        // GenSvg points at the icon's group by id through a use element and prefixes the instance
        // id with n1.
        Assert.StartsWith("<use id=\"n1:icon\" xlink:href=\"#icon.Pump.P1\" transform=\"translate(5 6) rotate(90)", lib.GenSvg(p1, 5, 6, new Rectangle(0, 0, 80, 80), true, 1, 1, 90, null, "n1"));

        p1.AddSvgCode(Lib.Ns);
        Assert.Contains("<rect ", p1.XmlNode.LastChild.InnerText);

        PfsIcon kbase = Lib.Load(Lib.KBase, 3);
        // CreateSvgIcon writes icons.svg into the working directory; the test reads the file and
        // then deletes it.
        kbase.CreateSvgIcon();
        XmlDocument icons = new XmlDocument();
        icons.Load("icons.svg");
        File.Delete("icons.svg");
        // The Ellipse at Canvas.Left -25 with width 50 becomes centre 0 and radius 25.
        Assert.Contains("<ellipse cx=\"0\" cy=\"0\" rx=\"25\" ry=\"25\" style=\"stroke:Black;\" />", icons.OuterXml);
        Assert.NotNull(icons.SelectSingleNode("//*[@id='icon.EQP_FAN.BLOCK']"));
    }

    [Fact]
    public void SvgConverterMapsXamlShapes()
    {
        XmlDocument doc = Parse("<Polygon Points='0,0 1,1' Fill='{Binding C}'/><Polyline Points='0,0 1,1' Stroke='Red'/><Polyline Points='0,0 1,1' Stroke='Red' Fill='Blue'/>"
            + "<Rectangle Canvas.Left='1' Canvas.Top='2' Width='3' Height='4'><Rectangle.Fill><X Name='Vertical'/></Rectangle.Fill></Rectangle>"
            + "<Path Data='M 0,0'><Path.Fill><X Name='Top'/></Path.Fill></Path>"
            + "<TextBlock FontSize='8' Text='A&amp;B'/><Viewbox Canvas.Left='1' Canvas.Top='2' Width='3' Height='4'><TextBlock>V</TextBlock></Viewbox>"
            + "<TextBlock><TextBlock.Inlines><Run>R</Run></TextBlock.Inlines></TextBlock>");
        // A bound fill becomes black with no stroke, the gradient names Vertical and Top become
        // the linearx and topradial fills, a Viewbox's box moves onto its text, a TextBlock
        // without FontSize gets font-size 0, and the escaped ampersand stays escaped.
        string svg = SVGConverter.ConvElements("", doc.DocumentElement);
        Assert.Equal("<polygon points=\"0,0 1,1\" stroke=\"none\" fill=\"black\" />"
            + "<polyline points=\"0,0 1,1\" style=\"stroke:Red;\" />"
            + "<polyline points=\"0,0 1,1\" style=\"stroke:Red;fill:Blue;\" />"
            + "<rect x=\"1\" y=\"2\" width=\"3\" height=\"4\" stroke=\"none\" fill=\"url(#linearx)\" />"
            + "<path d=\"M 0,0\" stroke=\"none\" fill=\"url(#topradial)\" />"
            + "<text x=\"0\" y=\"0\" font-size=\"8\" fill=\"black\">A&amp;B</text>"
            + "<text x=\"1\" y=\"2\" width=\"3\" height=\"4\" fill=\"black\">V</text>"
            + "<text x=\"0\" y=\"0\" font-size=\"0\" fill=\"black\">R</text>", svg);
    }
}
