/*
 * Checks IOPort geometry: how attributes, directions and arrows change under the modifiers, the
 * stored range and moniker matching. The static ConvAttrib and PortDirection are checked across
 * all eight modifiers without building a port.
 */
using System.Drawing;
using pfsicon;
using Xunit;

public class PortTests
{
    [Fact]
    public void PortGeometryFollowsTheModifier()
    {
        IOPort port = new IOPort("OUT");
        port.IOtype = PfsDef.OUTPUT;
        port.SetDirection(0);
        // An output port set to 0 degrees faces right, with attribute R and angle 0.
        Assert.Equal('R', port.Attribute);
        Assert.Equal(0, port.GetAngle());
        Assert.Equal(PfsDef.H, port.PortDirection(1));
        Assert.Equal(PfsDef.V, port.PortDirection(3));
        Assert.Equal('u', port.Attrib(3));
        Assert.Equal('U', port.Attrib(3, false));
        Assert.Equal('d', port.Attrib(3, 'R'));      // the other rotation
        Assert.Equal(new Point(-1, 0), port.GetDirection(1));
        Assert.Equal(new Point(0, 1), port.GetDirection(0, 'u'));

        int[] x = new int[4], y = new int[4];
        port.PortArrow(1, 50, 50, 10, 3, ref x, ref y);          // mirrored: points left
        // The tip is at x 40, ten pixels left of the base at 50, and the barbs are at x 43, three
        // pixels above and below.
        Assert.Equal(new[] { 40, 50, 43, 43 }, x);
        Assert.Equal(new[] { 50, 50, 53, 47 }, y);
        Rectangle region = port.GetRegion(50, 50, 10, 3);
        Assert.Equal(new Point(50, 47), region.Location);
        // The region starts three pixels above the port and is the arrow length plus one pixel
        // wide.
        Assert.Equal(11, region.Width);

        Bitmap bmp = new Bitmap(100, 100);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.White);
            port.DrawPort(g, Pens.Black, 50, 50, 10, 3, 3);          // rotated: points up
        }
        Assert.True(Lib.Ink(bmp, 50, 41, 50, 49));
        Assert.False(Lib.Ink(bmp, 51, 50, 60, 50));

        IOPort input = new IOPort("IN");
        // 90 degrees gives attribute d and angle -90.
        input.SetDirection(90);
        Assert.Equal('d', input.Attribute);
        Assert.Equal(-90, input.GetAngle());
        input.Range(-0.4f, -0.2f, -0.4f, 0.2f);
        float x1, y1, x2, y2;
        Assert.True(input.GetRange(out x1, out y1, out x2, out y2));
        Assert.Equal(new[] { -0.4f, -0.2f, -0.4f, 0.2f }, new[] { x1, y1, x2, y2 });
        IOPort near = new IOPort("N");
        near.Range(0.1f, 0, 0.12f, 0);
        // A range only 0.02 long does not make the port ranged.
        Assert.False(near.Ranged);

        input.Moniker = "Feed.[]";
        Assert.True(input.MatchMoniker("Feed.[]"));
        // The [] part matches any index, but the text before it has to agree.
        Assert.True(input.MatchMoniker("Feed.3"));
        Assert.False(input.MatchMoniker("Prod.3"));
    }

    [Fact]
    public void AttributesConvertForEveryModifier()
    {
        // modifiers: 1 mirror x, 2 mirror y, 3 and 4 the rotations, 5 to 7 their combinations
        Assert.Equal("lrldurud", Conv('l'));
        Assert.Equal("UUDLRDLR", Conv('U'));
        Assert.Equal("ddurlurl", Conv('d'));
        // A character that is not a port attribute passes through unchanged.
        Assert.Equal('x', IOPort.ConvAttrib(3, 'x'));
        Assert.Equal(PfsDef.V, IOPort.PortDirection(4, 'L'));
        Assert.Equal(PfsDef.H, IOPort.PortDirection(2, 'L'));
    }

    static string Conv(char attrib)
    {
        string s = "";
        // Builds one character per modifier from 0 to 7, so each expected string reads across the
        // modifiers in order.
        for (int m = 0; m < 8; m++) s += IOPort.ConvAttrib(m, attrib);
        return s;
    }
}
