/*
 * Checks loading of the legacy, KBase, ABE and Hysys layouts, adding to a loaded library, the
 * model tree, lookups, the default-icon rule and icon lists. Each test loads its own library from
 * the XML in Lib or from inline text, then compares the library's answers with expected values.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml;
using pfsicon;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void LoadsLegacyKBaseAbeAndHysysLibraries()
    {
        // Lower-case names still find Pump and P1.
        Icon p1 = Lib.Load(Lib.Legacy).SelectIcon("pump", "p1");
        Assert.Equal(2, p1.NumberOfPorts);
        Assert.Equal("OUT", p1.GetPort(1).PortName);
        // The Range in hundredths becomes world units: MinX -40 gives -0.4 and MaxY 20 gives a top
        // of 0.2.
        Assert.Equal(new[] { -0.4f, 0.4f, 0.2f, -0.2f }, Lib.Field(p1));
        Assert.StartsWith("<Rectangle", p1.Xaml);

        Icon pump = Lib.Load(Lib.KBase, 3).SelectIcon("EQP_PUMP", "BLOCK");
        Assert.Equal("Pump", pump.DisplayName);
        // KBase ports take their type from direction: 2 reads as an input, and 1 gives attribute
        // R.
        Assert.Equal(PfsDef.INPUT, pump.GetPort(0).IOtype);
        Assert.Equal('R', pump.GetPort(1).Attribute);

        PfsIcon abe = Lib.Load(@"<IconLibrary ABE='true' xmlns='http://localhost/pfs'><Category name='Pumps'>
            <Icon name='A'><Ports><Port name='Inlet' objindex='0' tooltip='t' angle='180' x='-50' y='0'/></Ports></Icon>
            <Category name='Small'><Icon name='B'/></Category></Category></IconLibrary>", 4);
        // An ABE port at angle 180 gets attribute l, and the nested category is reached as
        // Pumps:Small.
        Assert.Equal('l', abe.SelectIcon("Pumps", "A").GetPort(0).Attribute);
        Assert.NotNull(abe.SelectIcon("Pumps:Small", "B"));

        // The Hysys library goes through a temp file because LoadFile takes a path.
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pfsicon-hysys.xml");
        File.WriteAllText(file, "<IconLibrary Hysys='1'><Model name='MixerOp'><Icon name='M'/></Model></IconLibrary>");
        PfsIcon hysys = new PfsIcon();
        hysys.LoadFile(file);
        // With true, Mixer finds the MixerOp icon here, while the legacy library, which has no
        // such model, gives an empty string.
        Assert.Equal("MixerOp.M", hysys.SearchDefaultIcon("Mixer", true));
        // A Hysys icon's Xaml is flipped vertically with ScaleY -1.
        Assert.Contains("ScaleY=\"-1\"", hysys.GenXaml(hysys.SelectIcon("MixerOp", "M"), 0, 0, System.Drawing.Rectangle.Empty, true, 1, 1, 0, -1, null));
    }

    [Fact]
    public void AddsModelsAndIconsToALoadedLibrary()
    {
        PfsIcon lib = Lib.Load(Lib.Legacy);
        // LoadStream adds Tank next to the models already loaded.
        lib.LoadStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<IconLibrary><Model name='Tank'><Icon name='T1'/></Model></IconLibrary>")));
        Assert.NotNull(lib.SelectIcon("Tank", "T1"));

        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<IconLibrary><Model name='Drum'><Icon name='D1'/></Model><Model name='Tank'><Icon name='T2'/></Model></IconLibrary>");
        // LoadModel files the Drum element under the name it is given, Vessel.
        lib.LoadModel("Vessel", (XmlElement)doc.DocumentElement.FirstChild, 0);
        Assert.NotNull(lib.SelectIcon("Vessel", "D1"));
        // UpdateNode on a model element adds the model under its own name; on the T2 icon element
        // it adds T2 to the Tank model already there.
        lib.UpdateNode(doc.DocumentElement.FirstChild, 0);
        Assert.NotNull(lib.SelectIcon("Drum", "D1"));
        lib.UpdateNode(doc.DocumentElement.LastChild.FirstChild, 0);
        Assert.Equal("T1;T2", lib.GetIconList("Tank", null));

    }

    [Fact]
    public void DirectoryListsModelsIconsAndTheDefault()
    {
        TreeView tree = new TreeView();
        Lib.Load(Lib.Legacy).Directory(tree);
        Assert.Equal(2, tree.Nodes.Count);
        TreeNode pump = tree.Nodes[0];
        Assert.Equal("Pump", pump.Text);
        // Children keep file order, BLOCK then P1, and only the default, P1, is light blue.
        Assert.Equal("P1", pump.Nodes[1].Text);
        Assert.Equal(System.Drawing.Color.LightBlue, pump.Nodes[1].BackColor);
        Assert.NotEqual(System.Drawing.Color.LightBlue, pump.Nodes[0].BackColor);
    }

    [Fact]
    public void LookUpsAnswerFromTheLibrary()
    {
        PfsIcon lib = Lib.Load(Lib.Legacy);
        // PUMP returns the very same model object as Pump, and an unknown name returns null.
        Assert.Same(lib.SearchModel("Pump"), lib.SearchModel("PUMP"));
        Assert.Null(lib.SearchModel("None"));
        Assert.Equal("Pump.P1", lib.SearchDefaultIcon("Pump", false));
        Assert.Equal("", lib.SearchDefaultIcon("Mixer", true));
        lib.SetDefaultIcon("Valve", "V2");
        lib.SetDefaultIcon("Valve", "V2");      // already the default: it stays
        Assert.Equal("Valve.V2", lib.SelectIcon("Valve", null).Name);
        // SearchIcon maps an icon's XML node back to its icon; a node that is not an icon gives
        // null.
        Assert.Equal("Pump.P1", lib.SearchIcon(lib.IconDoc.SelectSingleNode("//*[@name='P1']")).Name);
        Assert.Null(lib.SearchIcon(lib.IconDoc.DocumentElement));
        Assert.True(lib.IsModelAutoStreamed("Pump"));
        Assert.False(lib.IsModelAutoStreamed("Valve"));
        Assert.True(lib.IsModelReadOnly("Pump"));
        Assert.False(lib.IsModelReadOnly("Valve"));
        // An unknown model counts as read-only.
        Assert.True(lib.IsModelReadOnly("None"));
        Assert.Equal("Pump", lib.GetMappedType("PUMP"));
        // A type with no mapping comes back as given.
        Assert.Equal("Tank", lib.GetMappedType("Tank"));
    }

    [Fact]
    public void BlockRuleChoosesTheDefaultIcon()
    {
        // Not KBase: a first BLOCK icon gives way to the second; a lone BLOCK stays.
        PfsIcon legacy = Lib.Load(Lib.Legacy.Replace("<Icon name='V1'/>", "<Icon name='BLOCK'/>").Replace("<Icon name='V2'/>", ""));
        Assert.Equal("Pump.P1", legacy.SearchDefaultIcon("Pump", false));
        Assert.Equal("Valve.BLOCK", legacy.SearchDefaultIcon("Valve", false));
        // KBase keeps BLOCK, the first icon, as its default.
        PfsIcon kbase = Lib.Load(Lib.KBase.Replace("<Icon name='BLOCK' displayName='Fan'>", "<Icon name='BLOCK' displayName='Fan'/><Icon name='F2'>"), 3);
        Assert.Equal("EQP_FAN.BLOCK", kbase.SearchDefaultIcon("EQP_FAN", false));
    }

    [Fact]
    public void IconListsForModelsAndCategories()
    {
        Assert.Equal("BLOCK;P1", Lib.Load(Lib.Legacy).GetIconList("Pump", null));
        PfsIcon kbase = Lib.Load(Lib.KBase, 3);
        // Each entry is name:displayName, with :key added when the model has a key, and the
        // entries are joined by semicolons.
        Assert.Equal("EQP_PUMP:Pump:K1;EQP_FAN:Fan", kbase.GetIconList(null, "Equipment.Pumps"));
        Assert.Equal("", kbase.GetIconList(null, "Equipment.None"));
        Assert.Equal("EQP_PUMP", kbase.GetFirstModel("Equipment.Pumps"));
        // An unknown category gives an empty string rather than null.
        Assert.Equal("", kbase.GetFirstModel("None"));
        Assert.Equal("EQP_PUMP", kbase.GetMappedType("OLD"));
    }
}
