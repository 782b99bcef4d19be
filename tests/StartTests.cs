using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SignUpDownloadsTheCatalogueAndOpensMain()
    {
        using var run = new AppRun();
        run.SignUp();
        Assert.True(run.App.isLoginOn);
        Assert.Equal(40, run.App.streamData.Count);
        Assert.True(File.Exists(run.DataFile("stream_0000.json")));
        Assert.True(File.Exists(run.DataFile("stream_0001.json")));
        Assert.True(File.Exists(run.DataFile("app_data.json")));
    }
}
