using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

static class Lnu
{
    // The active rows of a tab page's list, top to bottom.
    public static GameObject[] Rows(int tab) => AppRun.Find("MainScene/TabPage " + (tab + 1) + "/Content").transform
        .Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf).ToArray();

    public static string Label(GameObject row, string part) => row.transform.Find(part).GetComponent<Text>().text;

    public static void Tab(AppRun run, string button)
    {
        // The 0.6 s wait lets the tab switch settle before its rows are read.
        run.Click("TopMenu/" + button);
        run.Wait(0.6f);
    }

    // Opens the info screen of a lecture from the shown list.
    public static void OpenInfo(AppRun run, string idx)
    {
        // Uses the current tab's list; First throws if the lecture is not shown there.
        run.Click(run.App.listData[run.App.tabIndex].cellList.First(c => c.idx == idx).obj);
        run.Until(() => AppRun.Find("InfoScreen").activeSelf, 5f, "info screen");
        run.Wait(0.1f);
    }

    /// <summary>
    /// A star counts as lit when its image alpha is above 0.9.
    /// </summary>
    public static int Stars(GameObject cell) => cell.transform.Find("Picture/StarSet").Cast<Transform>().Count(t => t.GetComponent<Image>().color.a > 0.9f);

    /// <summary>
    /// Reads the file from the run's own DataDir/Data folder.
    /// </summary>
    public static JSONObject Saved(AppRun run, string file) => new JSONObject(File.ReadAllText(run.DataFile(file)));

    // A purchase period recorded on the server stand-in's account (inapp.php purchases_update).
    public static void RecordPeriod(AppRun run, string id, long start, long end)
    {
        using var http = new HttpClient();
        var form = new FormUrlEncodedContent(new Dictionary<string, string> {
            ["mode"] = "purchases_update", ["buyer_id"] = id, ["start_date_s"] = start.ToString(), ["end_date_s"] = end.ToString() });
        string reply = http.PostAsync("http://" + Application.HostMap["www.lecture-mall.example"] + "/player_00/inapp.php", form).Result.Content.ReadAsStringAsync().Result;
        Assert.Contains(end.ToString(), reply);
    }

    // A new folder's idx is the clock's second; the next folder waits for the next second.
    public static void NextSecond(AppRun run)
    {
        // Spins on real time, not simulated frames, for up to 1.5 s until the clock's second
        // changes.
        long t = run.App.GetTimeNow();
        SpinWait.SpinUntil(() => run.App.GetTimeNow() != t, 1500);
    }
}

public class ListNoteUserTests
{
    [Fact]
    public void MyListFoldersOpenCloseRenameDeleteAndAreSaved()
    {
        using var run = new AppRun();
        run.SignUp();
        // Three lectures go straight into the my-list; Tab3 is tab index 2.
        foreach (string idx in new[] { "1001", "1002", "1003" }) run.App.AddMyListData(idx);
        Lnu.Tab(run, "Tab3");
        Assert.Equal(3, Lnu.Rows(2).Length);

        // Confirming an empty folder name creates no folder.
        run.Click("TopTitleBar/Menu/Add");
        run.Type("Group", "");
        run.Press("ButtonOk");
        Assert.Empty(run.App.folderData);
        foreach (string name in new[] { "Study", "Later" })
        {
            // Waiting for the next second keeps the two folders' idx values different.
            if (name == "Later") Lnu.NextSecond(run);
            run.Click("TopTitleBar/Menu/Add");
            run.Type("Group", name);
            run.Press("ButtonOk");
            run.Wait(0.5f);
        }
        Assert.Equal(new[] { "Study", "Later" }, run.App.folderData.Select(f => f.name));

        // Lecture 1001 goes into folder 0 (Study) and gets three stars; 1002 goes into folder 1
        // (Later) with none.
        for (int i = 0; i < 2; i++)
        {
            Lnu.OpenInfo(run, "100" + (i + 1));
            run.Click("InfoScreen/Folder");
            run.Click(run.DialogPart("ListBack").GetComponent<ScrollRect>().content.GetChild(i).gameObject);
            run.Until(() => run.Dialogs.dialog == null, 5f);
            if (i == 0) run.Click("InfoScreen/Star/Star3");
            run.Click("InfoScreen/Close");
            run.Wait(0.6f);
        }
        GameObject[] rows = Lnu.Rows(2);
        // Expected layout: Study's bar and 1001, Later's bar and 1002, then 1003, which has no
        // folder and so no bar.
        Assert.Equal(new[] { "CategoryBar", "CellItem", "CategoryBar", "CellItem", "CellItem" }, rows.Select(r => r.name.Replace("(Clone)", "")));
        Assert.Equal("Later", Lnu.Label(rows[2], "Edit/Text"));
        Assert.Equal(3, Lnu.Stars(rows[1]));
        Assert.Equal(0, Lnu.Stars(rows[3]));

        // Open toggles the folder: the first click hides Study's cell and leaves the others shown,
        // and the second click shows it again.
        run.Click(rows[0].transform.Find("Open").gameObject);
        Assert.False(rows[1].activeSelf);
        Assert.True(rows[3].activeSelf && rows[4].activeSelf);
        run.Click(rows[0].transform.Find("Open").gameObject);
        Assert.True(rows[1].activeSelf);

        // Renames Later to Someday, then deletes Study through ButtonNo on the first row's Edit.
        // The four remaining rows show that 1001 stays listed without a folder.
        run.Click(rows[2].transform.Find("Edit").gameObject);
        Assert.Equal("Later", run.DialogPart("Group").GetComponent<InputField>().text);
        run.Type("Group", "Someday");
        run.Press("ButtonOk");
        run.Wait(0.6f);
        run.Click(Lnu.Rows(2)[0].transform.Find("Edit").gameObject);
        run.Press("ButtonNo");
        rows = Lnu.Rows(2);
        Assert.Equal("Someday", Lnu.Label(rows[0], "Edit/Text"));
        Assert.Equal(4, rows.Length);

        // Saved folder entries are [idx, name]. List entries hold the lecture idx at 0, the folder
        // idx at 2 (now "" for 1001) and the star count at 3, which survives the folder's
        // deletion.
        JSONObject folders = Lnu.Saved(run, "folder_data.json"), list = Lnu.Saved(run, "list_data.json");
        Assert.Single(folders.list);
        Assert.Equal("Someday", folders[0][1].str);
        Assert.Equal("", list.list.First(e => e[0].str == "1001")[2].str);
        Assert.Equal(folders[0][0].str, list.list.First(e => e[0].str == "1002")[2].str);
        Assert.Equal(3, (int)list.list.First(e => e[0].str == "1001")[3].n);
    }

    [Fact]
    public void NotesAreAddedEditedDeletedPerLectureAndSaved()
    {
        using var run = new AppRun();
        run.SignUp();
        // The same note input field is reused for every note written below.
        var desc = AppRun.Get<InputField>("NoteScreen/Desc");
        // 1002 is noted first, so it leads the Tab4 list.
        foreach (string idx in new[] { "1002", "1001" })
        {
            Lnu.Tab(run, "Tab1");
            run.Click(Lnu.Rows(0)[0]);
            run.Wait(0.6f);
            Lnu.OpenInfo(run, idx);
            run.Click("InfoScreen/Note");
            run.Until(() => AppRun.Find("NoteScreen").activeSelf, 5f, "note screen");
            // On the first pass, tapping Add with empty text opens no dialog.
            if (idx == "1002")
            {
                run.Click("NoteScreen/Add");
                run.Wait(0.5f);
                Assert.Null(run.Dialogs.dialog);
            }
            desc.text = "note " + idx;
            run.Click("NoteScreen/Add");
            // Add asks for confirmation; only ButtonOk saves the note.
            run.Press("ButtonOk");
            run.Wait(0.6f);
        }
        // Expected: after a note is saved, the app is on tab index 3.
        Assert.Equal(3, run.App.tabIndex);
        // From the notes tab, the title bar's Add opens the note screen in add mode; the counts
        // below show that this note goes to 1001.
        run.Click("TopTitleBar/Menu/Add");
        Assert.Equal("노트 추가", AppRun.Get<Text>("NoteScreen/Add/Text").text);
        desc.text = "second, \"quoted\"";
        run.Click("NoteScreen/Add");
        run.Press("ButtonOk");
        run.Wait(0.6f);

        Lnu.Tab(run, "Tab4");
        GameObject[] rows = Lnu.Rows(3);
        // Tab4 lists one row per noted lecture with its note count and title; tapping the title
        // opens that lecture's notes.
        Assert.Equal(new[] { "1", "2" }, rows.Select(r => Lnu.Label(r, "Count")));
        Assert.Equal(run.App.streamData["1001"].title, Lnu.Label(rows[1], "Text"));
        run.Click(rows[1].transform.Find("Text").gameObject);
        run.Wait(0.6f);
        rows = Lnu.Rows(3);
        Assert.Equal(new[] { "note 1001", "second, \"quoted\"" }, rows.Select(r => Lnu.Label(r, "Desc")));
        // The first note's Play button is expected to be hidden.
        Assert.False(rows[0].transform.Find("Bottom/Play").gameObject.activeSelf);

        // Tapping a note row opens it with the edit-mode label; the second note is then deleted.
        run.Click(rows[0]);
        Assert.Equal("노트 저장", AppRun.Get<Text>("NoteScreen/Add/Text").text);
        desc.text = "edited";
        run.Click("NoteScreen/Add");
        run.Press("ButtonOk");
        run.Wait(0.6f);
        run.Click(Lnu.Rows(3)[1]);
        run.Click("NoteScreen/Delete");
        run.Press("ButtonOk");
        run.Wait(0.6f);
        Assert.Equal(new[] { "edited" }, Lnu.Rows(3).Select(r => Lnu.Label(r, "Desc")));

        JSONObject saved = Lnu.Saved(run, "note_data.json");
        // Saved notes hold streamIdx at 1 and text at 2, in the order they were added.
        Assert.Equal(new[] { "1002:note 1002", "1001:edited" }, saved.list.Select(n => n[1].str + ":" + n[2].str));
        Lnu.Tab(run, "Tab4");
        Assert.Equal(new[] { "1", "1" }, Lnu.Rows(3).Select(r => Lnu.Label(r, "Count")));
    }

    [Fact]
    public void UserInfoShowsTheAccountEditsGroupsRestartsAndOpensLinks()
    {
        using var run = new AppRun();
        run.SignUp();
        // Before any purchase, the second row of Tab1 shows a count of 0, and 16 after the restart
        // below.
        Assert.Equal("0", Lnu.Label(Lnu.Rows(0)[1], "Count_back/Count"));
        // The period runs from one day ago to thirty days ahead.
        Lnu.RecordPeriod(run, "newbie", run.App.GetTimeNow() - 86400, run.App.GetTimeNow() + 30 * 86400);

        run.Click("TopMenu/Info");
        Assert.True(AppRun.Find("UserInfoScreen").activeSelf);
        // Before the restart, Desc4 and Desc5 are still empty even though a period is recorded.
        Assert.Equal(new[] { "newbie", "Kim", "2", "", "" }, Enumerable.Range(1, 5).Select(i => AppRun.Get<Text>("UserInfoScreen/Desc" + i).text));
        Assert.Contains("Version 26", AppRun.Get<Text>("UserInfoScreen/AppInfo").text);

        Transform groups = AppRun.Find("UserInfoScreen/GroupBack").transform;
        GameObject Tile(int i) => groups.Cast<Transform>().ElementAt(i).gameObject;
        // The last tile adds a group. The empty name adds none, so tile 1 becomes Temp, which is
        // renamed below, and tile 2 becomes Gone, which is deleted through ButtonNo.
        foreach (string name in new[] { "", "강남 독서모임", "Temp", "Gone" })
        {
            run.Click(Tile(groups.childCount - 1));
            run.Type("Group", name);
            run.Press("ButtonOk");
        }
        run.Click(Tile(1));
        Assert.Equal("Temp", run.DialogPart("Group").GetComponent<InputField>().text);
        run.Type("Group", "부산 스터디");
        run.Press("ButtonOk");
        run.Click(Tile(2));
        run.Press("ButtonNo");
        // The add tile has no Text child, so its entry reads as null.
        Assert.Equal(new[] { "강남 독서모임", "부산 스터디", null }, groups.Cast<Transform>().Select(t => t.Find("Text")?.GetComponent<Text>().text));
        Assert.Equal(new[] { "강남 독서모임", "부산 스터디" }, Lnu.Saved(run, "group_data.json").list.Select(g => g.str));

        // Refresh with OK leaves MainScene for StartScene and loads MainScene again, so the
        // recorded period is read afresh.
        run.Click("UserInfoScreen/Refresh");
        run.Press("ButtonOk");
        run.Until(() => AppRun.Find("MainScene") == null, 5f, "StartScene");
        run.Until(() => AppRun.Find("MainScene") != null, 60f, "MainScene again");
        run.Wait(0.6f);
        Assert.Equal("16", Lnu.Label(Lnu.Rows(0)[1], "Count_back/Count"));
        run.Click("TopMenu/Info");
        Assert.Contains("~", AppRun.Get<Text>("UserInfoScreen/Desc4").text);
        Assert.Contains("[구독중]", AppRun.Get<Text>("UserInfoScreen/Desc5").text);

        // Terms and Help each open a dialog after about a second, which OK closes; together with
        // Link, three URLs must be recorded in this order.
        foreach (string button in new[] { "Terms", "Help" })
        {
            run.Click("UserInfoScreen/" + button);
            run.Wait(1.1f);
            run.Press("ButtonOk");
        }
        run.Click("UserInfoScreen/Link");
        Assert.Equal(new[] { "http://www.pelbelix.com/jalvatix_00/privacy.html", "http://www.pelbelix.com", "http://www.pelbelix.com" }, Application.OpenedUrls);
    }

    [Fact]
    public void EveryLocalDataFileComesBackAfterAFreshOfflineLoad()
    {
        using var run = new AppRun();
        run.SignUp();
        AppData app = run.App;
        // Quotes, a comma, a backslash and Hangul check that the saved files escape and restore
        // text exactly.
        string odd = "폴더 \"A\", \\ 1";
        app.folderData.Add(new MyFolderInfo { idx = "77", name = odd, color = "" });
        app.SaveFolderData();
        app.AddMyListData("1001");
        app.AddMyListData("1002");
        // Adding 1002 twice is expected to leave its viewCount at 1 after reload, while 1001 keeps
        // 0.
        app.AddMyListData("1002");
        app.myListData["1001"].folderIdx = "77";
        app.myListData["1001"].star = 4;
        app.SaveMyListData();
        app.AddNoteData(new NoteInfo { idx = "5", streamIdx = "1003", text = "줄1\n\"인용\"", writeTime = "1700000000", markPos = 75, shareFlag = true });
        app.SaveNoteData();
        app.userData.groupData.AddRange(new[] { "강남 독서모임", odd });
        app.SaveGroupData();
        app.AddStreamLocalData(new StreamLocalInfo { idx = "1004", url = "http://x/a.mp3", localPath = "Data/Media/a.mp3", stopTime = 42, playCount = 3 });
        // An entry with empty url and path is expected to be gone after reload; only 1004 returns.
        app.AddStreamLocalData(new StreamLocalInfo { idx = "9999", url = "", localPath = "", stopTime = 0, playCount = 0 });
        app.AddStreamTimeData("1001", new JSONObject("[[\"1\",65,\"도입, \\\"시작\\\"\",\"#ff0000\"]]"));
        app.SaveStreamTimeData();
        app.saveData.specVersion = 3;
        app.SaveAppData();
        // The votes are kept here to compare after the reload.
        string[] votes = app.saveData.voteData.ToArray();
        Assert.Equal(2, votes.Length);

        // Reset drops the engine, so the data path is set again as AppRun's constructor does. With
        // no network, LoadLocalData can rely only on the files.
        EngineRuntime.Reset();
        Application.dataPath = Application.persistentDataPath = run.DataDir;
        Application.internetReachability = NetworkReachability.NotReachable;
        app = run.App;
        Assert.Empty(app.streamData);
        app.LoadLocalData();

        // All 40 catalogue entries must come back from the saved files.
        Assert.Equal(40, app.streamData.Count);
        Assert.Equal("newbie", app.userData.userId);
        Assert.Equal(3, app.saveData.specVersion);
        Assert.Equal(votes, app.saveData.voteData);
        Assert.Equal("77|" + odd, string.Join("|", app.folderData.Select(f => f.idx + "|" + f.name)));
        Assert.Equal(new[] { "1001:0:77:4", "1002:1::0" }, app.myListData.Values.Select(m => $"{m.idx}:{m.viewCount}:{m.folderIdx}:{m.star}"));
        NoteInfo note = Assert.Single(app.noteData);
        Assert.Equal(("5", "1003", "줄1\n\"인용\"", "1700000000", 75f, true), (note.idx, note.streamIdx, note.text, note.writeTime, note.markPos, note.shareFlag));
        // The lecture's note list entry points at the note's position, 0.
        Assert.Equal(0, app.noteListData["1003"].index);
        Assert.Equal(new[] { "강남 독서모임", odd }, app.userData.groupData);
        StreamLocalInfo local = Assert.Single(app.streamLocalData.Values);
        Assert.Equal(("1004", "http://x/a.mp3", "Data/Media/a.mp3", 42f, 3), (local.idx, local.url, local.localPath, local.stopTime, local.playCount));
        TimeIndexInfo time = Assert.Single(app.streamTimeData["1001"].timeInfo);
        Assert.Equal(("1", 65, "도입, \"시작\"", "#ff0000"), (time.idx, time.time, time.text, time.color));
    }
}
