/*
 * Runs the main list screen with four tab pages: category lists, theme lists, the user's own list
 * grouped in folders, and lecture notes. Start loads the cell prefabs. StartReady then wires the
 * player, saved data, scroll listeners and overlay canvases, and calls ShowList. Almost every
 * action changes app.tabIndex and that tab's entry in app.listData (category, listPage, isListed),
 * then calls ShowList. When the tab is stale, ShowList rebuilds it through ClearListBack and the
 * Create* builders, then runs RefreshList and SetActionReady. Dialogs, overlay screens and the
 * player report back through callbacks that edit app data, save it and rebuild the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// The public GameObjects are not assigned anywhere in this class. SetPageSize resizes the
/// RectTransform this component sits on.
/// </summary>
public class MainScene : MonoBehaviour {

    /// <summary>
    /// Matches the four "TabPage n" children found in StartReady and the four topMenu images. Loops
    /// over both of them run up to this count.
    /// </summary>
    private static int tabPageMax = 4;        // tab count
    /// <summary>
    /// Page size for the category and theme lecture lists. It also limits how many cells one build
    /// of the my-list or note lists creates.
    /// </summary>
    private static int tabItemMax = 10;      // tab list item count per page
    /// <summary>
    /// Alpha 55 gives a translucent background. It replaces the alternating row colour on cells
    /// that matched a search.
    /// </summary>
    private static Color32 SearchBgColor = new Color32(45, 65, 150, 55);

    /// <summary>
    /// Shared application data. Every tab's list state lives in app.listData, indexed by tab.
    /// </summary>
    private AppData app;                              // application infomations
    private Player player;                            // stream play data

    public GameObject[] topMenu;                      // top menu fix
    public GameObject localModeIcon;                  // local mode icon
    public GameObject topTitleBar;                    // tab name and actions
    public GameObject infoScreen;
    public GameObject userInfoScreen;
    public GameObject noteScreen;

    public GameObject dialogUI;
    /// <summary>
    /// Filled in StartReady, one page per tab index.
    /// </summary>
    private GameObject[] tabPage;                     // 4 tab pages - list content

    /// <summary>
    /// Content object of the active tab's ScrollRect. Every Create* builder parents its object
    /// under it, so RefreshTopMenu must set it before anything is built.
    /// </summary>
    private GameObject listBack;                      // list back object
    private GameObject categoryBar;                   // category bar item
    private GameObject categoryItem;                  // category cell item
    private GameObject noteCategory;                  // noteCategory
    private GameObject noteItem;                      // note item
    private GameObject cellItem;                      // list cell item
    private GameObject cellItemL;                     // list cell item large
    private GameObject themeItem;                     // theme cell item
    private Button btnListTop;                        // top scroll button

    /// <summary>
    /// Note group whose notes the note tab lists when its category is 0 or above. It also supplies
    /// the lecture title shown in the header.
    /// </summary>
    private NoteListInfo showNoteList;
    /// <summary>
    /// Note whose marker position is played once the my-list tab is rebuilt. A null value opens the
    /// lecture without seeking.
    /// </summary>
    private NoteInfo noteData;

    /// <summary>
    /// Each entry is one comma-separated search term. A title matches when it contains any one of
    /// them.
    /// </summary>
    private List<string> findText;                    // 검색어
    /// <summary>
    /// Keys into app.streamData for every lecture that matches the current category and search.
    /// Each rebuild refills it, and ShowStreamList shows tabItemMax of them per page.
    /// </summary>
    private List<string> streamIdxs;                  // 표시 스트림 아이템들 정보
    /// <summary>
    /// The query exactly as typed, handed back to the search dialog the next time it opens.
    /// </summary>
    private string findTextOrg;

    private Vector2 lastScreenSize;
    /// <summary>
    /// Time of the last Escape that was acted on. Presses within keyDelayMax seconds of it are
    /// ignored, so a held key does not fire every frame.
    /// </summary>
    private float keyDelay;
    private float keyDelayMax = 0.5f;
    private int itemHeight;
    /// <summary>
    /// False builds cells from CellItem with in-cell stars. True builds them from CellItemL with
    /// in-list stars.
    /// </summary>
    private bool listType = false;
    /// <summary>
    /// Taps on list buttons are ignored while this is false. It is false during a rebuild and for
    /// half a second after it.
    /// </summary>
    private bool isActionReady = false;
    /// <summary>
    /// Update does nothing until the first SetActionReady has run.
    /// </summary>
    private bool isUpdateReady = false;

    /// <summary>
    /// Idx of a lecture to open on the my-list tab once SetActionReady runs. It is cleared after
    /// one try.
    /// </summary>
    private string playReadyIdx;

    /// <summary>
    /// CategoryTitle, CategoryCount, CategoryIcon, CategoryLive and CategoryColor are parallel
    /// arrays indexed by category 0 to 5. Category 0 matches every lecture, category 1 matches the
    /// user's groups, and categories 2 to 5 read the stream flags 0 to 3.
    /// </summary>
    private string[] CategoryTitle = {
        "모든 강의",
        "우리그룹 강의",
        "추천 강의",
        "베스트 강의",
        "인기 강의",
        "새로추가된 강의"
    };

    /// <summary>
    /// Filled by RefreshCategoryCount and shown on the category tiles.
    /// </summary>
    private int[] CategoryCount = new int[6];

    /// <summary>
    /// Digit appended to "Icon_theme/00". For example, category 5 loads "Icon_theme/002".
    /// </summary>
    private int[] CategoryIcon = {
        0,
        1,
        0,
        0,
        0,
        2
    };

    /// <summary>
    /// Only categories with a nonzero entry get a tile in the category grid. Here that is
    /// categories 0, 1 and 5, so three tiles.
    /// </summary>
    private int[] CategoryLive = {
        1,
        1,
        0,
        0,
        0,
        1
    };

    /// <summary>
    /// Rows alternate by cellId parity: even cellIds use itemColor1 and odd ones use itemColor2.
    /// </summary>
    private Color32 itemColor1 = new Color32(40, 40, 40, 255);
    private Color32 itemColor2 = new Color32(48, 48, 48, 255);

    private Color32[] CategoryColor = {
        new Color32(229, 250, 255, 255),    //bg0
        new Color32(234, 242, 255, 255),    //bg1
        new Color32(185, 206,  41, 255),    //bg2
        new Color32(106, 199, 214, 255),    //bg3
        new Color32( 93, 191, 148, 255),    //bg4
        new Color32(247, 234, 255, 255)     //bg5
    };

    private Color32[] ThemeColor = new Color32[] {
        new Color32(93, 191, 148, 255),
        new Color32(185, 206, 41, 255),
        new Color32(245, 155, 66, 255),
        new Color32(163, 147, 221, 255),
        new Color32(217, 168, 109, 255),
        new Color32(106, 199, 214, 255),
        new Color32(232, 117, 116, 255),
        new Color32(252, 189, 60, 255)
    };

    /// <summary>
    /// Resets the local state and loads the prefabs. Work that needs the player, the saved data or
    /// the child pages waits until StartReady.
    /// </summary>
    private void Start() {

        app = Singleton<AppData>.Instance;
        player = Singleton<Player>.Instance;

        app.tabIndex = 0;
        tabPage = new GameObject[tabPageMax];
        this.listType = false;
        this.isActionReady = false;
        this.isUpdateReady = false;
        // -1 means no pending request. Update polls this value.
        app.changeTab = -1;
        
        streamIdxs = new List<string>();
        findText = new List<string>();
        findTextOrg = string.Empty;

        // Resources.Load returns null for a missing path, and the Create* builders instantiate
        // these prefabs without checking.
        categoryBar = Resources.Load("PreFabs/CategoryBar", typeof(GameObject)) as GameObject;
        categoryItem = Resources.Load("PreFabs/CategoryItem", typeof(GameObject)) as GameObject;
        noteCategory = Resources.Load("PreFabs/NoteCategory", typeof(GameObject)) as GameObject;
        noteItem = Resources.Load("PreFabs/NoteItem", typeof(GameObject)) as GameObject;
        cellItem = Resources.Load("PreFabs/CellItem", typeof(GameObject)) as GameObject;
        cellItemL = Resources.Load("PreFabs/CellItemL", typeof(GameObject)) as GameObject;
        themeItem = Resources.Load("PreFabs/ThemeItem", typeof(GameObject)) as GameObject;

        StartCoroutine(StartReady());
    }

    private IEnumerator StartReady() {

        // The rest of the setup resumes at the end of the first frame.
        yield return new WaitForEndOfFrame();

        // Registers PlayerRefreshCallback, which receives the player's start, end and marker
        // events.
        player.Init(PlayerRefreshCallback);

        app.LoadLocalData();

        // Every tab starts stale, on its grid (category -1) and on page 0, so the first ShowList
        // builds it.
        for (int a=0;a < tabPageMax; a++) {
            // Copy of the loop variable, so each listener keeps its own tab number. Capturing a
            // directly would give every listener the final value 4.
            int tab = a;
            app.listData[a].isListed = false;
            app.listData[a].category = -1;
            app.listData[a].listPage = 0;
            tabPage[a] = transform.Find("TabPage " + (a + 1)).gameObject;
            tabPage[a].transform.GetComponent<ScrollRect>().onValueChanged.AddListener((value) => { OnScrollValueChanged(tab, value); });
        }

        // The local-mode icon is shown only while the user is not logged in.
        localModeIcon.SetActive(!app.isLoginOn);

        // Dialog Parent
        dialogUI.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        // Each overlay canvas is switched to ScreenSpaceOverlay and centred. The info, user-info
        // and note screens start hidden.
        dialogUI.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);

        // Info Parent
        infoScreen.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        infoScreen.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        infoScreen.SetActive(false);

        // User Info Parent
        userInfoScreen.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        userInfoScreen.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        userInfoScreen.SetActive(false);

        // Note Parent
        noteScreen.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        noteScreen.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        noteScreen.SetActive(false);

        // set height
        lastScreenSize = new Vector2(800, 1500);
        float itemY = cellItem.GetComponent<RectTransform>().sizeDelta.y + 3;
        // Number of cell rows that fit in the list, rounded to nearest. For example, an offset of
        // 977 with a 120-unit cell gives itemY 123, and 977 / 123 + 0.5 gives 8. Here the value is
        // only logged.
        this.itemHeight = (int)(GetScreenOffset() / itemY + 0.5f);

        // dialog
        DialogManager dialog = Singleton<DialogManager>.Instance;
        // Dialogs are created under dialogUI, which is why it was set to screen overlay above.
        dialog.SetParent(dialogUI);

        UserInfoScreen infoScr = (UserInfoScreen)userInfoScreen.GetComponent("UserInfoScreen");
        infoScr.Init();

        Debug.LogFormat("--============> MainScene Start : {0} / {1} => {2}", GetScreenOffset(), itemY, itemHeight);

        // Counts must exist before the first category tiles are built, because CreateNewCategory
        // prints CategoryCount.
        RefreshCategoryCount();
        ShowList();
    }

    private void Update() {

        // isUpdateReady is set at the end of the first SetActionReady.
        if (!isUpdateReady) {
            return;
        }

        // mark rotate
        if (player.playData != null && player.playData.mark != null) {
            if (player.isPlaying && !player.isPause) {
                // Spins the playing lecture's mark by -10 degrees about Z every frame while
                // playing. When paused or stopped, the mark is set back to 0 degrees.
                player.playData.mark.GetComponent<RectTransform>().Rotate(new Vector3(0, 0, -10));
            } else {
                player.playData.mark.GetComponent<RectTransform>().eulerAngles = new Vector3(0, 0, 0);
            }
        }

        // Escape closes the topmost layer first: an open dialog, then the info screen, then user
        // info, then the note screen. Only when none of these is open does it act as back. Unity
        // reports the Android back key as Escape.
        if (Input.GetKey(KeyCode.Escape) && Time.time - keyDelay > keyDelayMax) {
            keyDelay = Time.time;

            if (Singleton<DialogManager>.Instance.dialogBack != null) {
                Singleton<DialogManager>.Instance.DialogCancelCallback();
            } else if (infoScreen.activeSelf) {
                infoScreen.SetActive(false);
            } else if (userInfoScreen.activeSelf) {
                userInfoScreen.SetActive(false);
            } else if (noteScreen.activeSelf) {
                noteScreen.SetActive(false);
            } else {
                // Passes true as deviceBtn, so on a grid this asks to exit the app instead of
                // going back.
                OnBackButton(true);
            }
        } else if (app.changeTab >= 0) {
            // One-shot request, cleared before acting so the user info screen opens only once.
            app.changeTab = -1;
            SelectTab((int)AppData.TabType.InfoPage);
        }
    }

    // 리스트 화면 갱신
    private void ShowListWithRefresh() {
        // Forces the current tab to rebuild on the next ShowList, regardless of its state.
        app.listData[app.tabIndex].isListed = false;
        ShowList();
    }

    // 강의 리스트를 보인다.
    private void ShowListWithRefreshAll() {

        // Marks every listData entry stale, not only the four tab pages. Each tab page also goes
        // back to page 0 and scroll top. Used when the cell prefab changes, since existing cells
        // were built from the other prefab.
        for (int a = 0; a < app.listData.Count; a++) {
            app.listData[a].isListed = false;
        }

        for (int a = 0; a < tabPageMax; a++) {
            app.listData[a].listPage = 0;
            tabPage[a].transform.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        }

        ShowList();
    }

    // 강의 리스트를 보인다.
    private void ShowList() {

        // Taps are blocked from here until SetActionReady finishes. RefreshTopMenu also picks
        // listBack, which the builders below parent into.
        isActionReady = false;
        RefreshTopMenu();

        for (int a = 0; a < tabPage.Length; a++) {
            // Inactive pages are moved 900 units to the side and disabled. Only the active page is
            // shown and sends scroll events.
            tabPage[a].GetComponent<RectTransform>().anchoredPosition = app.tabIndex == a ? new Vector2(0, 0) : new Vector2(900, 0);
            tabPage[a].SetActive(app.tabIndex == a);
        }

        int categoryIndex = app.listData[app.tabIndex].category;
        Debug.LogFormat("====> ShowList {0} : {1}, {2} - {3}", app.tabIndex, categoryIndex, findText.Count, app.listData[app.tabIndex].isListed);
        // When the tab is still listed, only the marks and colours are updated by RefreshList
        // below.
        if (!app.listData[app.tabIndex].isListed) {
            // Clearing comes before any Create* call. ClearListBack also marks the tab as listed.
            ClearListBack();

            int listIndex = -1;
            switch (app.tabIndex) {
                case 0:
                    if (categoryIndex < 0) {
                        // Searching on the category grid shows one flat list of matches drawn from
                        // every lecture.
                        if (findText.Count > 0) {
                            foreach (KeyValuePair<string, StreamInfo> single in app.streamData) {
                                if ((CheckFindText(single.Value.title))) {
                                    streamIdxs.Add(single.Key);
                                    app.streamData[single.Key].isShow = true;
                                    app.streamData[single.Key].isSearch = true;
                                }
                            }

                            ShowStreamList();
                        } else {
                            // Without a search, the grid shows one tile per category whose
                            // CategoryLive entry is nonzero.
                            for (int a = 0; a < CategoryTitle.Length; a++) {
                                if (CategoryLive[a] == 0) {
                                    continue;
                                }

                                ListCategoryInfo newData = CreateNewCategory(a);
                                app.listData[app.tabIndex].categoryList.Add(newData);
                            }
                        }
                    } else {
                        if (findText.Count > 0) {
                            foreach (KeyValuePair<string, StreamInfo> single in app.streamData) {
                                // Category 0 takes every lecture. Any other category is tested
                                // with CheckStreamFlag(category - 1). For example, category 1
                                // tests group membership and category 3 reads flags[1].
                                if (categoryIndex == 0 || CheckStreamFlag(single.Value, categoryIndex - 1)) {
                                    if ((CheckFindText(single.Value.title))) {
                                        streamIdxs.Add(single.Key);
                                        app.streamData[single.Key].isShow = true;
                                        app.streamData[single.Key].isSearch = true;
                                    }
                                }
                            }
                        } else {
                            foreach (KeyValuePair<string, StreamInfo> single in app.streamData) {
                                if (categoryIndex == 0 || CheckStreamFlag(single.Value, categoryIndex - 1)) {
                                    // ClearListBack has just reset every isShow to false, so this
                                    // adds each matching key once.
                                    if (!app.streamData[single.Key].isShow) {
                                        streamIdxs.Add(single.Key);
                                        app.streamData[single.Key].isShow = true;
                                        app.streamData[single.Key].isSearch = false;
                                    }
                                }
                            }
                        }

                        ShowStreamList();
                    }
                    break;

                case 1:
                    if (categoryIndex < 0) {
                        // Each theme row starts at a multiple of 3. CreateNewThemeItem fills
                        // columns a, a+1 and a+2, and hides the columns past the last theme.
                        for (int a = 0; a <  app.themeData.Count + 3; a += 3) {
                            ListThemeInfo newData = CreateNewThemeItem(a);
                            app.listData[app.tabIndex].themeList.Add(newData);
                        }
                    } else {
                        if (findText.Count > 0) {
                            foreach (KeyValuePair<string, StreamInfo> single in app.streamData) {
                                // On the theme tab, the category index is the index into
                                // app.themeData.
                                if (CheckStreamTheme(single.Value, categoryIndex)) {
                                    if ((CheckFindText(single.Value.title))) {
                                        streamIdxs.Add(single.Key);
                                        app.streamData[single.Key].isShow = true;
                                        app.streamData[single.Key].isSearch = true;
                                    }
                                }
                            }
                        } else {
                            foreach (KeyValuePair<string, StreamInfo> single in app.streamData) {
                                if (CheckStreamTheme(single.Value, categoryIndex)) {
                                    if (!app.streamData[single.Key].isShow) {
                                        streamIdxs.Add(single.Key);
                                        app.streamData[single.Key].isShow = true;
                                        app.streamData[single.Key].isSearch = false;
                                    }
                                }
                            }
                        }

                        ShowStreamList();
                    }
                    break;

                case (int)AppData.TabType.Mylist:
                    // listIndex counts the cells built and becomes each cell's cellId.
                    listIndex = 0;
                    if (findText.Count > 0) {
                        // A search shows up to tabItemMax matches as a flat list with no folders.
                        // Category -1 keeps RefreshList from hiding any of them.
                        foreach (KeyValuePair<string, MyListInfo> single in app.myListData) {
                            StreamInfo streamData = app.streamData[single.Key];
                            if ((CheckFindText(streamData.title))) {
                                ListCellInfo newData = CreateNewItem(streamData, listIndex, true);
                                newData.category = -1;
                                newData.star.SetActive(true);
                                StarCounter starScr1 = (StarCounter)newData.star.GetComponent("StarCounter");
                                starScr1.SetStarCount(single.Value.star);
                                starScr1.SetStarType(listType ? StarCounter.StarType.InList : StarCounter.StarType.InCell);
                                app.listData[app.tabIndex].cellList.Add(newData);
                                app.myListData[single.Key].isShow = true;
                                if (++listIndex >= tabItemMax) {
                                    break;
                                }
                            }
                        }
                    } else {
                        // One pass per folder, plus a final pass with folderIndex -1 that takes
                        // every item not yet placed, such as one whose folderIdx names no folder.
                        // Each folder's title bar is added before its items, so categoryList[i] is
                        // folder i's bar; RefreshList relies on this through item.category.
                        for (int a = 0; a < app.folderData.Count + 1; a++) {
                            int folderIndex = a < app.folderData.Count ? a : -1;
                            if (folderIndex >= 0) {
                                ListCategoryInfo newFolder = CreateNewTitleBar(folderIndex);
                                app.listData[app.tabIndex].categoryList.Add(newFolder);
                            }
                            foreach (KeyValuePair<string, MyListInfo> single in app.myListData) {
                                // isShow keeps each item in the first pass that matches it. The
                                // listIndex check stops later passes once the list is full,
                                // because the break below only leaves the inner loop.
                                if (!app.myListData[single.Key].isShow && listIndex < tabItemMax) {
                                    if ((folderIndex >= 0 && app.folderData[folderIndex].idx == single.Value.folderIdx) || folderIndex < 0) {
                                        StreamInfo streamData = app.streamData[single.Key];
                                        ListCellInfo newData = CreateNewItem(streamData, listIndex, false);
                                        // The folder index lets RefreshList hide this cell when
                                        // its folder bar is collapsed.
                                        newData.category = folderIndex;
                                        newData.star.SetActive(true);
                                        StarCounter starScr1 = (StarCounter)newData.star.GetComponent("StarCounter");
                                        starScr1.SetStarCount(single.Value.star);
                                        starScr1.SetStarType(listType ? StarCounter.StarType.InList : StarCounter.StarType.InCell);
                                        app.listData[app.tabIndex].cellList.Add(newData);
                                        app.myListData[single.Key].isShow = true;
                                        if (++listIndex >= tabItemMax) {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                case (int)AppData.TabType.Note:
                    listIndex = 0;
                    if (categoryIndex < 0) {
                        // Counts notes per lecture before the rows show those counts.
                        RefreshNoteCount();
                        foreach (KeyValuePair<string, NoteListInfo> single in app.noteListData) {
                            ListCategoryInfo newData = CreateNewNoteCategory(single.Value, listIndex);
                            app.listData[app.tabIndex].categoryList.Add(newData);
                            listIndex++;
                        }
                    } else {
                        // Search matches are added first with the search colour. The loop below
                        // then adds the lecture's remaining notes not yet shown, continuing from
                        // the same listIndex.
                        if (findText.Count > 0) {
                            for (int a = 0; a < app.noteData.Count; a++) {
                                NoteInfo noteData = app.noteData[a];
                                StreamInfo streamData = app.streamData[noteData.streamIdx];

                                if (CheckNoteType(showNoteList.streamIdx, a) && CheckFindText(streamData.title)) {
                                    ListCellInfo newData = CreateNewNoteItem(noteData, listIndex, true);
                                    newData.category = categoryIndex;
                                    app.listData[app.tabIndex].cellList.Add(newData);
                                    app.noteData[a].isShow = true;
                                    if (++listIndex >= tabItemMax) {
                                        break;
                                    }
                                }
                            }
                        }

                        Debug.LogFormat("--> app.noteData.Count : {0}", app.noteData.Count);
                        for (int a = 0; a < app.noteData.Count; a++) {
                            NoteInfo noteData = app.noteData[a];
                            StreamInfo streamData = app.streamData[noteData.streamIdx];

                            Debug.LogFormat(" --> note item {0} : {1} / {2}", a, noteData.streamIdx, showNoteList.streamIdx);
                            if (CheckNoteType(showNoteList.streamIdx, a) && !noteData.isShow) {
                                ListCellInfo newData = CreateNewNoteItem(noteData, listIndex, false);
                                newData.category = categoryIndex;
                                app.listData[app.tabIndex].cellList.Add(newData);
                                app.noteData[a].isShow = true;
                                Debug.LogFormat("    --> show note cell {0} : {1}", a, noteData.streamIdx);
                                if (++listIndex >= tabItemMax) {
                                    break;
                                }
                            }
                        }
                    }
                    break;
            }

            // When the rebuilt list is the one the player is playing from, the player's lecture is
            // found in the new cells by idx. The player then gets the new cell list. If the
            // lecture is not found, player.playIndex is kept.
            if (categoryIndex >= 0 && player.playData != null && player.playTab == app.tabIndex && player.playCategory == categoryIndex) {
                int newIndex = player.playIndex;
                for (int a = 0; a < app.listData[app.tabIndex].cellList.Count; a++) {
                    if (app.listData[app.tabIndex].cellList[a].idx == player.playIdx) {
                        newIndex = a;
                        break;
                    }
                }
                player.SetPlayData(newIndex, app.listData[app.tabIndex].cellList);
            }
        }

        // Runs whether or not the list was rebuilt, so marks, folder visibility and highlight
        // always match the player.
        RefreshList();
        StartCoroutine(SetActionReady());
    }

    // 리스트 활성화 설정
    private IEnumerator SetActionReady() {
        // Waits half a second after a rebuild before taps and the queued lecture open are handled.
        yield return new WaitForSeconds(0.5f);

        if (!string.IsNullOrEmpty(playReadyIdx)) {
            // SelectNoteCategory and PlayNoteItem switch to the my-list tab before setting
            // playReadyIdx.
            for (int a = 0; a < app.listData[(int)AppData.TabType.Mylist].cellList.Count; a++) {
                if (app.listData[(int)AppData.TabType.Mylist].cellList[a].idx == playReadyIdx) {
                    InfoScreen comp = ShowInfoScreen(app.listData[(int)AppData.TabType.Mylist].cellList[a]);
                    // PlayStream runs only when PlayNoteItem set a note. SelectNoteCategory clears
                    // noteData, so that path just opens the lecture. If no my-list cell has the
                    // idx, nothing opens, but playReadyIdx is still cleared.
                    if (noteData != null && comp) {
                        comp.PlayStream(noteData.markPos);
                    }
                    break;
                }
            }

            playReadyIdx = string.Empty;
        }

        // isUpdateReady is never set back to false, so Update keeps running after the first list.
        isActionReady = true;
        isUpdateReady = true;
    }

    // 리진 리스트 표시
    private void ShowStreamList() {

        // Shows one page-sized slice of streamIdxs. For example, page 2 covers indices 20 to 29
        // and stops early at the end of the list.
        int startIndex = app.listData[app.tabIndex].listPage * tabItemMax;
        int endIndex = startIndex + tabItemMax;
        for (int a = startIndex; a < endIndex; a++) {
            if (a >= streamIdxs.Count) {
                break;
            }

            StreamInfo streamData = app.streamData[streamIdxs[a]];
            // cellId is the absolute index, so row colours keep alternating across appended pages.
            ListCellInfo newData = CreateNewItem(streamData, a, streamData.isSearch);
            newData.category = app.listData[app.tabIndex].category;
            app.listData[app.tabIndex].cellList.Add(newData);
            app.streamData[streamIdxs[a]].isShow = true;
        }
    }

    // scroll 위치 변경
    private void OnScrollValueChanged(int tab, Vector2 value) {

        // The tab argument is not read. The current tab's state is used.
        if (app.listData[app.tabIndex].cellList.Count < 1) {
            return;
        }

        // verticalNormalizedPosition runs from 1 at the top to 0 at the bottom, so this fires when
        // the list is scrolled to the end.
        if (value.y <= 0.01f) {
            if (!isActionReady) {
                return;
            }

            // Adds a page while the current page's first index is below the number of matches.
            // ClearListBack keeps the cells when listPage is 1 or more in a category, so the next
            // page is appended. The my-list and note tabs leave streamIdxs empty, so they never
            // page.
            if (app.listData[app.tabIndex].listPage * tabItemMax < streamIdxs.Count) {
                app.listData[app.tabIndex].listPage++;
                app.listData[app.tabIndex].isListed = false;
                ShowList();
            }
        }
    }

    // 화면 크기에 따른 리스트 높이 계산
    private float GetScreenOffset() {
        // Converts the screen height to units of an 800-wide layout and takes off 445, plus 100
        // more when the player panel shows. For example, 1080x1920 gives 1920 * 0.7407 - 445 =
        // 977, or 877 with the player shown.
        float level = 800.0f / Screen.width;
        float playerY = player.GetPlayerPanelShow() ? 100 : 0;
        return (Screen.height * level) - (445 + playerY);
    }

    // 리스트 배경 크기 변경
    private void SetPageSize() {

        // The list area's height becomes the screen offset, and it is moved down by that height
        // plus 200.
        Vector2 position = GetComponent<RectTransform>().anchoredPosition;
        Vector2 delta = GetComponent<RectTransform>().sizeDelta;

        float listHeight = GetScreenOffset();

        delta.y = listHeight;
        // For example, an offset of 977 gives a height of 977 and a y position of -1177.
        position.y = -(listHeight + 200);

        GetComponent<RectTransform>().anchoredPosition = position;
        GetComponent<RectTransform>().sizeDelta = delta;
        lastScreenSize.y = Screen.height;
    }

    // 목록 제거
    private void ClearListBack() {

        // Category and theme objects are always destroyed, because every rebuild creates them
        // again.
        foreach (ListCategoryInfo item in app.listData[app.tabIndex].categoryList) {
            Destroy(item.obj);
        }

        foreach (ListThemeInfo item in app.listData[app.tabIndex].themeList) {
            Destroy(item.obj);
        }

        // Resets every isShow flag, so the rebuild can use isShow to avoid adding an item twice.
        foreach (KeyValuePair<string, StreamInfo> single in app.streamData) {
            app.streamData[single.Key].isShow = false;
        }

        foreach (KeyValuePair<string, MyListInfo> single in app.myListData) {
            app.myListData[single.Key].isShow = false;
        }

        for (int a = 0; a < app.noteData.Count; a++) {
            app.noteData[a].isShow = false;
        }

        // Cells are kept only when paging a lecture list (listPage 1 or more, not the plain grid),
        // so the next page appends to them. In every other case they are destroyed.
        if (((app.listData[app.tabIndex].category < 0 && findText.Count <= 0) || app.listData[app.tabIndex].listPage < 1)) {
            foreach (ListCellInfo item in app.listData[app.tabIndex].cellList) {
                Destroy(item.obj);
            }
            app.listData[app.tabIndex].cellList.Clear();
        }

        // Marked listed before the rebuild. ShowList fills the lists that are cleared here.
        app.listData[app.tabIndex].isListed = true;
        app.listData[app.tabIndex].themeList.Clear();
        app.listData[app.tabIndex].categoryList.Clear();
        streamIdxs.Clear();
    }

    // Refresh tab menu images
    private void RefreshTopMenu() {
        app.Log("--> RefreshTopMenu : " + app.tabIndex);

        for (int a = 0; a < tabPageMax; a++) {
            // The selected tab gets the sprite ending in 1 and the others the one ending in 0. For
            // example, with tab 2 selected it loads "Theme/top_menu_21".
            topMenu[a].GetComponent<Image>().sprite = Resources.Load<Sprite>("Theme/top_menu_" + a + (app.tabIndex == a ? "1" : "0"));
        }

        app.isNetworkOn = Application.internetReachability != NetworkReachability.NotReachable;
        // Must be set before ShowList builds anything, because every Create* builder parents under
        // listBack.
        listBack = tabPage[app.tabIndex].GetComponent<ScrollRect>().content.gameObject;

        ShowThemeTitle();
    }

    // Refresh item list
    private void RefreshList() {

        // Runs on every ShowList and whenever a folder bar is toggled.
        SetPageSize();

        int categoryIndex = app.listData[app.tabIndex].category;
        // Grid pages have no lecture cells, so only the page size is updated there; the my-list
        // tab has no grid and keeps its cells under category -1.
        if (categoryIndex < 0 && app.tabIndex != (int)AppData.TabType.Mylist) {
            return;
        }

        for (int a = 0; a < app.listData[app.tabIndex].cellList.Count; a++) {
            ListCellInfo item = app.listData[app.tabIndex].cellList[a];

            if (item.mark != null) {
                item.mark.GetComponent<RectTransform>().eulerAngles = new Vector3(0, 0, 0);
                bool markFlag = false;
                // The player's lecture shows the Playing icon only when it is playing from this
                // same tab and category.
                if (item.idx == player.playIdx && app.tabIndex == player.playTab && categoryIndex == player.playCategory) {
                    item.mark.sprite = Resources.Load<Sprite>("Icon_white/Playing@2x");
                    markFlag = true;
                }
                if (!markFlag) {
                    // Any other cell shows the local icon when app.streamLocalData has its idx,
                    // and the RSS icon when it does not.
                    item.mark.sprite = Resources.Load<Sprite>(app.streamLocalData.ContainsKey(item.idx) ? "Icon_white/DocumentLocal@2x" : "Icon_gray/RSS_2@2x");
                }
            }

            if (app.tabIndex == (int)AppData.TabType.Mylist) {
                // A cell in a collapsed folder is hidden. Cells with category -1 are always shown.
                if ((item.category >= 0 && app.listData[app.tabIndex].categoryList[item.category].isListOpen) || item.category < 0) {
                    item.obj.SetActive(true);
                } else {
                    item.obj.SetActive(false);
                }
            }
            // The playing cell gets a white highlight at alpha 60 in place of its row colour,
            // including the search colour.
            if (player.playTab == app.tabIndex && player.playCategory == categoryIndex && player.playData.cellId == item.cellId) {
                item.obj.GetComponent<Image>().color = new Color32(255, 255, 255, 60); 
            } else {
                item.obj.GetComponent<Image>().color = item.cellId % 2 == 0 ? itemColor1 : itemColor2;
            }
        }
    }

    // update category data count
    private void RefreshCategoryCount() {

        // Uses the same rule as ShowList: index 0 counts every lecture, and index b above 0 uses
        // CheckStreamFlag(b - 1).
        for (int b = 0; b < CategoryCount.Length; b++) {
            CategoryCount[b] = 0;
            foreach (KeyValuePair<string, StreamInfo> single in app.streamData) {
                if ((b == 0 || (b > 0 && CheckStreamFlag(single.Value, b - 1)))) {
                    CategoryCount[b]++;
                }
            }
        }

        // These theme counters are shown by CreateNewThemeItem.
        for (int a = 0; a < app.themeData.Count; a++) {
            app.themeData[a].counter = 0;
            foreach (KeyValuePair<string, StreamInfo> single in app.streamData) {
                if (CheckStreamTheme(single.Value, a)) {
                    app.themeData[a].counter++;
                }
            }
        }
    }

    // update note counter
    private void RefreshNoteCount() {
        // Counts notes per lecture for the note grid rows.
        foreach (KeyValuePair<string, NoteListInfo> single in app.noteListData) {
            app.noteListData[single.Key].counter = 0;
            for (int a = 0; a < app.noteData.Count; a++) {
                if (CheckNoteType(single.Value.streamIdx, a)) {
                    app.noteListData[single.Key].counter++;
                }
            }
        }
    }

    // Show current tab name
    private void ShowThemeTitle() {
        app.Log("--> ShowThemeTitle : " + app.tabIndex);

        // Sets the header title and which of the back, list, search, add and list-top buttons show
        // for the current tab and category.
        int categoryIndex = app.listData[app.tabIndex].category;
        string title = string.Empty;

        bool backBtnShow = true;

        bool showList = false;
        bool findBtn = false;
        bool showAdd = false;

        GameObject btnGroup = topTitleBar.transform.Find("Menu").gameObject;
        Button moveListBtn = topTitleBar.transform.Find("Listup").gameObject.GetComponent<Button>();

        Button backButton = topTitleBar.transform.Find("Back").gameObject.GetComponent<Button>();
        Button typeButton = btnGroup.transform.Find("List").gameObject.GetComponent<Button>();
        Button findButton = btnGroup.transform.Find("Find").gameObject.GetComponent<Button>();
        Button addButton = btnGroup.transform.Find("Add").gameObject.GetComponent<Button>();

        Text categoryText = backButton.gameObject.GetComponentInChildren<Text>();

        // Cleared on every call, because this runs on every ShowList and would otherwise stack
        // handlers.
        backButton.onClick.RemoveAllListeners();
        typeButton.onClick.RemoveAllListeners();
        findButton.onClick.RemoveAllListeners();
        addButton.onClick.RemoveAllListeners();
        moveListBtn.onClick.RemoveAllListeners();

        switch (app.tabIndex) {
            case 0:
                // The category grid shows the search button but no back or list button. A category
                // list shows all three.
                title = categoryIndex < 0 ? "카테고리 목록" : CategoryTitle[categoryIndex];
                backBtnShow = categoryIndex >= 0;
                showList = categoryIndex >= 0;
                findBtn = true;
                break;
            case 1:
                title = categoryIndex < 0 ? "테마 목록" : app.themeData[categoryIndex].title;
                // The theme grid shows none of these buttons, while a theme list shows search,
                // list and back.
                findBtn = showList = backBtnShow = categoryIndex >= 0;
                break;
            case (int)AppData.TabType.Mylist:
                title = "내강의 목록";
                backBtnShow = false;
                showAdd = true;
                // The my-list tab has no back action; its button shows the home icon.
                showList = findBtn = true;
                break;
            case (int)AppData.TabType.Note:
                title = categoryIndex < 0 ? "노트 목록" : app.streamData[showNoteList.streamIdx].title;
                // The note tab shows back and add only inside a lecture's notes. It never shows
                // search or the list button.
                backBtnShow = showAdd = categoryIndex >= 0;
                break;
            default:
                break;
        }

        string findStr = string.Empty;
        // Appends the search terms as rich text. For example, terms "a" and "b" add "<color=white>
        // [ a,b ]</color>" after the title.
        if (findText.Count > 0) {
            findStr = "<color=white> [ ";
            for (int a = 0; a < findText.Count; a++) {
                if (a > 0) {
                    findStr += ",";
                }
                findStr += findText[a];
            }
            findStr += " ]</color>";
        }

        // The default case leaves the title empty, so the previous header text stays.
        if (title.Length > 0) {
            categoryText.text = title + findStr;
        }

        if (showAdd) {
            // The add button opens the note editor on the note tab and the new-folder dialog on
            // any other tab.
            addButton.onClick.AddListener(delegate {
                OnActionButton(false);
            });
            addButton.GetComponentInChildren<Image>().sprite =
                app.getSpriteFromAtlas("Icon_white/Clean_Icons", (app.tabIndex == (int)AppData.TabType.Note ? "note_add" : "folder_add"));
            addButton.gameObject.SetActive(true);
        } else {
            addButton.gameObject.SetActive(false);
        }

        if (findBtn) {
            findButton.onClick.AddListener(delegate {
                OnSearchButton(findTextOrg);
            });
            findButton.gameObject.SetActive(true);
        } else {
            findButton.gameObject.SetActive(false);
        }

        if (showList) {
            typeButton.onClick.AddListener(delegate {
                OnListTypeButton();
            });

            // The list-top button appears only after at least one page has been appended.
            if (app.listData[app.tabIndex].listPage > 0) {
                moveListBtn.onClick.AddListener(delegate {
                    if (!isActionReady) {
                        return;
                    }
                    MoveListTop();
                });
                moveListBtn.gameObject.SetActive(true);
            } else {
                moveListBtn.gameObject.SetActive(false);
            }

            typeButton.GetComponentInChildren<Image>().sprite =
                app.getSpriteFromAtlas("Icon_white/Clean_Icons", listType ? "list_1" : "list_0");
            typeButton.gameObject.SetActive(true);
        } else {
            typeButton.gameObject.SetActive(false);
            moveListBtn.gameObject.SetActive(false);
        }

        // Without a back action, the button shows the home icon and gets no listener.
        if (backBtnShow) {
            backButton.GetComponentInChildren<Image>().sprite = app.getSpriteFromAtlas("Icon_white/Clean_Icons", "back");
            backButton.onClick.AddListener(delegate {
                if (!isActionReady) {
                    return;
                }
                OnBackButton(false);
            });
        } else {
            backButton.GetComponentInChildren<Image>().sprite = app.getSpriteFromAtlas("Icon_white/Clean_Icons", "home");
        }
    }

    // add new category button
    private ListCategoryInfo CreateNewCategory(int index) {

        // Builds one category tile. The icon, counter colour and background all come from the
        // parallel arrays at the same index.
        ListCategoryInfo newData = new ListCategoryInfo();
        newData.obj = Instantiate(categoryItem);
        newData.icon = newData.obj.transform.Find("Icon_back").gameObject.transform.Find("Icon").gameObject.GetComponent<Image>();
        newData.counter = newData.obj.transform.Find("Count_back").gameObject.transform.Find("Count").gameObject.GetComponentInChildren<Text>();
        newData.text = newData.obj.transform.Find("Text").gameObject.GetComponent<Text>();
        // Example: index 5 loads "Icon_theme/002".
        newData.icon.sprite = Resources.Load<Sprite>("Icon_theme/00" + CategoryIcon[index]);
        newData.text.text = CategoryTitle[index];
        newData.counter.text = string.Format("{0}", CategoryCount[index]);
        newData.counter.color = CategoryColor[index];
        newData.index = index;

        app.Log("--> CreateNewCategory : " + CategoryIcon[index]);

        newData.obj.transform.SetParent(listBack.transform);
        newData.obj.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        newData.obj.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        newData.obj.GetComponent<Image>().color = CategoryColor[index];
        // The index parameter is captured, so each tile opens its own category.
        newData.obj.GetComponent<Button>().onClick.AddListener(delegate {
            OnCategoryButton(index);
        });

        return newData;
    }

    // add new category button
    private ListCategoryInfo CreateNewNoteCategory(NoteListInfo listItem, int index) {

        ListCategoryInfo newData = new ListCategoryInfo();
        // The lecture looked up by listItem.streamIdx supplies the row's title.
        StreamInfo streamData = app.streamData[listItem.streamIdx];

        newData.obj = Instantiate(noteCategory);
        newData.play = newData.obj.transform.Find("Play").gameObject.GetComponent<Button>();
        newData.text = newData.obj.transform.Find("Text").gameObject.GetComponent<Text>();
        newData.counter = newData.obj.transform.Find("Count").gameObject.GetComponentInChildren<Text>();
        newData.index = index;

        newData.text.text = streamData.title;
        newData.counter.text = string.Format("{0}", listItem.counter);

        newData.obj.transform.SetParent(listBack.transform);
        newData.obj.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        newData.obj.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        // Row colours alternate by position in the grid.
        newData.obj.GetComponent<Image>().color = index % 2 == 0 ? itemColor1 : itemColor2;

        // The play button opens the lecture on the my-list tab. Tapping the title opens that
        // lecture's note list.
        newData.play.onClick.AddListener(delegate {
            OnCategoryTabButton(listItem.streamIdx, true);
        });

        newData.text.gameObject.GetComponent<Button>().onClick.AddListener(delegate {
            OnCategoryTabButton(listItem.streamIdx, false);
        });

        return newData;
    }

    // 제목 표시줄
    private ListCategoryInfo CreateNewTitleBar(int index) {

        app.Log("--> CreateNewTitleBar : " + index);
        ListCategoryInfo newCell = new ListCategoryInfo();

        // Builds a folder bar. Edit opens the rename dialog, and Open collapses or expands the
        // folder's cells.
        newCell.obj = Instantiate(categoryBar);
        newCell.play = newCell.obj.transform.Find("Edit").gameObject.GetComponent<Button>();
        newCell.icon = newCell.obj.transform.Find("Icon").gameObject.GetComponent<Image>();
        newCell.mark = newCell.obj.transform.Find("Open").gameObject.GetComponent<Button>();
        newCell.text = newCell.play.gameObject.GetComponentInChildren<Text>();
        newCell.markIcon = newCell.mark.gameObject.GetComponentInChildren<Image>();

        newCell.obj.transform.SetParent(listBack.transform);
        newCell.obj.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        newCell.obj.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);

        newCell.text.text = index < 0 ? "New Folder" : app.folderData[index].name;
        newCell.index = index;
        // New bars start open. Because bars are rebuilt on every listing, a collapsed folder opens
        // again after the next rebuild.
        newCell.isListOpen = true;

        newCell.play.onClick.AddListener(delegate {
            OnEditButton(index);
        });
        newCell.mark.onClick.AddListener(delegate {
            if (!isActionReady) {
                return;
            }
            // Toggles open or closed and swaps the icon, then RefreshList shows or hides this
            // folder's cells.
            newCell.isListOpen = !newCell.isListOpen;
            newCell.markIcon.sprite = Resources.Load<Sprite>("Icon_white/" + (newCell.isListOpen ? "Remove@2x" : "Add@2x"));
            RefreshList();
        });

        return newCell;
    }

    // 강의 리스트 셀 항목 추가
    private ListCellInfo CreateNewItem(StreamInfo item, int cellId, bool searchFlag = false) {

        ListCellInfo newCell = new ListCellInfo();

        // listType picks the large or small cell prefab.
        newCell.obj = listType ? Instantiate(cellItemL) : Instantiate(cellItem);
        newCell.picture = newCell.obj.transform.Find("Picture").gameObject.GetComponent<Image>();
        newCell.title = newCell.obj.transform.Find("Title").gameObject.GetComponent<Text>();
        newCell.desc = newCell.obj.transform.Find("Desc").gameObject.GetComponent<Text>();
        newCell.info = newCell.obj.transform.Find("Info").gameObject.GetComponent<Text>();
        newCell.mark = newCell.obj.transform.Find("Mark").gameObject.GetComponent<Image>();
        newCell.play = newCell.obj.GetComponent<Button>();
        newCell.star = newCell.picture.transform.Find("StarSet").gameObject;
        newCell.myList = newCell.picture.transform.Find("MyList").gameObject;

        newCell.idx = item.idx;
        newCell.cellId = cellId;
        newCell.tab = app.tabIndex;
        // The current category at build time. ShowList overwrites this on the my-list and note
        // tabs.
        newCell.category = app.listData[app.tabIndex].category;
        newCell.obj.transform.SetParent(listBack.transform);
        newCell.obj.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        newCell.obj.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        // Search matches get SearchBgColor. Other cells alternate colour by cellId parity.
        if (!searchFlag) {
            newCell.obj.GetComponent<Image>().color = cellId % 2 == 0 ? itemColor1 : itemColor2;
        } else {
            newCell.obj.GetComponent<Image>().color = SearchBgColor;
        }
        newCell.star.SetActive(false);
        // The MyList badge shows when app.CheckMyListData reports the lecture as on the user's
        // list.
        newCell.myList.SetActive(app.CheckMyListData(item.idx));

        // Tapping the cell opens the info screen for that lecture.
        newCell.play.onClick.AddListener(delegate {
            if (!isActionReady) {
                return;
            }
            ShowInfoScreen(newCell);
        });

        // Hands the cell to app.SetListCellInfo with the lecture idx and the cell style.
        app.SetListCellInfo(newCell, item.idx, listType);
        return newCell;
    }

    // 노트 리스트 셀 항목 추가
    private ListCellInfo CreateNewNoteItem(NoteInfo item, int cellId, bool searchFlag = false) {
        // Builds one note row.
        ListCellInfo newData = new ListCellInfo();

        newData.obj = Instantiate(noteItem);
        newData.desc = newData.obj.transform.Find("Desc").gameObject.GetComponent<Text>();
        GameObject bottom = newData.obj.transform.Find("Bottom").gameObject;
        newData.info = bottom.transform.Find("Info").gameObject.GetComponent<Text>();
        newData.play = bottom.transform.Find("Play").gameObject.GetComponent<Button>();
        newData.edit = newData.obj.GetComponent<Button>();

        newData.cellId = cellId;
        // idx holds the lecture's idx, not the note's, so RefreshList and the player match the row
        // by lecture.
        newData.idx = item.streamIdx;
        newData.tab = app.tabIndex;
        newData.category = app.listData[app.tabIndex].category;

        newData.desc.text = item.text;
        newData.info.text = app.GetNoteTimeString(item);

        newData.obj.transform.SetParent(listBack.transform);
        newData.obj.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        newData.obj.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);

        if (!searchFlag) {
            newData.obj.GetComponent<Image>().color = cellId % 2 == 0 ? itemColor1 : itemColor2;
        } else {
            newData.obj.GetComponent<Image>().color = SearchBgColor;
        }

        // A note with no marker (markPos 0 or less) has its play button hidden.
        if (item.markPos <= 0) {
            newData.play.gameObject.SetActive(false);
        }

        // Play jumps to the lecture at the note's marker. Tapping the row opens the note editor.
        newData.play.onClick.AddListener(delegate {
            if (!isActionReady) {
                return;
            }
            PlayNoteItem(item);
        });

        newData.edit.onClick.AddListener(delegate {
            if (!isActionReady) {
                return;
            }
            EditNoteList(item, false);
        });

        return newData;
    }

    //테마 목록 정보 표시
    private ListThemeInfo CreateNewThemeItem(int cellId) {
        ListThemeInfo newData = new ListThemeInfo();

        newData.obj = Instantiate(themeItem);
        newData.obj.transform.SetParent(listBack.transform);
        newData.obj.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        newData.obj.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);

        newData.colData = new List<ListThemeColInfo>();
        // Fills the three columns "MenuItem 1" to "MenuItem 3" of one row.
        for (int a = 0; a < 3; a++) {
            ListThemeColInfo newCol = new ListThemeColInfo();

            newCol.obj = newData.obj.transform.Find("MenuItem " + (a + 1)).gameObject;
            newCol.icon = newCol.obj.transform.Find("Icon").gameObject.GetComponent<Image>();
            newCol.title = newCol.obj.transform.Find("Title").gameObject.GetComponent<Text>();
            newCol.newIcon = newCol.obj.transform.Find("New").gameObject;
            newCol.counter = newCol.obj.transform.Find("Count").gameObject.GetComponentInChildren<Text>();

            // Example: a row with cellId 6 shows themes 6, 7 and 8.
            int themeIndex = cellId + a;
            if (themeIndex < app.themeData.Count) {
                ThemeInfo item = app.themeData[themeIndex];
                newCol.idx = item.idx;
                newCol.cellId = themeIndex;
                newCol.title.text = item.title;
                newCol.counter.text = string.Format("{0}", item.counter);
                // The theme index is appended to "Icon_theme/10". For example, theme 4 loads
                // "Icon_theme/104".
                newCol.icon.sprite = Resources.Load<Sprite>("Icon_theme/10" + themeIndex);
                newCol.newIcon.SetActive(app.CheckNewTheme(item.idx));
                newCol.obj.GetComponent<Button>().onClick.AddListener(delegate {
                    OnCategoryButton(themeIndex);
                });

                newData.colData.Add(newCol);
            } else {
                newCol.icon.gameObject.SetActive(false);
                newCol.title.gameObject.SetActive(false);
                newCol.newIcon.gameObject.SetActive(false);
                newCol.counter.gameObject.SetActive(false);
                newCol.obj.transform.Find("Count").gameObject.SetActive(false);
            }
        }

        return newData;
    }

    // 탭 선택
    public void SelectTab(int index) {
        // Switches tab, or opens the user info screen.
        app.Log("  --> SelectTab " + index + " : " + app.listData.Count);

        // InfoPage is not a page index. It opens the user info overlay and leaves tabIndex
        // unchanged.
        if (index == (int)AppData.TabType.InfoPage) {
            UserInfoScreen comp = (UserInfoScreen)userInfoScreen.GetComponent("UserInfoScreen");
            comp.Show();
        } else {
            app.tabIndex = index;
            // A new tab always opens on its grid with no search.
            app.listData[app.tabIndex].category = -1;
            if (findText.Count > 0) {
                findText.Clear();
            }
            ShowListWithRefresh();
        }
    }

    // break theme or group index
    private void SelectCategory(int index) {
        // Opens a category or theme list from its first page.
        app.Log("  --> SelectCategory " + app.tabIndex + " : " + index);
        app.listData[app.tabIndex].category = index;
        app.listData[app.tabIndex].listPage = 0;
        ShowListWithRefresh();
    }

    // 노트 리스트 목록 선택
    private void SelectNoteCategory(string streamIdx, bool playFlag) {
        app.Log("  --> SelectNoteCategory " + streamIdx + " : " + playFlag);
        // If the key is missing, showNoteList keeps its previous value.
        if (app.noteListData.ContainsKey(streamIdx)) {
            app.listData[app.tabIndex].category = app.noteListData[streamIdx].index;
            showNoteList = app.noteListData[streamIdx];
        }

        if (!playFlag) {
            app.listData[app.tabIndex].category = showNoteList.index;
        } else {
            // With playFlag set, the view switches to the my-list tab and SetActionReady opens the
            // lecture after the rebuild. The note tab's category set above remains for later.
            app.tabIndex = (int)AppData.TabType.Mylist;
            playReadyIdx = streamIdx;
            noteData = null;
        }
        ShowListWithRefresh();
    }

    // 강의노트 리스트 버튼 실행
    private void PlayNoteItem(NoteInfo note) {
        // After the rebuild, SetActionReady opens this lecture on the my-list tab and plays from
        // the note's markPos.
        noteData = note;
        playReadyIdx = noteData.streamIdx;
        app.tabIndex = (int)AppData.TabType.Mylist;
        ShowListWithRefresh();
    }

    // 리스트 최상단으로 이곤
    private void MoveListTop() {
        app.Log("   --> MoveListTop : " + app.tabIndex);
        // 1 is the top of the scroll range.
        tabPage[app.tabIndex].transform.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// The parameter hides the findText field, so inside this method findText is the query string.
    /// </summary>
    private void OnSearchButton(string findText) {
        if (!isActionReady) {
            return;
        }

        DialogManager dialog = Singleton<DialogManager>.Instance;
        dialog.ShowDialogEdit("검 색", "검색어", findText, 0, findText.Length > 0, SearchDialogCallback);
    }

    //-------- action Btn click
    private void OnActionButton(bool goHome) {
        // The goHome argument is not read here.
        if (!isActionReady) {
            return;
        }

        if (app.tabIndex == (int)AppData.TabType.Note) {
            AddNoteList(showNoteList.streamIdx, 0);
        } else {
            AddFolder();
        }
    }

    private void OnListTypeButton() {
        if (!isActionReady) {
            return;
        }

        // Changing the cell style rebuilds every tab, because existing cells were built from the
        // other prefab.
        listType = !listType;
        ShowListWithRefreshAll();
    }

    /// <summary>
    /// Escape passes true: on a grid it offers to exit the app. Otherwise, and always for the
    /// header back button, it returns to the grid and clears the search.
    /// </summary>
    private void OnBackButton(bool deviceBtn) {
        Debug.LogFormat("---> OnBackButton : {0}", app.tabIndex);

        if (deviceBtn && app.listData[app.tabIndex].category < 0) {
            ShowAppExit();
        } else {
            app.listData[app.tabIndex].category = -1;
            findText.Clear();
            ShowListWithRefresh();
        }
    }

    private void ShowAppExit() {
        DialogManager dialog = Singleton<DialogManager>.Instance;
        dialog.ShowDialogYesNo("앱 종료", "앱을 종료 하시겠습니까 ?", ShowAppExitCallback);
    }

    private void ShowAppExitCallback(DialogManager.BtnActionType action) {
        app.Log("   --> ShowAppExitCallback : " + (int)action);
        if (action == DialogManager.BtnActionType.Ok) {
            app.ApplicationExit();
        }
    }

    private void SearchDialogCallback(JSONObject data) {
        app.Log("--> SearchDialogCallback : " + data.Print());

        // "cancel" does nothing, "enter" applies the query, and any other action clears the
        // search.
        if (data.GetField("action").str == "cancel") {
            return;
        } else if (data.GetField("action").str == "enter") {
            string query = data.GetField("name").str;
            if (string.IsNullOrEmpty(query)) {
                return;
            }

            // Terms are split on commas and kept exactly as typed. For example, "math, art" gives
            // "math" and " art" with a leading space. Contains compares case-sensitively, and an
            // empty piece such as the one from "a," matches every title.
            string[] arr = query.Split(new char[] { ',' });
            findText.Clear();
            if (arr != null) {
                for (int a = 0; a < arr.Length; a++) {
                    findText.Add(arr[a]);
                }
                findTextOrg = query;
                // A new search starts from the first page.
                app.listData[app.tabIndex].listPage = 0;
            }

            Debug.LogFormat("  --> findTexts {0} : {1} / {2}", findTextOrg, arr.Length, findText.Count);
        } else {
            findText.Clear();
            findTextOrg = string.Empty;
        }

        ShowListWithRefresh();
    }

    /// <summary>
    /// True when any term is found in the text. With no terms it returns false.
    /// </summary>
    private bool CheckFindText(string checkText) {
        for (int a = 0; a < findText.Count; a++) {
            if (checkText.Contains(findText[a])) {
                return true;
            }
        }
        return false;
    }

    private bool CheckStreamFlag(StreamInfo item, int type) {
        // Type 0 is true when the lecture's group value equals any of the user's groups.
        if (type == 0) {
            for (int a = 0; a < app.userData.groupData.Count; a++) {
                if (app.userData.groupData[a] == item.values[(int)StreamInfo.ValueType.Group]) {
                    return true;
                }
            }
        } else {
            // Type n of 1 or more reads flags[n - 1], and a missing flag counts as false. For
            // example, category 3 calls this with 2 and reads flags[1].
            type--;
            if (type >= item.flags.Count) {
                return false;
            }
            return item.flags[type];
        }
        return false;
    }

    private bool CheckStreamTheme(StreamInfo item, int themeIndex) {
        // A lecture belongs to a theme when the first entries of their category lists are equal.
        return app.themeData[themeIndex].category[0] == item.category[0];
    }

    private bool CheckNoteType(string streamIdx, int noteIndex) {
        return app.noteData[noteIndex].streamIdx == streamIdx;
    }

    private void PlayerRefreshCallback(int status) {
        app.Log("--> PlayerRefreshCallback : " + status);

        switch (status) {
            // When playback ends on a list other than the one shown, the view moves to the
            // player's list.
            case (int)AppData.PlayerStatus.PlayEnd:
                RefreshList();
                // When playback ends in a list other than the one shown, the view moves to the
                // player's tab and category. The category is set after SelectTab, which resets it
                // to -1.
                if (app.listData[app.tabIndex].category != player.playCategory || app.tabIndex != player.playTab) {
                    SelectTab(player.playTab);
                    app.listData[app.tabIndex].category = player.playCategory;
                    ShowListWithRefresh();
                }
                break;
            case (int)AppData.PlayerStatus.PlayStart:
                RefreshList();
                break;
            case (int)AppData.PlayerStatus.MarkerAdd:
                // A marker adds the lecture to the user's list and opens a new note at the current
                // AudioSource time in seconds.
                app.AddMyListData(player.playIdx);
                AddNoteList(player.playIdx, player.audioSource.time);
                break;
            default:
                break;
        }
    }

    // 강의 정보 표시
    private InfoScreen ShowInfoScreen(ListCellInfo item) {
        // Returns the screen component so SetActionReady can start playback on it.
        InfoScreen comp = (InfoScreen)infoScreen.GetComponent("InfoScreen");
        comp.SetStreamInfo(item);
        comp.Show(InfoRefreshCallback);
        return comp;
    }

    /// <summary>
    /// Status 0 means the user's list changed, 2 asks for the lecture's notes, and 3 rebuilds the
    /// current tab. Any other status is ignored.
    /// </summary>
    private void InfoRefreshCallback(int status, string streamIdx) {
        Debug.LogFormat("  --> InfoRefreshCallback {0} / {1}", status, streamIdx);
        switch (status) {
            case 0:
                // The my-list tab is rebuilt now only when visible. Otherwise it rebuilds the next
                // time it is shown.
                app.listData[(int)AppData.TabType.Mylist].isListed = false;
                if (app.tabIndex == (int)AppData.TabType.Mylist) {
                    ShowList();
                }
                break;
            case 2:
                app.listData[(int)AppData.TabType.Note].isListed = false;
                // Status 2 opens the lecture's notes on the notes tab if it already has any,
                // otherwise the note editor for a new note at position 0 on the current tab.
                if (app.noteListData.ContainsKey(streamIdx)) {
                    app.tabIndex = (int)AppData.TabType.Note;
                    app.listData[app.tabIndex].category = app.noteListData[streamIdx].index;
                    showNoteList = app.noteListData[streamIdx];
                    ShowList();
                } else {
                    AddNoteList(streamIdx, 0);
                }
                break;
            case 3:
                ShowListWithRefresh();
                break;
            default:
                break;
        }
        
    }

    // add new mylist folder
    private void AddFolder() {
        // Index -1 tells FolderEditCallback to add a new folder.
        DialogManager dialog = Singleton<DialogManager>.Instance;
        dialog.ShowDialogEdit("폴 더 추 가", "폴더명", string.Empty, -1, false, FolderEditCallback);
    }

    // update mylist folder
    private void EditFolder(int index) {
        // The folder's index is passed through the dialog and comes back in FolderEditCallback.
        DialogManager dialog = Singleton<DialogManager>.Instance;
        dialog.ShowDialogEdit("폴 더 편 집", "폴더명", app.folderData[index].name, index, true, FolderEditCallback);
    }

    // folder edit dialog callback
    private void FolderEditCallback(JSONObject result) {
        app.Log("--> SearchDialogCallback : " + result.Print());

        if (result.GetField("action").str == "cancel") {
            return;
        }

        // The index passed when the dialog opened: -1 for a new folder, or the folder's position.
        int index = (int)result.GetField("index").n;
        if (result.GetField("action").str == "enter") {
            string folderName = result.GetField("name").str;
            // An empty name exits early, so nothing is saved or rebuilt.
            if (string.IsNullOrEmpty(folderName)) {
                return;
            }

            if (index < 0) {
                MyFolderInfo newFolder = new MyFolderInfo();
                // The new folder's idx is app.GetTimeNow() written as a string.
                newFolder.idx = string.Format("{0}", app.GetTimeNow());
                newFolder.name = folderName;
                app.folderData.Add(newFolder);
            } else {
                app.folderData[index].name = folderName;
            }
        } else {
            // Deleting a folder clears folderIdx on its items. The next listing then puts them in
            // the final pass with no folder.
            foreach (KeyValuePair<string, MyListInfo> single in app.myListData) {
                if (single.Value.folderIdx == app.folderData[index].idx) {
                    app.myListData[single.Key].folderIdx = string.Empty;
                }
            }
            app.folderData.RemoveAt(index);
            app.SaveMyListData();
        }

        app.SaveFolderData();
        ShowListWithRefresh();
    }

    // add note item
    private void AddNoteList(string streamIdx, float markPos) {

        // The new note is not added to app.noteData here. It goes to the note screen in add mode.
        Debug.LogFormat("--> AddNoteList : {0} / {1}", streamIdx, markPos);

        // markPos 0 gives a note with no marker, so its play button stays hidden.
        NoteInfo noteItem = new NoteInfo();
        noteItem.idx = string.Format("{0}", app.GetTimeNow());
        noteItem.streamIdx = streamIdx;
        noteItem.text = string.Empty;
        noteItem.markPos = markPos;
        noteItem.shareFlag = false;
        noteItem.isShow = false;
        EditNoteList(noteItem, true);
    }

    // note edit screen
    private void EditNoteList(NoteInfo noteInfo, bool addFlag) {
        app.Log("--> EditNoteList : " + noteInfo.streamIdx);
        NoteScreen comp = (NoteScreen)noteScreen.GetComponent("NoteScreen");
        comp.Show(noteInfo, addFlag, NoteRefreshCallback);
    }

    private void NoteRefreshCallback(int action, NoteInfo noteInfo) {

        string streamIdx = noteInfo.streamIdx;

        app.Log("--> NoteRefreshCallback : " + action);
        // Any result from the note screen lands on the note tab.
        app.tabIndex = (int)AppData.TabType.Note;
        showNoteList = null;
        switch (action) {
            // Action 0 shows the lecture's note list. app.noteListData must already hold streamIdx
            // for this lookup.
            case 0:
                app.listData[app.tabIndex].category = app.noteListData[streamIdx].index;
                showNoteList = app.noteListData[streamIdx];
                break;
            // Action 1 deletes without a confirm dialog. NoteDeleteCallback saves and rebuilds
            // itself, so this returns before the save below.
            case 1:
                noteData = noteInfo;
                showNoteList = app.noteListData[streamIdx];
                NoteDeleteCallback(DialogManager.BtnActionType.Ok);
                return;
            default:
                break;
        }

        app.SaveNoteData();
        ShowListWithRefresh();
        // Rebuilds the layout in the same frame, so the new rows are placed before the next frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(listBack.GetComponent<RectTransform>());
    }

    private void DeleteNoteList(NoteInfo noteInfo) {
        noteData = noteInfo;
        DialogManager dialog = Singleton<DialogManager>.Instance;
        // Removal happens only in NoteDeleteCallback and only on Ok.
        dialog.ShowDialogYesNo("알 림", "노트를 삭제 하시겠습니까 ?", NoteDeleteCallback);
    }

    private void NoteDeleteCallback(DialogManager.BtnActionType action) {
        app.Log("--> ShowAppExitCallback : " + (int)action);

        // On any other answer nothing is removed, but the note tab is still shown and rebuilt.
        if (action == DialogManager.BtnActionType.Ok) {
            app.noteData.Remove(noteData);
            app.Log("   --> Removed : " + app.noteData.Count);
        }

        app.tabIndex = (int)AppData.TabType.Note;
        // Renumbers the current note cells 0, 1, 2 and so on before the rebuild.
        for (int a = 0; a < app.listData[app.tabIndex].cellList.Count; a++) {
            app.listData[app.tabIndex].cellList[a].cellId = a;
        }

        app.SaveNoteData();
        ShowListWithRefresh();
    }

    /// <summary>
    /// This and the two handlers below drop taps until SetActionReady has run.
    /// </summary>
    private void OnCategoryButton(int index) {
        if (!isActionReady) {
            return;
        }

        SelectCategory(index);
    }

    private void OnCategoryTabButton(string index, bool playFlag) {
        if (!isActionReady) {
            return;
        }

        SelectNoteCategory(index, playFlag);
    }

    private void OnEditButton(int index) {
        if (!isActionReady) {
            return;
        }

        EditFolder(index);
    }
}
