/*
 * Round-trips a one-model library through SaveXml and LoadFile, first with its Code kept as text
 * and then after a script has drawn into the icon. It then checks that the field, Xaml, ports and
 * attributes come back the same.
 */
using System.IO;
using pfsicon;
using Xunit;

public class SaveTests
{
    static string Temp(string name)
    {
        // Fixed names under the temp folder, so reruns overwrite the same files.
        return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pfsicon-" + name + ".xml");
    }

    [Fact]
    public void SavedLibraryLoadsBackWithTheSameIcons()
    {
        File.WriteAllText(Temp("code"), "<IconLibrary><Model name='Tank'><Icon name='T1'><Code>box 1</Code>"
            + "<Port name='IN' type='0' attrib='l' x='-0.4' y='0'/><Port name='OUT' type='1' attrib='u' x='0.1' y='0.2'/></Icon></Model></IconLibrary>");
        PfsIcon lib = new PfsIcon();
        lib.LoadFile(Temp("code"));
        lib.SaveXml(Temp("saved"), false);
        // With false, the Code is written back as CDATA.
        Assert.Contains("<Code><![CDATA[box 1]]></Code>", File.ReadAllText(Temp("saved")));

        Icon drawn = lib.SelectIcon("Tank", "T1");
        ScriptPath path = new ScriptPath();
        path.SetIcon(drawn);
        path.Begin();
        path.Box(-0.4f, 0.2f, 0.4f, -0.2f, 0, 0, 1);
        path.Ellipse(0, 0, 0.1f, 0.1f, 0, 0, 0, 1);
        path.End();
        lib.SaveXml(Temp("saved"), true);

        PfsIcon back = new PfsIcon();
        back.LoadFile(Temp("saved"));
        Icon icon = back.SelectIcon("Tank", "T1");
        Assert.Equal(Lib.Field(drawn), Lib.Field(icon));
        // The reloaded Xaml equals what GenXaml2 builds from the drawn icon.
        Assert.Equal(drawn.GenXaml2(new Pfsenv()), icon.Xaml);
        Assert.Contains("<Ellipse", icon.Xaml);
        Assert.Equal(2, icon.NumberOfPorts);
        float x, y;
        icon.GetPort(1).GetLocation(out x, out y);
        Assert.Equal(new[] { 0.1f, 0.2f }, new[] { x, y });
        Assert.Equal("OUT", icon.GetPort(1).PortName);
        // Attrib u in the source file reads back as U.
        Assert.Equal('U', icon.GetPort(1).Attribute);
    }
}
