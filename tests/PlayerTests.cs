/*
 * Exercises the lecture player through its controls: facts sign up, mostly buy a 30-day period,
 * open a lecture from the all-lectures category, and check pausing, seeking, repeat marks, track
 * changes, the back key and offline replay. MediaGate relays the app's traffic over loopback and
 * holds back every MP3 body until Release, so a download is still running when streaming playback
 * starts. Lec gathers the shared steps; PlayLocal opens a cell, presses Play, then releases the
 * gate and waits until the saved file plays. Slowly and SignUpPaid pair small engine frames with
 * real sleeps so loopback transfers keep pace.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// Between the app and the server stand-in: each MP3 reply's body waits (after its headers) for Release(),
// so a loopback download cannot end before playback has begun, as it never does with real lectures.
sealed class MediaGate : IDisposable
{
    /// <summary>
    /// Only this host's mapping is replaced. The constructor reads the server's port from the
    /// current entry, so a gate must be built after that entry exists.
    /// </summary>
    const string Host = "www.lecture-mall.example";
    /// <summary>
    /// Starts at zero, so each media reply waits for one Release. A Release with no reply waiting
    /// is kept and lets the next reply through.
    /// </summary>
    readonly SemaphoreSlim tokens = new SemaphoreSlim(0);
    /// <summary>
    /// Port 0 lets the system choose a free port, which is then read back from LocalEndpoint.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

    public MediaGate()
    {
        int server = int.Parse(Application.HostMap[Host].Split(':')[1]);
        listener.Start();
        Application.HostMap[Host] = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        // Accepts connections until Dispose stops the listener, whose pending accept then throws
        // and ends the loop. Each connection is relayed on its own task.
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient c;
                try { c = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Relay(c, server));
            }
        });
    }

    public void Release() => tokens.Release();
    /// <summary>
    /// Stops accepting, but the host map still points at this listener's port afterwards.
    /// </summary>
    public void Dispose() => listener.Stop();

    async Task Relay(TcpClient c, int port)
    {
        using (c)
        using (var s = new TcpClient())
        {
            // Any exception ends the relay quietly, and the using statements close both
            // connections.
            try
            {
                await s.ConnectAsync(IPAddress.Loopback, port);
                NetworkStream cs = c.GetStream(), ss = s.GetStream();
                var buf = new byte[65536];
                // Only the first read is inspected, so the request line must arrive within it.
                // Later request bytes are forwarded by the background CopyToAsync.
                int n = await cs.ReadAsync(buf);
                // A request counts as media only when its path starts with the lecture MP3 folder,
                // so other requests pass through without waiting.
                bool media = Encoding.ASCII.GetString(buf, 0, n).StartsWith("GET /admin/data/lecmp3/");
                await ss.WriteAsync(buf.AsMemory(0, n));
                // Not awaited, so request bytes keep flowing to the server while the response is
                // handled below.
                _ = cs.CopyToAsync(ss);
                if (media)
                {
                    // Reads the response one byte at a time until the blank line ending the
                    // headers. The headers reach the app at once while the body is held back.
                    var head = new MemoryStream();
                    var one = new byte[1];
                    while (!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n") && await ss.ReadAsync(one) == 1)
                        head.WriteByte(one[0]);
                    await cs.WriteAsync(head.ToArray());
                    // Waits for a Release or five seconds, whichever comes first. Without a
                    // Release the body is only delayed; the relay then continues anyway.
                    await tokens.WaitAsync(5000);
                }
                // Copies the rest of the response until the server closes its side.
                await ss.CopyToAsync(cs);
            }
            catch (Exception) { }
        }
    }
}

/// <summary>
/// Shared player steps; every helper reads the one Player.Instance.
/// </summary>
static class Lec
{
    public static Player Pl => Player.Instance;

    // Sign-up, then a 30-day period recorded on the server by the app's own purchases_update post, then a restart.
    public static void SignUpPaid(AppRun run)
    {
        run.SignUp();
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The period runs from an hour ago to thirty days ahead, so edate = now + 2,592,000 s.
        run.App.userData.sdate = now - 3600;
        run.App.userData.edate = now + 30 * 86400;
        run.App.UpdatePurchases();
        // Fifty frames of 0.02 s, each with a 5 ms sleep, give the purchases post one second of
        // engine time and a quarter second of real time to complete.
        for (int i = 0; i < 50; i++) { EngineRuntime.Step(0.02f); Thread.Sleep(5); }
        // The local dates are cleared, so isPlayDateNow after the restart is not satisfied by
        // these values.
        run.App.userData.sdate = run.App.userData.edate = 0;
        Restart(run);
        Assert.True(run.App.isPlayDateNow());
    }

    /// <summary>
    /// Reloads StartScene and waits until the app reaches MainScene from there, then settles 0.2 s.
    /// </summary>
    public static void Restart(AppRun run)
    {
        run.Load("StartScene");
        run.UntilMain();
        run.Wait(0.2f);
    }

    // A fresh engine on the same data folder, as a new start of the app.
    public static void Relaunch(AppRun run, NetworkReachability net)
    {
        // The host entry is saved and written back around Reset, so the app keeps reaching the
        // same port, including a MediaGate installed before the relaunch.
        string map = Application.HostMap["www.lecture-mall.example"];
        EngineRuntime.Reset();
        // Both paths point at the run's data folder, so lists, time data and saved media from
        // before are found again.
        Application.dataPath = Application.persistentDataPath = run.DataDir;
        Application.HostMap["www.lecture-mall.example"] = map;
        // Reachability is set before Restart so the app starts with it.
        Application.internetReachability = net;
        Restart(run);
    }

    // Tab 0, category "all", a lecture cell's info screen.
    public static void Open(AppRun run, int cell)
    {
        run.Wait(0.6f);
        // A negative category means the category grid is showing, so the first category is opened
        // first. The cell is then clicked through listData rather than by scene path.
        if (run.App.listData[0].category < 0) { run.Click(run.App.listData[0].categoryList[0].obj); run.Wait(0.6f); }
        run.Click(run.App.listData[0].cellList[cell].obj);
    }

    // The stream has begun: let its download finish and wait for the saved file to play.
    public static void ToLocal(AppRun run, MediaGate gate)
    {
        // Playback must begin within 2 s while the body is still held, which proves streaming
        // started first. After the release, Slowly waits until streaming has ended and a clip is
        // loaded from the saved file.
        run.Until(() => Pl.isPlaying, 2f, "streaming");
        gate.Release();
        Slowly(() => !Pl.isStreaming && Pl.audioSource.clip != null, "saved file");
        run.Wait(0.6f);
    }

    // Frames of 0.02 s with 5 ms of real time each, so loopback transfers keep up with playback.
    public static void Slowly(Func<bool> condition, string what)
    {
        // The condition is checked before each frame, so a condition already true steps nothing.
        // Failure comes after 200 frames: 4 s of engine time and at least 1 s of real sleep.
        for (int i = 0; !condition(); i++)
        {
            Assert.True(i < 200, "timed out: " + what);
            EngineRuntime.Step(0.02f);
            Thread.Sleep(5);
        }
    }

    public static void PlayLocal(AppRun run, MediaGate gate, int cell)
    {
        Open(run, cell);
        run.Click("InfoScreen/Play");
        ToLocal(run, gate);
    }

    public static void Ready(AppRun run)
    {
        run.Until(() => Pl.isPlaying, 2f, "playing");
        run.Wait(0.6f);
    }

    /// <summary>
    /// Sets the time bar in seconds; the tests read the resulting position back from
    /// audioSource.time.
    /// </summary>
    public static void Seek(float t) => Pl.timeBar.value = t;

    public static void Back(AppRun run)
    {
        // Escape is held for exactly one 0.02 s frame, then removed before the wait, so the app
        // sees one press.
        Input.HeldKeys.Add(KeyCode.Escape);
        EngineRuntime.Step(0.02f);
        Input.HeldKeys.Remove(KeyCode.Escape);
        run.Wait(0.6f);
    }
}

public class PlayerTests
{
    [Fact]
    public void GateRefusesOutsideAPeriodAndSendsToTheShop()
    {
        using var run = new AppRun();
        run.SignUp();
        // Without a paid period, Play opens a payment dialog. Confirming it records the shop
        // address in OpenedUrls and starts neither playback nor streaming.
        Lec.Open(run, 0);
        run.Click("InfoScreen/Play");
        Assert.Contains("유료결제", run.DialogText("Desc"));
        run.Press("ButtonOk");
        Assert.Contains("http://www.shop.example", Application.OpenedUrls);
        Assert.False(Lec.Pl.isPlaying || Lec.Pl.isStreaming);
    }

    [Fact]
    public void OffWifiAsksThenStreamsWhileSavingThenPlaysTheSavedFileAlsoOffline()
    {
        using var run = new AppRun();
        Lec.SignUpPaid(run);
        using var gate = new MediaGate();
        // On carrier data, Play first asks about Wi-Fi, and nothing streams until Ok is pressed.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Lec.Open(run, 0);
        string idx = run.App.listData[0].cellList[0].idx;
        run.Click("InfoScreen/Play");
        Assert.Contains("WIFI", run.DialogText("Desc"));
        Assert.False(Lec.Pl.isStreaming);
        run.Press("ButtonOk");
        run.Until(() => Lec.Pl.isPlaying, 2f, "streaming");
        Assert.True(Lec.Pl.isStreaming);
        run.Wait(0.5f);
        // Samples the position every frame while streaming. Once the saved file takes over,
        // playback must resume within 0.1 s of the last streamed position, so the handover neither
        // restarts nor skips.
        float last = 0;
        gate.Release();
        Lec.Slowly(() => { if (Lec.Pl.isStreaming) last = Lec.Pl.audioSource.time; return !Lec.Pl.isStreaming && Lec.Pl.audioSource.clip != null; }, "saved file");
        // The download is kept as Media/<idx> in the data folder.
        Assert.True(File.Exists(run.DataFile("Media/" + idx)));
        Assert.True(last > 0.5f && Math.Abs(Lec.Pl.audioSource.time - last) < 0.1f, last + " / " + Lec.Pl.audioSource.time);
        // The saved clip's length is compared to 2.088 s within two decimals.
        Assert.Equal(2.088f, Lec.Pl.audioSource.clip.length, 2);
        run.Wait(0.5f);
        Assert.True(Lec.Pl.isPlaying && !Lec.Pl.isPause && Lec.Pl.audioSource.time > last + 0.4f);
        run.Click("Player/Index");
        Lec.Slowly(() => run.Dialogs.dialog != null, "time index");
        run.Press("ButtonCancel");

        // After a relaunch with no network, isNetworkOn is false. Play still loads the saved file
        // without streaming, and the time index lists two rows.
        Lec.Relaunch(run, NetworkReachability.NotReachable);
        Assert.False(run.App.isNetworkOn);
        Lec.Open(run, 0);
        run.Click("InfoScreen/Play");
        Lec.Slowly(() => Lec.Pl.audioSource.clip != null, "saved file offline");
        Assert.False(Lec.Pl.isStreaming);
        run.Wait(0.3f);
        Assert.True(Lec.Pl.isPlaying && Lec.Pl.audioSource.time > 0.1f);
        run.Click("Player/Index");
        Assert.Equal(2, run.DialogPart("ListBack/Content").transform.childCount);
    }

    [Fact]
    public void ControlsPauseSeekTimeIndexNoteMarkerAndPanel()
    {
        using var run = new AppRun();
        Lec.SignUpPaid(run);
        using var gate = new MediaGate();
        Lec.PlayLocal(run, gate, 2);
        string idx = Lec.Pl.playIdx;

        // The Play button toggles pause, and time stays fixed while paused.
        run.Click("Player/Play");
        Assert.True(Lec.Pl.isPause);
        float t = Lec.Pl.audioSource.time;
        run.Wait(0.5f);
        Assert.Equal(t, Lec.Pl.audioSource.time);
        run.Click("Player/Play");
        run.Wait(0.2f);
        Assert.True(!Lec.Pl.isPause && Lec.Pl.audioSource.time > t);

        // Rew returns to the start. At the initial NoRepeat mode, Ff runs to the end and stops
        // playback, after which Play starts the lecture again.
        run.Click("Player/Rew");
        Assert.True(Lec.Pl.audioSource.time < 0.05f);
        run.Click("Player/Ff");
        Assert.False(Lec.Pl.isPlaying);
        run.Click("Player/Play");
        Lec.Ready(run);

        // Opening the time index writes time_data.json and lists three rows. Tapping the 0:02 row
        // closes the dialog and jumps to between 1.9 and 2.5 s.
        run.Click("Player/Index");
        Lec.Slowly(() => run.Dialogs.dialog != null, "time index");
        Assert.True(File.Exists(run.DataFile("time_data.json")));
        Transform rows = run.DialogPart("ListBack/Content").transform;
        Assert.Equal(3, rows.childCount);
        Assert.Equal("0:02", rows.GetChild(1).Find("Time").GetComponent<UnityEngine.UI.Text>().text);
        run.Click(rows.GetChild(1).gameObject);
        Lec.Slowly(() => run.Dialogs.dialog == null && Lec.Pl.audioSource.clip != null && Lec.Pl.audioSource.time > 1.9f, "jump");
        Assert.True(Lec.Pl.audioSource.time < 2.5f);

        // The note button takes the time bar's position, here 1.5 s, as the note's mark, and the
        // lecture is in my list afterwards.
        Lec.Seek(1.5f);
        run.Click("Player/Note");
        Assert.True(run.App.myListData.ContainsKey(idx));
        Assert.True(AppRun.Find("NoteScreen").activeSelf);
        Assert.Equal(1.5f, AppRun.Get<NoteScreen>("NoteScreen").noteInfo.markPos, 1);
        AppRun.Get<UnityEngine.UI.InputField>("NoteScreen/Desc").text = "mark";
        run.Click("NoteScreen/Add");
        run.Press("ButtonOk");
        run.Wait(0.6f);

        // InfoPanel returns to tab index 0 in category 0, whose cells include the lecture being
        // played.
        run.Click("TopMenu/Tab2");
        Assert.Equal(1, run.App.tabIndex);
        run.Click("Player/InfoPanel");
        Assert.Equal(0, run.App.tabIndex);
        Assert.Equal(0, run.App.listData[0].category);
        Assert.Contains(run.App.listData[0].cellList, c => c.idx == idx);

        // The saved note's play button plays its lecture from the note's position.
        run.Click("Player/Play");
        // Tab 4 holds notes. Its first category text opens the note list, and the first note's
        // Bottom/Play starts the same lecture near the 1.5 s mark.
        run.Click("TopMenu/Tab4");
        run.Wait(0.6f);
        run.Click(run.App.listData[3].categoryList[0].text.gameObject);
        run.Wait(0.6f);
        run.Click(run.App.listData[3].cellList[0].obj.transform.Find("Bottom/Play").gameObject);
        Lec.Slowly(() => Lec.Pl.isPlaying && !Lec.Pl.isPause && Lec.Pl.audioSource.clip != null, "note play");
        Assert.Equal(idx, Lec.Pl.playIdx);
        Assert.InRange(Lec.Pl.audioSource.time, 1.4f, 2.5f);
    }

    [Fact]
    public void BackKeyClosesTheTopThenGoesBackThenAsksToExit()
    {
        using var run = new AppRun();
        run.SignUp();
        // Back closes the user info screen, then the info screen. From the note screen it returns
        // to category 0, then to the grid (-1), and then it asks to quit. Back while that dialog
        // is open only closes it; quitting needs Ok in a new dialog.
        run.Click("TopMenu/Info");
        Assert.True(AppRun.Find("UserInfoScreen").activeSelf);
        Lec.Back(run);
        Assert.False(AppRun.Find("UserInfoScreen").activeSelf);
        Lec.Open(run, 0);
        Assert.True(AppRun.Find("InfoScreen").activeSelf);
        Lec.Back(run);
        Assert.False(AppRun.Find("InfoScreen").activeSelf);
        Lec.Open(run, 0); run.Click("InfoScreen/Note"); run.Wait(0.6f);
        Lec.Back(run);
        Assert.Equal(0, run.App.listData[0].category);
        Lec.Back(run);
        Assert.Equal(-1, run.App.listData[0].category);
        Lec.Back(run);
        Assert.Equal("앱 종료", run.DialogText("Title"));
        Lec.Back(run);
        run.Wait(1f);
        Assert.Null(run.Dialogs.dialog);
        Assert.False(EngineRuntime.QuitRequested);
        Lec.Back(run);
        run.Press("ButtonOk");
        Assert.True(EngineRuntime.QuitRequested);
    }

    [Fact]
    public void AppPauseHandsPlaybackToTheNativePlayerAndDeviceStatusPauses()
    {
        using var run = new AppRun();
        // The Android platform and a files subfolder as persistentDataPath are set before
        // SignUpPaid, so the app starts with them.
        Application.platform = RuntimePlatform.Android;
        Application.persistentDataPath = Path.Combine(run.DataDir, "files");
        Lec.SignUpPaid(run);
        using var gate = new MediaGate();
        Lec.PlayLocal(run, gate, 2);

        // Pausing the application pauses the player and freezes time. Resuming keeps the position
        // to two decimals and playback advances again.
        EngineRuntime.ApplicationPause(true);
        Assert.True(Lec.Pl.isPause);
        float t = Lec.Pl.audioSource.time;
        run.Wait(0.5f);
        Assert.Equal(t, Lec.Pl.audioSource.time);
        EngineRuntime.ApplicationPause(false);
        Assert.False(Lec.Pl.isPause);
        Assert.Equal(t, Lec.Pl.audioSource.time, 2);
        run.Wait(0.2f);
        Assert.True(Lec.Pl.audioSource.time > t + 0.1f);

        // A DeviceStatusCallback message of "1" pauses the player, and "0" resumes it.
        GameObject.Find("Player").SendMessage("DeviceStatusCallback", "1");
        Assert.True(Lec.Pl.isPause);
        t = Lec.Pl.audioSource.time;
        run.Wait(0.3f);
        Assert.Equal(t, Lec.Pl.audioSource.time);
        GameObject.Find("Player").SendMessage("DeviceStatusCallback", "0");
        run.Wait(0.2f);
        Assert.True(!Lec.Pl.isPause && Lec.Pl.audioSource.time > t);
    }

    [Fact]
    public void ShuffleCyclesAndPreviousNextWrapAround()
    {
        using var run = new AppRun();
        Lec.SignUpPaid(run);
        using var gate = new MediaGate();
        Lec.PlayLocal(run, gate, 0);
        // Each Shuffle tap steps to the next mode in this order, ending on NoRepeat, the mode
        // playback began with.
        var modes = new[] { Player.ShuffleMode.OneRepeat, Player.ShuffleMode.AllRepeat, Player.ShuffleMode.Shuffle, Player.ShuffleMode.NoRepeat };
        foreach (var m in modes)
        {
            run.Click("Player/Shuffle");
            Assert.Equal(m, Lec.Pl.shuffleMode);
        }
        // The playlist is the ten cells of the category page. Back from index 0 wraps to 9, and
        // Next from 9 wraps to 0.
        int last = Lec.Pl.playListData.Count - 1;
        Assert.Equal(9, last);
        run.Click("Player/Back");
        Assert.Equal(last, Lec.Pl.playIndex);
        Assert.Equal(run.App.listData[0].cellList[last].idx, Lec.Pl.playIdx);
        Lec.Ready(run);
        run.Click("Player/Next");
        Assert.Equal(0, Lec.Pl.playIndex);
        Lec.Ready(run);
        run.Click("Player/Next");
        Assert.Equal(1, Lec.Pl.playIndex);
    }

    [Fact]
    public void RepeatMarksKeepTheirOrderAndLoopFromBToA()
    {
        using var run = new AppRun();
        Lec.SignUpPaid(run);
        using var gate = new MediaGate();
        Lec.PlayLocal(run, gate, 2);
        // Marks set at 3 s and then at 1 s are kept sorted, so A is 1 s and B is 3 s whatever the
        // order of taps.
        Lec.Seek(3f);
        run.Click("Player/Repeat");
        Lec.Seek(1f);
        run.Click("Player/Repeat");
        Assert.Equal(2, Lec.Pl.repeatData.Count);
        Assert.Equal(1f, Lec.Pl.repeatData[0].time, 1);
        Assert.Equal(3f, Lec.Pl.repeatData[1].time, 1);
        float max = 0;
        // Tracks the highest position reached. The condition holds once time drops more than a
        // second below it, meaning the loop jumped from B back toward A.
        run.Until(() => { max = Math.Max(max, Lec.Pl.audioSource.time); return Lec.Pl.audioSource.time < max - 1f; }, 4f, "loop to A");
        Assert.True(max < 3.2f && Lec.Pl.audioSource.time < 1.2f);
        // With both marks set, Ff moves to just past B (3.1 s) and Rew to A. A third Repeat tap
        // clears both marks.
        run.Click("Player/Ff");
        Assert.Equal(3.1f, Lec.Pl.audioSource.time, 1);
        run.Click("Player/Rew");
        Assert.Equal(1f, Lec.Pl.audioSource.time, 1);
        run.Click("Player/Repeat");
        Assert.Empty(Lec.Pl.repeatData);
    }

    [Fact]
    public void EndOfTrackStopsRepeatsOrMovesOnByMode()
    {
        using var run = new AppRun();
        Lec.SignUpPaid(run);
        using var gate = new MediaGate();
        // Two lectures are played so both are saved locally before the mode checks, leaving index
        // 0 current.
        Lec.PlayLocal(run, gate, 1);
        Lec.PlayLocal(run, gate, 0);

        // At NoRepeat, reaching the end stops playback and unloads the clip.
        run.Click("Player/Ff");
        run.Until(() => !Lec.Pl.isPlaying, 1f, "stop at the end");
        Assert.Null(Lec.Pl.audioSource.clip);

        // One Shuffle tap selects OneRepeat, so the end restarts the same track from the
        // beginning.
        run.Click("Player/Play");
        run.Until(() => Lec.Pl.isPlaying, 2f, "play");
        run.Wait(0.6f);
        run.Click("Player/Shuffle");
        run.Click("Player/Ff");
        run.Wait(0.2f);
        run.Until(() => Lec.Pl.isPlaying, 2f, "again");
        Assert.Equal(0, Lec.Pl.playIndex);
        Assert.True(Lec.Pl.audioSource.time < 0.5f);

        // A second tap selects AllRepeat, so the end moves on to index 1.
        run.Wait(0.6f);
        run.Click("Player/Shuffle");
        run.Click("Player/Ff");
        run.Wait(0.1f);
        Assert.Equal(1, Lec.Pl.playIndex);

        // A third tap selects Shuffle, so the end moves to a track other than index 1.
        run.Until(() => Lec.Pl.isPlaying, 2f, "next");
        run.Wait(0.6f);
        run.Click("Player/Shuffle");
        run.Click("Player/Ff");
        run.Wait(0.1f);
        Assert.NotEqual(1, Lec.Pl.playIndex);
    }
}
