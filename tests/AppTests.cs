/*
 * Checks two parts of App. VersionToInt must order versions part by part as numbers, with "1.10"
 * above "1.9.1". ReadConfig and WriteConfig must round-trip a boolean through a config file.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GHUpdater;
using Xunit;

public class AppTests
{
    [Fact]
    public void VersionToIntOrdersEachPartAndGivesZeroForNoNumber()
    {
        Assert.True(App.VersionToInt("1.0.0") < App.VersionToInt("1.0.1\n"));
        // A version with a non-numeric suffix must give zero.
        Assert.Equal(0, App.VersionToInt("1.0.0+abc"));
        Assert.True(App.VersionToInt("1.9.1") < App.VersionToInt("1.10"));
        Assert.True(App.VersionToInt("1.0.0.0") < App.VersionToInt("1.0.1"));
    }

    [Fact]
    public void ConfigReadsTheBooleanWrittenUnderItsKey()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var app = new App();
        // The private filePath field is pointed at a fresh temporary file, so the test never
        // touches a real config.ini.
        typeof(App).GetField("filePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, file);
        Assert.False(app.ReadConfig("isJustUpdated"));
        app.WriteConfig(new Dictionary<string, string> { ["isJustUpdated"] = "true", ["other"] = "yes" });
        Assert.True(app.ReadConfig("isJustUpdated"));
        Assert.False(app.ReadConfig("other"));
        Assert.False(app.ReadConfig("missing"));
        File.Delete(file);
    }
}
