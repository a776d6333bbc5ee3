/*
 * Checks that a user icon file in the temp folder is merged over the built-in library when loaded,
 * and that each later edit made through the loaded library is written back to that file. Each test
 * rewrites its own fixed temp file before loading, so earlier runs don't leak in.
 */
using System.IO;
using System.Xml;
using pfsicon;
using Xunit;

public class UserLibraryTests
{
    /// <summary>
    /// EQP_PUMP is expected to replace a built-in model, while EQP_MINE sits in a folder marked
    /// customFolder.
    /// </summary>
    const string User = @"<IconLibrary KBase='true' version='2' xmlns='http://localhost/pfs'>
 <Category displayName='Equipment'><Category displayName='Pumps'>
  <Model name='EQP_PUMP' displayName='Pump' objectType='Node'>
   <Icon name='BLOCK' displayName='Pump'><Xaml><![CDATA[<Line X1='1'/>]]></Xaml></Icon>
  </Model>
 </Category></Category>
 <Category displayName='Custom Equipment' customFolder='True'>
  <Model name='EQP_MINE' displayName='Mine' objectType='Node'><Icon name='BLOCK' displayName='Mine'><Xaml><![CDATA[<Line X1='2'/>]]></Xaml></Icon></Model>
 </Category>
</IconLibrary>";

    [Fact]
    public void UserLibraryIsMergedAndFollowsEachChange()
    {
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pfsicon-user.xml");
        File.WriteAllText(file, User);
        PfsIcon lib = Lib.Load(Lib.KBase, 3, file);
        XmlNode root = lib.IconDoc.DocumentElement;
        XmlNode pump = root.SelectSingleNode("//*[@name='EQP_PUMP']");
        XmlNode fan = root.SelectSingleNode("//*[@name='EQP_FAN']");
        XmlNode mine = root.SelectSingleNode("//*[@name='EQP_MINE']");
        Assert.Contains("X1='1'", lib.SelectIcon("EQP_PUMP", "BLOCK").Xaml);
        // The Replaced marker is on the model's first child, its Icon node, not on the model.
        Assert.Equal("True", pump.FirstChild.Attributes["Replaced"].Value);
        Assert.Equal("True", mine.Attributes["CanRename"].Value);
        // Only the model is renamable, not its category.
        Assert.Null(mine.ParentNode.Attributes["CanRename"]);
        Assert.Equal("EQP_MINE:Mine", lib.GetIconList(null, "Custom Equipment"));

        // A clash with the existing Pump name yields Pump2, while a free name comes back
        // unchanged.
        Assert.Equal("Pump2", lib.CheckDuplicate(fan, "Pump"));
        Assert.Equal("Fan", lib.CheckDuplicate(fan, "Fan"));
        lib.UpdateLibrary(fan, null, false);
        Assert.Contains("displayName=\"Fan\"", File.ReadAllText(file));
        // Passing true removes the fan entry from the file again.
        lib.UpdateLibrary(fan, null, true);
        Assert.DoesNotContain("Fan", File.ReadAllText(file));
        // Renaming also rebuilds the model name, giving EQP_Digger.
        lib.UpdateLibrary(mine, "Digger", false);
        Assert.Contains("name=\"EQP_Digger\"", File.ReadAllText(file));
        Assert.NotNull(lib.SearchModel("EQP_Digger"));

        // Returning to the default brings back the built-in Ellipse icon and removes the pump from
        // the user file.
        lib.UseDefault(pump);
        Assert.Contains("<Ellipse", lib.SelectIcon("EQP_PUMP", "BLOCK").Xaml);
        Assert.DoesNotContain("EQP_PUMP", File.ReadAllText(file));

        lib.ReloadUserLibrary();
        Assert.Equal("EQP_Digger:Digger", lib.GetIconList(null, "Custom Equipment"));
        // A fresh load from disk shows the rename was saved.
        Assert.Equal("EQP_Digger:Digger", Lib.Load(Lib.KBase, 3, file).GetIconList(null, "Custom Equipment"));
    }

    [Fact]
    public void ReloadKeepsTheUsersIconAndUseDefaultOnItsIconNodeRestoresTheSystemOne()
    {
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pfsicon-reload.xml");
        File.WriteAllText(file, User);
        PfsIcon lib = Lib.Load(Lib.KBase, 3, file);
        lib.ReloadUserLibrary();
        Assert.Contains("X1='1'", lib.SelectIcon("EQP_PUMP", "BLOCK").Xaml);
        Assert.Equal("EQP_MINE:Mine", lib.GetIconList(null, "Custom Equipment"));

        // The Icon node is passed here, rather than the model.
        lib.UseDefault(lib.IconDoc.DocumentElement.SelectSingleNode("//*[@name='EQP_PUMP']").FirstChild);
        Assert.Contains("<Ellipse", lib.SelectIcon("EQP_PUMP", "BLOCK").Xaml);
        Assert.DoesNotContain("X1='1'", File.ReadAllText(file));
    }
}
