/*
 * Loads an icon library named on the command line and walks the model tree that Directory builds.
 * It prints each model's icons and marks the default. It then takes each model's default icon: one
 * that is not IsEmpty is written out as Xaml and SVG, and any other is filled by RunScript and
 * rendered to a PNG. Last, the library is saved into the output folder and loaded again, and the
 * last scripted model is looked up in the copy to show what came through the save.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using pfsicon;
using Icon = pfsicon.Icon;
using Path = System.IO.Path;

namespace IconView
{
    // Does the editor's part for a small icon library: lists it, exports its Xaml icon,
    // runs its Code icon's script, draws it, saves the library and loads it back.
    class Program
    {
        static void Main(string[] args)
        {
            // Both the library path and the output folder are required; with fewer arguments it
            // prints usage and returns before touching the disk.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: IconView LIBRARY.xml OUTDIR");
                return;
            }
            string outdir = args[1];
            Directory.CreateDirectory(outdir);

            PfsIcon lib = new PfsIcon();
            lib.LoadFile(args[0]);
            TreeView tree = new TreeView();
            lib.Directory(tree);

            string codemodel = null;
            foreach (TreeNode modelnode in tree.Nodes)
            {
                // GetIconList joins the model's icon names with semicolons, for example BLOCK;P1
                // for the Pump model in the tests.
                Console.WriteLine(modelnode.Text + "  [" + lib.GetIconList(modelnode.Text, null) + "]");
                // Directory marks the model's default icon with a light blue background.
                foreach (TreeNode iconnode in modelnode.Nodes)
                    Console.WriteLine("  " + iconnode.Text + (iconnode.BackColor == Color.LightBlue ? "  (default)" : ""));

                Icon icon = lib.SelectIcon(modelnode.Text, null);
                if (!icon.IsEmpty)
                    ExportXaml(lib, icon, modelnode.Text, outdir);
                else
                {
                    // The icon is drawn into a 180-pixel square inset 10 pixels in the bitmap,
                    // with modifier 256, the value DrawTests uses for shaded fills.
                    RunScript(icon);
                    Bitmap bmp = new Bitmap(200, 200);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                        lib.Draw(icon, g, new Rectangle(10, 10, 180, 180), 0, 256);
                    }
                    bmp.Save(Path.Combine(outdir, modelnode.Text + ".png"), ImageFormat.Png);
                    bmp.Dispose();
                    // Only the last scripted model is remembered; earlier ones are overwritten and
                    // not checked after the reload.
                    codemodel = modelnode.Text;
                }
            }

            string saved = Path.Combine(outdir, "library.xml");
            // In SaveTests, saving with true also writes a scripted icon's drawn shapes as Xaml,
            // which is why the reloaded icon can report Xaml here.
            lib.SaveXml(saved, true);
            PfsIcon reloaded = new PfsIcon();
            reloaded.LoadFile(saved);
            if (codemodel != null)
            {
                Icon icon = reloaded.SelectIcon(codemodel, null);
                Console.WriteLine("reloaded " + icon.Name + ": " + icon.NumberOfPorts + " ports, Xaml of " + icon.Xaml.Length + " characters");
            }
        }

        static void ExportXaml(PfsIcon lib, Icon icon, string name, string outdir)
        {
            File.WriteAllText(Path.Combine(outdir, name + ".xaml"),
                lib.GenXaml(icon, 0, 0, new Rectangle(0, 0, 100, 100), true, 1, 1, 0, -1, null));

            float xl, xr, yt, yb;
            icon.getField(out xl, out xr, out yt, out yb);
            lib.SetViewCoeff(100, 0, -100, 0);      // svg units are those of the Xaml
            // The view coefficients flip y, so the top of the field becomes the smallest SVG y; a
            // field of -0.4, 0.4, 0.2, -0.2 gives the view box -40 -20 80 40.
            string viewbox = (xl * 100) + " " + (-yt * 100) + " " + ((xr - xl) * 100) + " " + ((yt - yb) * 100);
            File.WriteAllText(Path.Combine(outdir, name + ".svg"),
                "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"" + viewbox + "\" fill=\"none\" stroke=\"black\">"
                + lib.SaveSvgIcon(icon, false, null) + "</svg>");
        }

        // Stands in for the editor's script engine, which runs the icon's Code.
        static void RunScript(Icon icon)
        {
            ScriptPath path = new ScriptPath();
            ScriptPort port = new ScriptPort();
            ScriptLabel label = new ScriptLabel();
            path.SetIcon(icon);
            port.SetIcon(icon);
            label.SetIcon(icon);

            // Polygon(3, ...) is followed by the three vertices it takes, and End closes that path
            // before the next Begin opens another.
            path.Begin(); path.Polygon(3, 0, 0, 1); path.moveto(-0.15f, -0.27f); path.lineto(0.15f, -0.27f); path.lineto(0, -0.4f); path.End();
            path.Begin(); path.Box(-0.3f, 0.3f, 0.3f, -0.45f, 0, 0, 1); path.Ellipse(0, -0.05f, 0.12f, 0.12f, 0, 1, 1209, 1);
            path.Text(0, 0.17f, "T", 0, "Arial", 0.12f, 0, 1); path.End();
            port.name("VENT"); port.at(0.3f, 0.2f); port.IOtype(1); port.direction(0);
            label.at(0.45f, -0.3f);
            // ScriptTests shows PostCompile settling the port order and adding no ports when
            // called again.
            icon.PostCompile();
        }
    }
}
