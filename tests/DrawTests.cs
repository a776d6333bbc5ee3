/*
 * Checks rendering by scripting shapes into icons, drawing them into white bitmaps and testing
 * single pixels or small regions for ink. Together the tests cover modifiers for mirroring and
 * rotation, the view state that Draw(g) uses for the selected icon, shaded and black-and-white
 * fills, and the packed script color.
 */
using System.Drawing;
using pfsicon;
using Xunit;
using Icon = pfsicon.Icon;

public class DrawTests
{
    static readonly int Red = Color.FromArgb(255, 0, 0).ToArgb();

    // A red box on the left half of an outlined square, as a script draws it.
    static Icon Script(PfsIcon lib, Icon icon)
    {
        ScriptPath path = new ScriptPath();
        path.SetIcon(icon);
        path.Begin();
        // Fill arguments 0, 0 give the outline, and 1, 12 on the next box give the red filled left
        // half that several tests look for.
        path.Box(-0.4f, 0.4f, 0.4f, -0.4f, 0, 0, 1);
        path.Box(-0.4f, 0.4f, 0f, -0.4f, 1, 12, 1);
        path.End();
        return icon;
    }

    [Fact]
    public void DrawsElementsWithModifiers()
    {
        PfsIcon lib = new PfsIcon();
        Icon icon = Script(lib, new Icon(0));
        ScriptPath path = new ScriptPath();
        path.SetIcon(icon);
        path.Begin();
        path.Polygon(3, 0, 0, 1);
        path.moveto(0.1f, 0.3f);
        path.lineto(0.3f, 0.3f);
        path.lineto(0.3f, 0.1f);
        path.End();
        path.Begin();
        path.Line(0.1f, -0.1f, 0.3f, -0.1f, 0, 1);
        path.Ellipse(0.2f, -0.3f, 0.05f, 0.05f, 0, 0, 0, 1);
        path.Text(0.2f, 0f, "W", 0, "DejaVu Sans", 0.1f, 0, (int)FontFormat.Bold);
        path.End();

        // The pixel checks fit world x to 50 + 125x and y to 50 - 125y, the ±0.4 square filling
        // the bitmap: the polygon's top edge at y 0.3 falls on row 12.5, inside rows 10 to 14, and
        // the ellipse of radius 0.05 at y -0.3 has its top near row 81, so rows 84 to 92 are its
        // blank inside.
        Bitmap bmp = Lib.Draw(lib, icon, 0);
        Assert.Equal(Red, bmp.GetPixel(25, 50).ToArgb());
        Assert.True(Lib.Ink(bmp, 75, 10, 75, 14) && !Lib.Ink(bmp, 80, 15, 84, 20));   // polygon: top edge
        Assert.True(Lib.Ink(bmp, 70, 44, 80, 56));                                    // text
        Assert.True(Lib.Ink(bmp, 70, 61, 70, 65));                                    // line
        Assert.True(Lib.Ink(bmp, 75, 79, 75, 83) && !Lib.Ink(bmp, 75, 84, 75, 92));   // ellipse: outline
        // Modifier 1 moves the red half to the right; modifier 3 moves it below the centre, to
        // (50, 75).
        Bitmap mirrored = Lib.Draw(lib, icon, 1), rotated = Lib.Draw(lib, icon, 3);
        Assert.Equal(Red, mirrored.GetPixel(75, 50).ToArgb());
        Assert.NotEqual(Red, mirrored.GetPixel(25, 50).ToArgb());
        Assert.Equal(Red, rotated.GetPixel(50, 75).ToArgb());
        Assert.NotEqual(Red, rotated.GetPixel(50, 25).ToArgb());
    }

    [Fact]
    public void DrawsTheCurrentIconInTheView()
    {
        PfsIcon lib = Lib.Load(Lib.Legacy);
        Script(lib, lib.SelectIcon("Pump", "BLOCK"));
        lib.Resize(120, 120);          // world -1.2..1.2 fills the view
        Bitmap bmp = new Bitmap(120, 120);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.White);
            lib.Draw(g);
            // At 50 pixels per unit, x -0.4 maps to pixel 40, so pixel 30 is outside the box and
            // pixel 50, at x -0.2, is in its red half.
            Assert.False(Lib.Ink(bmp, 30, 60, 30, 60));
            Assert.True(Lib.Ink(bmp, 50, 60, 50, 60));
            // The bitmap is not cleared first: pixel 30 was blank, so any ink there now comes from
            // the zoomed drawing, where it is world x -0.3.
            lib.ZoomView(1);           // world -0.6..0.6
            lib.Draw(g);
            Assert.True(Lib.Ink(bmp, 30, 60, 30, 60));
            g.Clear(Color.White);
            // Mirroring moves the red half to x 0 to 0.4, so pixel 30 is blank and pixel 90, at x
            // 0.3, is red.
            lib.ChangeModifier(1);
            lib.Draw(g);
            Assert.False(Lib.Ink(bmp, 30, 60, 30, 60));
            Assert.True(Lib.Ink(bmp, 90, 60, 90, 60));
            g.Clear(Color.White);
            lib.SetViewCoeff(100, -10, -100, -60);   // x: 10 + 100 * world x, mirrored
            lib.Draw(g);
            // Pixel 30 is world x 0.2, in the mirrored red half; pixel 60 is x 0.5, past the box.
            Assert.True(Lib.Ink(bmp, 30, 60, 30, 60));
            Assert.False(Lib.Ink(bmp, 60, 60, 60, 60));
        }
    }

    [Fact]
    public void FillsIn3DAndBlackAndWhite()
    {
        PfsIcon lib = new PfsIcon();
        Icon icon = new Icon(0);
        ScriptPath path = new ScriptPath();
        path.SetIcon(icon);
        path.Begin();
        // The box uses fill mode 2, which stays an outline when drawn plain and is shaded under
        // modifier 256.
        path.Box(-0.4f, 0.4f, 0f, -0.4f, 2, 1, 1);
        path.Ellipse(0.2f, 0f, 0.2f, 0.2f, 0, 1, 1312, 1);
        // With the ±0.4 field at 125 pixels per unit this half ellipse has centre (25, 75) and
        // radius about 19, matching the arc from x 44 to 6 in the expected Xaml; row 68 is in its
        // filled half and rows 80 to 90 lie below it.
        path.Ellipse(-0.2f, -0.2f, 0.15f, 0.15f, 1, 1, 1312, 1);        // upper half
        path.End();
        // One icon is drawn with modifiers 0, 256 and 512, so each fill style is checked on the
        // same shapes.
        Bitmap plain = Lib.Draw(lib, icon, 0), fill3d = Lib.Draw(lib, icon, 256), bw = Lib.Draw(lib, icon, 512);
        Assert.Equal(Red, plain.GetPixel(25, 68).ToArgb());
        Assert.False(Lib.Ink(plain, 25, 80, 25, 90));
        lib.ChangeModifier(0);
        Assert.Contains("<Path Fill=\"Black\" Data=\"M 44,75 A 19,19 0 0 0 6,75\"/>", lib.GenXaml(icon, 0, 0, new Rectangle(0, 0, 100, 100), true, 1, 1, 0, -1, null));
        Assert.False(Lib.Ink(plain, 10, 50, 30, 50));                                   // 3D box falls back to an outline
        Assert.NotEqual(fill3d.GetPixel(3, 50), fill3d.GetPixel(20, 50));          // shaded across
        Assert.Equal(Red, plain.GetPixel(75, 50).ToArgb());
        Assert.False(Lib.Ink(bw, 70, 50, 80, 50));                                       // black and white: outline only
    }

    [Fact]
    public void ScriptColorsDecodeIntoLineAndFill()
    {
        // color = line + 100 * (fill + 1); with no fill part, a filled shape uses its line color
        Assert.Equal(Color.FromArgb(255, 0, 0), FilledCenter(1304, 1));
        Assert.Equal(Color.FromArgb(128, 0, 0), FilledCenter(4, 1));
        Assert.Equal(Color.FromArgb(255, 255, 255), FilledCenter(4, 0));
    }

    /// <summary>
    /// Draws one ellipse of radius 0.3 at the origin and returns the bitmap's centre pixel without
    /// alpha, so it compares with the opaque colors above.
    /// </summary>
    static Color FilledCenter(int color, int fillmode)
    {
        PfsIcon lib = new PfsIcon();
        Icon icon = new Icon(0);
        ScriptPath path = new ScriptPath();
        path.SetIcon(icon);
        path.Begin();
        path.Ellipse(0, 0, 0.3f, 0.3f, 0, fillmode, color, 1);
        path.End();
        Color c = Lib.Draw(lib, icon, 0).GetPixel(50, 50);
        return Color.FromArgb(c.R, c.G, c.B);
    }
}
