/*
 * Drives the main scene through its interface with xUnit facts. Each fact starts its own AppRun,
 * signs up, then taps, scrolls, searches and reads labels to check what the tab pages show against
 * run.App's lecture, theme, list and folder data. Some facts also check the JSON files written to
 * the run's data folder. MainUi holds the shared steps: it finds a tab page's content children,
 * reads child Text components by relative path, and wraps taps so each is followed by a 0.6 s
 * wait. The facts share no state, and each disposes its AppRun when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MainUi;

// Acting on MainScene as a user: list items of a tab page, taps that wait out the list's input delay.
static class MainUi
{
    /// <summary>
    /// Returns the direct children of tab N's Content in hierarchy order, so an index matches the
    /// on-screen order. N matches the TopMenu/TabN button and is one more than run.App.tabIndex:
    /// after Tab2 the app reports 1, and after Tab3 it reports 2.
    /// </summary>
    public static List<GameObject> Items(int tab) =>
        AppRun.Find($"MainScene/TabPage {tab}/Content").transform.Cast<Transform>().Select(t => t.gameObject).ToList();
    /// <summary>
    /// Looks the child up by a slash path relative to the cell. A missing child makes
    /// Transform.Find return null, so the fact fails with a NullReferenceException rather than an
    /// assertion message.
    /// </summary>
    public static string Txt(GameObject o, string path) => o.transform.Find(path).GetComponent<Text>().text;
    /// <summary>
    /// Titles can hold rich-text tags such as &lt;b&gt;, so the expected titles below include that
    /// markup.
    /// </summary>
    public static List<string> Titles(int tab) => Items(tab).Select(c => Txt(c, "Title")).ToList();
    /// <summary>
    /// During a search the app appends the terms inside a white color tag, and the search fact
    /// compares that whole string.
    /// </summary>
    public static string Bar => AppRun.Get<Text>("TopTitleBar/Back/Text").text;
    /// <summary>
    /// The ScrollRect is the TabPage object itself; only Content, under it, holds the cells.
    /// </summary>
    public static ScrollRect Scroll(int tab) => AppRun.Get<ScrollRect>($"MainScene/TabPage {tab}");

    // SignUp, then the list's input delay.
    public static void Begin(AppRun run)
    {
        run.SignUp();
        run.Wait(0.6f);
    }
    /// <summary>
    /// Each tap is followed by the same 0.6 s as Begin, so the next tap is not swallowed by the
    /// list's input delay. Further down, plain run.Click is used where the next step waits on a
    /// condition instead.
    /// </summary>
    public static void Tap(AppRun run, GameObject o) { run.Click(o); run.Wait(0.6f); }
    public static void Tap(AppRun run, string path) => Tap(run, AppRun.Find(path));
    /// <summary>
    /// A vertical normalized position of 0 is the bottom of a ScrollRect. The wait lets the page
    /// load its next batch, which the category fact sees as ten more cells per scroll.
    /// </summary>
    public static void ScrollToEnd(AppRun run, int tab) { Scroll(tab).verticalNormalizedPosition = 0; run.Wait(0.6f); }

    /// <summary>
    /// Matches the raw title, markup included. Single throws unless exactly one lecture has that
    /// title, so titles passed here must be unique in streamData.
    /// </summary>
    public static StreamInfo Lecture(AppRun run, string title) => run.App.streamData.Values.Single(s => s.title == title);

    /// <summary>
    /// Opens the find dialog from the top bar, types the comma-separated terms into its Group field
    /// and confirms. As the search fact shows, an empty string leaves the category grid unfiltered.
    /// </summary>
    public static void Search(AppRun run, string terms)
    {
        Tap(run, "TopTitleBar/Menu/Find");
        Assert.Equal("검 색", run.DialogText("Title"));
        run.Type("Group", terms);
        run.Press("ButtonOk");
        run.Wait(0.6f);
    }

    // Taps a lecture cell and waits for the info screen.
    public static void Open(AppRun run, GameObject cell)
    {
        // Waits on the screen becoming active rather than a fixed delay, then settles 0.3 s before
        // any of its buttons are clicked.
        run.Click(cell);
        run.Until(() => AppRun.Find("InfoScreen").activeSelf, 5f, "info screen");
        run.Wait(0.3f);
    }

    public static void CloseInfo(AppRun run)
    {
        run.Click("InfoScreen/Close");
        // Waiting until the screen is inactive lets the next tap land on the list behind it.
        run.Until(() => !AppRun.Find("InfoScreen").activeSelf, 5f, "info closed");
    }
}

public class MainTests
{
    [Fact]
    public void CategoryGridOpensAListPagedByScrollAndBack()
    {
        // Each fact builds its own AppRun and disposes it at the end through the using
        // declaration.
        using var run = new AppRun();
        Begin(run);
        var grid = Items(1);
        Assert.Equal("카테고리 목록", Bar);
        // A fresh account sees three categories with totals 40, 0 and 8. The group category only
        // gains lectures once groups are joined, as the last fact shows with 16.
        Assert.Equal(new[] { "모든 강의", "우리그룹 강의", "새로추가된 강의" }, grid.Select(g => Txt(g, "Text")));
        Assert.Equal(new[] { "40", "0", "8" }, grid.Select(g => Txt(g, "Count_back/Count")));

        Tap(run, grid[0]);
        Assert.Equal("모든 강의", Bar);
        // The all-lectures category first shows the first ten lectures of streamData in its
        // enumeration order, so one page holds ten cells.
        Assert.Equal(run.App.streamData.Values.Take(10).Select(s => s.title), Titles(1));
        Assert.False(AppRun.Find("TopTitleBar/Listup").activeSelf);
        // Three scrolls to the end grow the list to 20, 30 and 40 cells. A fourth scroll at 40 of
        // 40 adds nothing, and the full list then matches every title in streamData order.
        for (int n = 20; n <= 40; n += 10)
        {
            ScrollToEnd(run, 1);
            Assert.Equal(n, Items(1).Count);
        }
        ScrollToEnd(run, 1);
        Assert.Equal(run.App.streamData.Values.Select(s => s.title), Titles(1));

        // Listup returns the scroll to the top, a normalized position of 1. Back then restores the
        // three-cell category grid.
        Tap(run, "TopTitleBar/Listup");
        Assert.Equal(1f, Scroll(1).verticalNormalizedPosition);
        Tap(run, "TopTitleBar/Back");
        Assert.Equal("카테고리 목록", Bar);
        Assert.Equal(3, Items(1).Count);

        // The newest-lectures category holds eight lectures with idx 1033 through 1040. This is
        // checked by mapping each shown title back to its lecture.
        Tap(run, Items(1)[2]);
        Assert.Equal("새로추가된 강의", Bar);
        Assert.Equal(Enumerable.Range(1033, 8).Select(i => i.ToString()), Titles(1).Select(t => Lecture(run, t).idx));
    }

    [Fact]
    public void ThemeGridInRowsOfThreeOpensATheme()
    {
        using var run = new AppRun();
        Begin(run);
        // The theme tab hides the find button, unlike the category tab.
        Tap(run, "TopMenu/Tab2");
        Assert.Equal("테마 목록", Bar);
        Assert.False(AppRun.Find("TopTitleBar/Menu/Find").activeSelf);
        // Themes are laid out three to a row, each row a cell with MenuItem 1 to 3. The second row
        // holds one theme, so its second slot's title is inactive. Every theme shown carries a
        // count of 10.
        var rows = Items(2);
        Assert.Equal(new[] { "경제·경영", "인문·역사", "과학·기술" }, Enumerable.Range(1, 3).Select(i => Txt(rows[0], $"MenuItem {i}/Title")));
        Assert.Equal("자기계발", Txt(rows[1], "MenuItem 1/Title"));
        Assert.Equal("10", Txt(rows[1], "MenuItem 1/Count"));
        Assert.False(rows[1].transform.Find("MenuItem 2/Title").gameObject.activeSelf);
        Assert.All(Enumerable.Range(1, 3), i => Assert.Equal("10", Txt(rows[0], $"MenuItem {i}/Count")));

        // For each of the first three themes, the opened list holds ten lectures whose first
        // category is the theme number counted from 1, while themeData is indexed from 0.
        // Scrolling loads no more. Items(2) is read again after Back because the tab's children
        // are grid rows again, not lecture cells.
        for (int theme = 0; theme < 3; theme++)
        {
            Tap(run, rows[0].transform.Find($"MenuItem {theme + 1}").gameObject);
            Assert.Equal(run.App.themeData[theme].title, Bar);
            Assert.Equal(10, Items(2).Count);
            Assert.All(Titles(2), t => Assert.Equal(theme + 1, Lecture(run, t).category[0]));
            ScrollToEnd(run, 2);
            Assert.Equal(10, Items(2).Count);
            Tap(run, "TopTitleBar/Back");
            rows = Items(2);
        }
    }

    [Fact]
    public void SearchMatchesTitlesOnEachTabAndIsCleared()
    {
        using var run = new AppRun();
        Begin(run);
        // An empty search keeps the plain bar caption and the three-category grid.
        Search(run, "");
        Assert.Equal("카테고리 목록", Bar);
        Assert.Equal(3, Items(1).Count);

        // Comma-separated terms match titles containing any one of them. The three matches replace
        // the category grid on tab 1, and the bar shows the terms in brackets.
        Search(run, "경제,우주");
        Assert.Equal("카테고리 목록<color=white> [ 경제,우주 ]</color>", Bar);
        Assert.Equal(new[] { "<b>경제 기초</b> 1강", "우주의 탄생 1강", "행동 경제학 8강" }, Titles(1));
        // Reopening the find dialog keeps the last terms in its field. Pressing No clears the
        // search and brings back the three-category grid.
        Tap(run, "TopTitleBar/Menu/Find");
        Assert.Equal("경제,우주", run.DialogPart("Group").GetComponent<InputField>().text);
        run.Press("ButtonNo");
        run.Wait(0.6f);
        Assert.Equal(3, Items(1).Count);

        // Inside a category the search filters only that category's list, leaving eight lectures
        // here. Back from the filtered list returns to the grid with no term suffix.
        Tap(run, Items(1)[0]);
        Search(run, "9강,10강");
        Assert.Equal(8, Items(1).Count);
        Tap(run, "TopTitleBar/Back");
        Assert.Equal("카테고리 목록", Bar);

        // A search within the third theme narrows the list to one title. Switching to tab 1 and
        // back shows the theme grid again, so the search does not survive a tab change.
        Tap(run, "TopMenu/Tab2");
        Tap(run, Items(2)[0].transform.Find("MenuItem 3").gameObject);
        Search(run, "1강");
        Assert.Equal(new[] { "우주의 탄생 1강" }, Titles(2));
        Tap(run, "TopMenu/Tab1");
        Tap(run, "TopMenu/Tab2");
        Assert.Equal("테마 목록", Bar);

        // Two lectures of the first theme are added to my list through their info screens, which
        // gives tab 3 two cells.
        Tap(run, Items(2)[0].transform.Find("MenuItem 1").gameObject);
        foreach (var cell in Items(2).Take(2))
        {
            Open(run, cell);
            run.Click("InfoScreen/AddList");
            CloseInfo(run);
        }
        Tap(run, "TopMenu/Tab3");
        Assert.Equal(2, Items(3).Count);
        // The search also applies on the my-list tab, leaving only the one matching entry.
        Search(run, "경제");
        Assert.Equal(new[] { "<b>경제 기초</b> 1강" }, Titles(3));

        // Saving a note from a searched my-list entry moves to the note tab. That tab holds the
        // single new note, and the bar shows the lecture title still followed by the active terms.
        Open(run, Items(3)[0]);
        run.Click("InfoScreen/Note");
        run.Until(() => AppRun.Find("NoteScreen").activeSelf, 5f, "note screen");
        AppRun.Get<InputField>("NoteScreen/Desc").text = "메모";
        run.Click("NoteScreen/Add");
        run.Press("ButtonOk");
        run.Wait(0.6f);
        Assert.Equal("<b>경제 기초</b> 1강<color=white> [ 경제 ]</color>", Bar);
        var note = Assert.Single(Items(4));
        Assert.Equal("메모", Txt(note, "Desc"));

        // Back on tab 3 both entries are listed, so the search did not carry over to this tab.
        Tap(run, "TopMenu/Tab3");
        Assert.Equal(2, Items(3).Count);
    }

    [Fact]
    public void ListTypeSwitchesSmallAndLargeCellsOnAllTabs()
    {
        using var run = new AppRun();
        Begin(run);
        // One lecture is added to my list first so that tab 3 has a cell to check later. All lists
        // start with the small CellItem prefab.
        Tap(run, Items(1)[0]);
        Open(run, Items(1)[1]);
        run.Click("InfoScreen/AddList");
        CloseInfo(run);
        Assert.All(Items(1), c => Assert.Equal("CellItem(Clone)", c.name));
        Tap(run, "TopMenu/Tab2");
        Tap(run, Items(2)[0].transform.Find("MenuItem 2").gameObject);
        Assert.All(Items(2), c => Assert.Equal("CellItem(Clone)", c.name));

        // The List menu button rebuilds the open theme list with the same ten lectures as the
        // large CellItemL prefab. Large cells fetch medium pictures into the data folder's Image
        // directory, which is waited on with a long timeout.
        Tap(run, "TopTitleBar/Menu/List");
        Assert.Equal(10, Items(2).Count);
        Assert.All(Items(2), c => Assert.Equal("CellItemL(Clone)", c.name));
        run.Until(() => File.Exists(run.DataFile("Image/theme2_m.png")), 60f, "medium picture");
        // The switch applies everywhere: the newest-lectures list on tab 1 and the single my-list
        // cell also use the large prefab.
        Tap(run, "TopMenu/Tab1");
        Tap(run, Items(1)[2]);
        Assert.All(Items(1), c => Assert.Equal("CellItemL(Clone)", c.name));
        Tap(run, "TopMenu/Tab3");
        Assert.Equal("CellItemL(Clone)", Assert.Single(Items(3)).name);

        // A second List tap switches back to small cells, again on every tab, including a theme
        // list opened afterwards.
        Tap(run, "TopTitleBar/Menu/List");
        Assert.Equal("CellItem(Clone)", Assert.Single(Items(3)).name);
        Tap(run, "TopMenu/Tab2");
        Tap(run, Items(2)[1].transform.Find("MenuItem 1").gameObject);
        Assert.All(Items(2), c => Assert.Equal("CellItem(Clone)", c.name));
    }

    [Fact]
    public void InfoScreenShowsALectureAndEditsMyListFoldersAndStars()
    {
        using var run = new AppRun();
        Begin(run);
        // Shows lecture 1001's info screen: its title, a description equal to its content, and an
        // author and time line. The star panel stays hidden while the lecture is not in my list.
        Tap(run, Items(1)[0]);
        Open(run, Items(1)[0]);
        var lecture = run.App.streamData["1001"];
        Assert.Equal("<b>경제 기초</b> 1강", AppRun.Get<Text>("InfoScreen/Title").text);
        Assert.Equal(lecture.content, AppRun.Get<Text>("InfoScreen/Desc").text);
        Assert.StartsWith("추천 강의\n경제 기초의 핵심을 쉽게", lecture.content);
        Assert.Equal("[ 김민수 ] 2026-01-01 0:02", AppRun.Get<Text>("InfoScreen/StreamInfo").text);
        Assert.False(AppRun.Find("InfoScreen/Star").activeSelf);
        // The large picture is downloaded into Image under the data folder and must match, byte
        // for byte, the server's file, found four directories above the test binaries.
        string picture = run.DataFile("Image/theme1_l.png");
        run.Until(() => File.Exists(picture), 60f, "picture downloaded");
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/LectureServer/Data/lecimg/theme1_l.png")), File.ReadAllBytes(picture));
        Assert.NotNull(AppRun.Get<Image>("InfoScreen/Picture").sprite);

        // Adding to my list updates myListData and list_data.json at once and switches the button
        // to its remove label. The folder button is hidden until then.
        Assert.False(AppRun.Find("InfoScreen/Folder").activeSelf);
        run.Click("InfoScreen/AddList");
        Assert.True(run.App.myListData.ContainsKey("1001"));
        Assert.Contains("1001", File.ReadAllText(run.DataFile("list_data.json")));
        Assert.Equal("목록삭제", AppRun.Get<Text>("InfoScreen/AddList/Text").text);

        // The folder dialog's Ok opens a name prompt after the 1 s wait. Confirming it with an
        // empty Group field creates no folder.
        run.Click("InfoScreen/Folder");
        Assert.Equal("폴 더 선 택", run.DialogText("Title"));
        run.Press("ButtonOk");
        run.Wait(1f);
        run.Type("Group", "");
        run.Press("ButtonOk");
        Assert.Empty(run.App.folderData);
        // Two folders are created in turn. Thread.Sleep lets a full second of real time pass
        // between the two creations.
        foreach (string name in new[] { "공부", "취미" })
        {
            if (name == "취미") System.Threading.Thread.Sleep(1000);
            run.Click("InfoScreen/Folder");
            run.Press("ButtonOk");
            run.Wait(1f);
            run.Type("Group", name);
            run.Press("ButtonOk");
        }
        // Folders keep their creation order and are saved to folder_data.json. The lecture ends up
        // in the folder created last.
        Assert.Equal(new[] { "공부", "취미" }, run.App.folderData.Select(f => f.name));
        Assert.Contains("취미", File.ReadAllText(run.DataFile("folder_data.json")));
        Assert.Equal(run.App.folderData[1].idx, run.App.myListData["1001"].folderIdx);
        // The folder dialog lists folders in order and tints the current one white at alpha 55.
        // Pressing the first row moves the lecture into it.
        run.Click("InfoScreen/Folder");
        var rows = run.DialogPart("ListBack/Content").transform.Cast<Transform>().ToList();
        Assert.Equal(new[] { "공부", "취미" }, rows.Select(r => r.GetComponentInChildren<Text>().text));
        Assert.Equal(new Color32(255, 255, 255, 55), (Color32)rows[1].GetComponent<Image>().color);
        run.Press("ListBack/Content/" + rows[0].name);
        Assert.Equal(run.App.folderData[0].idx, run.App.myListData["1001"].folderIdx);
        CloseInfo(run);

        // The cached picture's write time is set to a fixed past value. Reopening leaves that time
        // unchanged and still shows the picture, so the cached file is reused rather than fetched
        // again.
        File.SetLastWriteTimeUtc(picture, new DateTime(2020, 1, 1));
        Open(run, Items(1)[0]);
        run.Wait(1f);
        Assert.Equal(new DateTime(2020, 1, 1), File.GetLastWriteTimeUtc(picture));
        Assert.NotNull(AppRun.Get<Image>("InfoScreen/Picture").sprite);
        CloseInfo(run);

        // A picture the server lacks is not cached.
        string map = Application.HostMap[StartKit.Host];
        // StartKit.OwnServer redirects StartKit.Host while its scope lasts. The saved host-map
        // entry is written back afterwards so later steps reach the usual server.
        using (StartKit.OwnServer(run, out _))
        {
            Open(run, Items(1)[1]);
            run.Wait(1f);
            Assert.False(File.Exists(run.DataFile("Image/theme2_l.png")));
            CloseInfo(run);
        }
        Application.HostMap[StartKit.Host] = map;

        // On tab 3 the first child is the folder header showing the folder's name, and the lecture
        // cell is found by its prefab name.
        Tap(run, "TopMenu/Tab3");
        Assert.Equal("공부", Txt(Items(3)[0], "Edit/Text"));
        var cell = Items(3).Single(c => c.name == "CellItem(Clone)");
        Open(run, cell);
        // Inside my list the star panel is shown. Tapping the third star sets the rating to 3 and
        // saves it to list_data.json. The list cell's five stars then read as alpha 255 three
        // times and alpha 80 twice.
        Assert.True(AppRun.Find("InfoScreen/Star").activeSelf);
        run.Click("InfoScreen/Star/Star3");
        Assert.Equal(3, run.App.myListData["1001"].star);
        Assert.Contains(",3]", File.ReadAllText(run.DataFile("list_data.json")));
        run.Wait(0.6f);
        var stars = Items(3).Single(c => c.name == "CellItem(Clone)").transform.Find("Picture/StarSet");
        Assert.Equal(new byte[] { 255, 255, 255, 80, 80 }, stars.Cast<Transform>().Select(s => ((Color32)s.GetComponent<Image>().color).a));
        // After a restart, tapping the saved rating clears it on screen too.
        CloseInfo(run);
        Lec.Restart(run);
        Tap(run, "TopMenu/Tab3");
        Open(run, Items(3).Single(c => c.name == "CellItem(Clone)"));
        // Tapping the star equal to the saved rating resets it to 0 and dims all stars to alpha
        // 80.
        run.Click("InfoScreen/Star/Star3");
        Assert.Equal(0, run.App.myListData["1001"].star);
        Assert.All(AppRun.Find("InfoScreen/Star").transform.Cast<Transform>(), s => Assert.Equal(80, ((Color32)s.GetComponent<Image>().color).a));

        // Removing from my list asks for confirmation, then empties myListData and drops the cell
        // from tab 3. It also restores the add label and hides the stars.
        run.Click("InfoScreen/AddList");
        Assert.Equal("내목록 삭제", run.DialogText("Title"));
        run.Press("ButtonOk");
        Assert.Empty(run.App.myListData);
        Assert.DoesNotContain(Items(3), c => c.name == "CellItem(Clone)");
        Assert.Equal("목록추가", AppRun.Get<Text>("InfoScreen/AddList/Text").text);
        Assert.False(AppRun.Find("InfoScreen/Star").activeSelf);

        // The note button still opens the note screen for a lecture no longer in my list, and the
        // app stays on tab index 2.
        run.Click("InfoScreen/Note");
        run.Until(() => AppRun.Find("NoteScreen").activeSelf, 5f, "note screen");
        Assert.Equal(2, run.App.tabIndex);
        Assert.Equal("<b>경제 기초</b> 1강", AppRun.Get<Text>("NoteScreen/Title").text);
    }

    [Fact]
    public void OurGroupCategoryListsLecturesOfTheUsersGroups()
    {
        using var run = new AppRun();
        Begin(run);
        // Two groups are joined on the user info screen. Each is added through the last child of
        // GroupBack, which opens a name prompt.
        run.Click("TopMenu/Info");
        foreach (string group in new[] { "강남 독서모임", "부산 스터디" })
        {
            run.Click(AppRun.Find("UserInfoScreen/GroupBack").transform.Cast<Transform>().Last().gameObject);
            run.Type("Group", group);
            run.Press("ButtonOk");
        }
        run.Click("UserInfoScreen/Close");
        run.Wait(0.6f);

        // The our-group category lists only lectures of the joined groups. The first ten idx
        // values are shown, and sixteen cells appear after one scroll.
        Tap(run, Items(1)[1]);
        Assert.Equal("우리그룹 강의", Bar);
        var idxs = Titles(1).Select(t => Lecture(run, t).idx).ToList();
        Assert.Equal(new[] { "1001", "1003", "1006", "1008", "1011", "1013", "1016", "1018", "1021", "1023" }, idxs);
        ScrollToEnd(run, 1);
        Assert.Equal(16, Items(1).Count);

        // Refresh, once confirmed, goes back through StartScene into a new MainScene. The category
        // grid's count for groups then reads 16 instead of the earlier 0.
        run.Click("TopMenu/Info");
        run.Click("UserInfoScreen/Refresh");
        run.Press("ButtonOk");
        run.Until(() => AppRun.Find("Login") != null, 10f, "StartScene");
        run.Until(() => AppRun.Find("MainScene") != null, 60f, "MainScene");
        run.Wait(0.6f);
        Assert.Equal("16", Txt(Items(1)[1], "Count_back/Count"));
    }
}
