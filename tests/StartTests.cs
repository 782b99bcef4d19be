/*
 * Drives the start scene through an in-process app run: terms and sign-up, login with a device
 * change, exits on cancel, an offline start, catalogue reuse tied to a spec version, and server
 * notices. StartKit builds a separate server over a copy of the bundled Data JSON files, so a test
 * can edit settings.json, and routes the app's fixed host to that server's local port. Restart
 * reloads StartScene and watches the download bar until MainScene appears; a nonzero bar maximum
 * shows that the catalogue was fetched again.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Start-scene helpers: an own server stand-in over a copy of its data folder (so a test can set
// settings.json), the create form, and a restart up to MainScene.
static class StartKit
{
    public const string Host = "www.lecture-mall.example";

    /// <summary>
    /// Settings edits are applied to the copied folder before the server is built over it. The host
    /// map entry sends the app's requests to this server, and the caller owns and disposes the
    /// returned server.
    /// </summary>
    public static LectureServer.Server OwnServer(AppRun run, out string dir, Action<JsonNode> settings = null)
    {
        dir = Path.Combine(run.DataDir, "server");
        Directory.CreateDirectory(dir);
        // File.Copy does not overwrite here, so the folder must not already hold these files; call
        // this once per run.
        foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data"), "*.json"))
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        if (settings != null) Set(dir, settings);
        var server = new LectureServer.Server(dir);
        // Start's result is appended after the loopback address, giving the host map its port.
        Application.HostMap[Host] = "127.0.0.1:" + server.Start();
        return server;
    }

    /// <summary>
    /// Parses settings.json, lets the caller change the node in place, then writes it back. The
    /// spec-version test edits it while the server runs, and the next restart sees the change.
    /// </summary>
    public static void Set(string dir, Action<JsonNode> edit)
    {
        string path = Path.Combine(dir, "settings.json");
        JsonNode s = JsonNode.Parse(File.ReadAllText(path));
        edit(s);
        File.WriteAllText(path, s.ToJsonString());
    }

    /// <summary>
    /// The null-conditional yields null while the download bar is not in the scene.
    /// </summary>
    public static Slider Bar => AppRun.Find("Login/DownloadBar")?.GetComponent<Slider>();

    // StartScene again (as the user page's restart does); the download bar's max, 0 if never shown.
    public static float Restart(AppRun run)
    {
        // Stays 0 if the bar is never active; otherwise it holds the last maxValue seen while
        // polling, e.g. 40 for a full catalogue download.
        float max = 0;
        run.Load("StartScene");
        run.UntilMain(() => { if (Bar != null && Bar.gameObject.activeSelf) max = Bar.maxValue; });
        return max;
    }

    /// <summary>
    /// Counts top-level array entries, e.g. 30 and 10 for the two stream pages.
    /// </summary>
    public static int Rows(AppRun run, string file) => JsonNode.Parse(File.ReadAllText(run.DataFile(file))).AsArray().Count;

    public static JsonNode Saved(AppRun run) => JsonNode.Parse(File.ReadAllText(run.DataFile("app_data.json")));
}

public class StartTests
{
    [Fact]
    public void SignUpAcceptsTheTermsCreatesTheAccountAndOpensMain()
    {
        using var run = new AppRun();
        run.Load("StartScene");
        run.Press("Button 2");
        // The terms dialog shows the full terms text, over 2000 characters.
        Assert.True(run.DialogText("ListBack/Content/Desc").Length > 2000);
        run.Press("ButtonOk");
        run.CreateUser("newbie", "pw1");
        run.UntilMain();
        Assert.True(run.App.isLoginOn);
        Assert.Equal(("newbie", "Kim", "010-0000-0000"), (run.App.userData.userId, run.App.userData.name, run.App.userData.hphone));
        // The 40 streams are stored as two pages, which line up with the 30 and 10 rows counted in
        // the spec-version test.
        Assert.Equal(40, run.App.streamData.Count);
        foreach (string f in new[] { "user_data.json", "spec_data.json", "stream_0000.json", "stream_0001.json", "app_data.json" })
            Assert.True(File.Exists(run.DataFile(f)), f);
    }

    [Fact]
    public void SignUpWithATakenIdShowsTheErrorAndRefusingTheTermsExits()
    {
        using var run = new AppRun();
        run.Load("StartScene");
        run.Press("Button 2");
        run.Press("ButtonOk");
        // This id is already taken on the default server, so creation fails with a server error.
        run.CreateUser("tester", "pw");
        Assert.Equal("Server Error", run.DialogText("Title"));
        Assert.Equal("이미 사용 중인 아이디입니다.", run.DialogText("Desc"));
        run.Press("ButtonOk");
        Assert.Equal("tester", run.DialogPart("UserID").GetComponent<InputField>().text);
        // With the server gone, the failed request brings the create dialog back.
        run.Server.Stop();
        // Ok resends the request; with no server, the failure reopens the create dialog with the
        // id kept.
        run.Press("ButtonOk");
        Assert.Equal("tester", run.DialogPart("UserID").GetComponent<InputField>().text);
        run.Press("ButtonCancel");
        run.Press("Button 2");
        Assert.False(EngineRuntime.QuitRequested);
        // Refusing the reopened terms quits the app, and MainScene never loads.
        run.Press("ButtonCancel");
        Assert.True(EngineRuntime.QuitRequested);
        Assert.Null(AppRun.Find("MainScene"));
    }

    [Fact]
    public void LoginOnANewDeviceRetriesAWrongPasswordAndMovesTheAccountHere()
    {
        using var run = new AppRun();
        run.Load("StartScene");
        run.Press("Button 1");
        // Cancelling the login dialog does not quit the app; Button 1 opens it again.
        run.Press("ButtonCancel");
        run.Press("Button 1");
        run.Type("UserID", "tester");
        run.Type("UserPass", "0000");
        run.Press("ButtonOk");
        Assert.Equal("Server Error", run.DialogText("Title"));
        Assert.Equal("아이디 또는 비밀번호가 맞지 않습니다.", run.DialogText("Desc"));
        run.Press("ButtonOk");
        run.Type("UserPass", "1234");
        run.Press("ButtonOk");
        // The right password on this new device asks for a device change; cancelling returns to
        // login with the password kept, and confirming moves the account.
        Assert.Equal("기기 변경", run.DialogText("Title"));
        run.Press("ButtonCancel");
        Assert.Equal("1234", run.DialogPart("UserPass").GetComponent<InputField>().text);
        run.Press("ButtonOk");
        Assert.Equal("기기 변경", run.DialogText("Title"));
        run.Press("ButtonOk");
        run.UntilMain();
        Assert.Equal(("tester", "홍길동"), (run.App.userData.userId, run.App.userData.name));
        Assert.True(File.Exists(run.DataFile("user_data.json")));
        Assert.False(EngineRuntime.QuitRequested);
    }

    [Fact]
    public void CancelOnTheLoginSelectExits()
    {
        using var run = new AppRun();
        run.Load("StartScene");
        run.Press("ButtonCancel");
        Assert.True(EngineRuntime.QuitRequested);
    }

    [Fact]
    public void KnownDeviceStartsOnlineAndReusesTheCatalogueWhileTheSpecVersionHolds()
    {
        using var run = new AppRun();
        // Uses its own server so settings.json can be changed mid-test.
        using var server = StartKit.OwnServer(run, out string dir);
        run.SignUp();
        Assert.Equal(0, (int)StartKit.Saved(run)["specVersion"]);
        // Without user_data.json, the restart must fetch the user again, and it writes the file
        // back.
        File.Delete(run.DataFile("user_data.json"));

        // Full download: the bar reaches 40 and specVersion becomes the server's 3.
        Assert.Equal(40f, StartKit.Restart(run));
        Assert.True(File.Exists(run.DataFile("user_data.json")));
        Assert.Equal((30, 10), (StartKit.Rows(run, "stream_0000.json"), StartKit.Rows(run, "stream_0001.json")));
        Assert.Equal(3, (int)StartKit.Saved(run)["specVersion"]);
        Assert.Equal(40, run.App.streamData.Count);

        File.Delete(run.DataFile("stream_0001.json"));
        // The spec version still matches, so no download runs (0), only 30 streams load, and the
        // deleted page is not recreated.
        Assert.Equal(0f, StartKit.Restart(run));
        Assert.Equal(30, run.App.streamData.Count);
        Assert.False(File.Exists(run.DataFile("stream_0001.json")));

        // Raising the server's version to 4 forces a full download again.
        StartKit.Set(dir, s => s["spec_version"] = 4);
        Assert.Equal(40f, StartKit.Restart(run));
        Assert.Equal(40, run.App.streamData.Count);
        Assert.True(File.Exists(run.DataFile("stream_0001.json")));
        Assert.Equal(4, (int)StartKit.Saved(run)["specVersion"]);
    }

    [Fact]
    public void OfflineStartOpensMainWithTheSavedData()
    {
        using var run = new AppRun();
        run.SignUp("walker", "pw");
        run.Server.Stop();
        // Resets the engine and points the data paths back at this run's folder, with no network,
        // so the start reads only the saved files.
        EngineRuntime.Reset();
        Application.dataPath = Application.persistentDataPath = run.DataDir;
        Application.internetReachability = NetworkReachability.NotReachable;
        run.Load("StartScene");
        run.UntilMain();
        Assert.False(run.App.isNetworkOn);
        Assert.Equal("walker", run.App.userData.userId);
        Assert.Equal(40, run.App.streamData.Count);
        Assert.Equal(4, run.App.themeData.Count);
        Assert.True(AppRun.Find("MainScene/TabPage 1/Content").transform.childCount > 0);
    }

    /// <summary>
    /// Cases: status 0 shows the maintenance text and Ok quits; update_flag 2 shows the update
    /// notice and quits; update_flag 1 shows it and lets sign-up go on.
    /// </summary>
    [Theory]
    [InlineData(0, 0, true)]
    [InlineData(1, 2, true)]
    [InlineData(1, 1, false)]
    public void ServerNoticesStopOrLetTheStartGoOn(int status, int updateFlag, bool exits)
    {
        using var run = new AppRun();
        using var server = StartKit.OwnServer(run, out _, s =>
        {
            s["status"] = status;
            s["update_flag"] = updateFlag;
            s["update_notice"] = "새 버전이 있습니다.";
            // The single vote entry ends up as the only element of voteData in app_data.json.
            s["vote_data"] = new JsonArray("설문 A");
        });
        run.Load("StartScene");
        Assert.Equal("강의몰 알림", run.DialogText("Title"));
        Assert.Equal(status == 0 ? "서버 점검 중입니다. 잠시 후 다시 이용해 주세요." : "새 버전이 있습니다.", run.DialogText("Desc"));
        run.Press("ButtonOk");
        Assert.Equal(exits, EngineRuntime.QuitRequested);
        if (exits) return;
        run.Press("Button 2");
        run.Press("ButtonOk");
        run.CreateUser("voter", "pw");
        run.UntilMain();
        Assert.Equal("설문 A", (string)Assert.Single(StartKit.Saved(run)["voteData"].AsArray()));
    }
}
