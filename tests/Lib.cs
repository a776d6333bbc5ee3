/*
 * Holds two libraries as XML text, one in the legacy layout and one in the KBase layout. It adds
 * helpers that load such text, read an icon's field, render an icon and look for ink. Every Load
 * builds a new PfsIcon, so changes one test makes to a loaded library do not reach another.
 */
using System.Drawing;
using System.IO;
using System.Text;
using pfsicon;
using Icon = pfsicon.Icon;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Small icon libraries and helpers shared by the tests.
static class Lib
{
    /// <summary>
    /// The namespace of the library XML, which a test passes to AddSvgCode.
    /// </summary>
    public const string Ns = "http://localhost/pfs";

    /// <summary>
    /// Pump has a Code-only BLOCK icon and a Xaml icon P1 with two ports and a Range in hundredths,
    /// which gives P1 the field -0.4 to 0.4 by 0.2 to -0.2; Valve has two empty icons for the
    /// default-icon tests.
    /// </summary>
    public const string Legacy = @"<IconLibrary xmlns='http://localhost/pfs'>
 <Gradients><Gradient name='Steel'><![CDATA[<LinearGradientBrush StartPoint='0,0' EndPoint='1,0'/>]]></Gradient></Gradients>
 <TypeMaps><Map from='PUMP' to='Pump'/></TypeMaps>
 <Model name='Pump' def='IN' readonly='1'>
  <Icon name='BLOCK'><Code>box</Code></Icon>
  <Icon name='P1'>
   <Range MinX='-40' MaxX='40' MinY='-20' MaxY='20'/>
   <Port name='IN' type='0' attrib='l' x='-0.4' y='0'/>
   <Port name='OUT' type='1' attrib='r' x='0.4' y='0'/>
   <Xaml><![CDATA[<Rectangle Width='80' Height='40' Canvas.Left='-40' Canvas.Top='-20' Stroke='Black'><Rectangle.Fill><!-- Gradient (Steel) --></Rectangle.Fill></Rectangle>]]></Xaml>
   <Xaml repeat='20' relative='10'><![CDATA[<Line X1='0' Y1='0' X2='10' Y2='0' Stroke='Black'/>]]></Xaml>
   <XamlText><![CDATA[<TextBlock Text='P'/>]]></XamlText>
  </Icon>
 </Model>
 <Model name='Valve'><Icon name='V1'/><Icon name='V2'/></Model>
</IconLibrary>";

    /// <summary>
    /// The nested categories give the path Equipment.Pumps; ports use direction and portType in
    /// place of type and attrib, and STREAM is an Edge model with no icons.
    /// </summary>
    public const string KBase = @"<IconLibrary KBase='true' version='2' xmlns='http://localhost/pfs'>
 <TypeMaps><Map from='OLD' to='EQP_PUMP'/></TypeMaps>
 <Category displayName='Equipment'>
  <Category displayName='Pumps'>
   <Model name='EQP_PUMP' displayName='Pump' key='K1' objectType='Node'>
    <Icon name='BLOCK' displayName='Pump'>
     <Range MinX='-25' MaxX='25' MinY='-25' MaxY='25'/>
     <Ports>
      <Port name='Inlet' direction='2' portType='Material' dx='-1' dy='0' x='-1' y='0'/>
      <Port name='Outlet' direction='1' portType='Material' dx='1' dy='0' x='1' y='0'/>
     </Ports>
     <Xaml><![CDATA[<Ellipse Canvas.Left='-25' Canvas.Top='-25' Width='50' Height='50' Stroke='Black'/>]]></Xaml>
    </Icon>
   </Model>
   <Model name='EQP_FAN' displayName='Fan' objectType='Node'>
    <Icon name='BLOCK' displayName='Fan'><Xaml><![CDATA[<Line X1='0' Y1='0' X2='10' Y2='0' Stroke='Black'/>]]></Xaml></Icon>
   </Model>
   <Model name='STREAM' displayName='Stream' objectType='Edge'/>
  </Category>
 </Category>
</IconLibrary>";

    public static PfsIcon Load(string xml, int iconType = 0, string userlib = null)
    {
        PfsIcon lib = new PfsIcon();
        // IconType is set before LoadIcons reads the text; the tests pass 3 for the KBase layout
        // and 4 for the ABE one.
        lib.IconType = iconType;
        lib.LoadIcons(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml))), userlib);
        return lib;
    }

    /// <summary>
    /// Returns left, right, top, bottom so that one Assert can compare the whole field.
    /// </summary>
    public static float[] Field(Icon icon)
    {
        float xl, xr, yt, yb;
        icon.getField(out xl, out xr, out yt, out yb);
        return new[] { xl, xr, yt, yb };
    }

    // Draws the icon into a white 100x100 bitmap as the editor does.
    public static Bitmap Draw(PfsIcon lib, Icon icon, int modifier)
    {
        Bitmap bmp = new Bitmap(100, 100);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.White);
            // The icon fills the whole 100x100 bitmap, which the tests' pixel positions rely on.
            lib.Draw(icon, g, new Rectangle(0, 0, 100, 100), 0, modifier);
        }
        return bmp;
    }

    // Whether any pixel from (x0,y0) to (x1,y1) is not white.
    public static bool Ink(Bitmap bmp, int x0, int y0, int x1, int y1)
    {
        // Both corners are inclusive, so equal corners test a single pixel; colors are compared as
        // ARGB integers.
        for (int x = x0; x <= x1; x++)
            for (int y = y0; y <= y1; y++)
                if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb()) return true;
        return false;
    }
}
