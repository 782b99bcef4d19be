/*
 * Detail panel for one stream entry. SetStreamInfo must run before the buttons are used, because
 * every handler reads cellInfo and dataInfo, which it sets. It fills the texts, the star rating
 * and the picture from the shared AppData. Show stores a refresh callback, and actions report
 * through it with a status code and the stream idx: 0 for list or folder changes, 1 after playback
 * starts, 2 for the note button and 3 after a star change. List and folder edits change
 * app.myListData and app.folderData and save them. OnExit plays a hide animation before
 * deactivating the panel.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

public class InfoScreen : MonoBehaviour {
    public delegate void InfoRefreshCallback(int status, string streamIdx);

    InfoRefreshCallback refreshCallback;

    public GameObject player;

    public GameObject listAni;
    public GameObject listFx;
    public GameObject starObj;

    public Image picture;
    public Text title;
    public Text desc;
    public Text streamInfo;
    public Text shopInfo;
    public Button btnAddList;
    public Button btnFolder;
    public Button btnPlay;
    public Button btnNote;

    /// <summary>
    /// Cell last passed to SetStreamInfo; its idx keys both app.streamData and app.myListData.
    /// </summary>
    ListCellInfo cellInfo;
    StreamInfo dataInfo;

    Player pl;

    /// <summary>
    /// Whether the entry is in app.myListData, which decides if the list button adds or deletes.
    /// SetAddListButton keeps it in sync.
    /// </summary>
    bool isMyList;

	AppData app;

	// Use this for initialization
	void Start () {
		app = Singleton<AppData>.Instance;
        pl = (Player)player.GetComponent("Player");

        listAni.SetActive(false);
        listFx.SetActive(false);
        starObj.SetActive(false);

        // 목록 이벤트
        btnAddList.onClick.AddListener(() => {
            app.Log(" --> btnAddList : " + isMyList);
            if (!isMyList)
            {
                // StartCoroutine runs AddMyList up to its first yield at once, so the entry is
                // already added and the button switched when the refresh callback fires.
                StartCoroutine(AddMyList());
                refreshCallback(0, dataInfo.idx);
            }
            else
            {
                // Deletion waits for a confirmation dialog; the refresh happens in DeleteCallback.
                DeleteMyList();
            }
        });

        // 폴더 이벤트
        btnFolder.onClick.AddListener(() => {
            SelectFolder();
        });

        // 재생 이벤트
        btnPlay.onClick.AddListener(() => {
            PlayStream();
        });

        // 메모 이벤트
        btnNote.onClick.AddListener(() => {
            refreshCallback(2, dataInfo.idx);
			OnExit();
        });

        // The folder button stays hidden until SetAddListButton shows it for an entry that is in
        // the list.
        btnFolder.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update() {

    }

    //
    // public api
    //
    public void Show(InfoRefreshCallback callback)
    {
        refreshCallback = callback;

        gameObject.SetActive(true);

        GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Playback gets the cell id plus the whole cell list of the current tab. markPos is assigned
    /// to continueTime after OnPlay. When CheckPlayDate fails, a yes/no dialog appears whose
    /// wording depends on the platform, and both versions route to StreamPlayReadyCallback.
    /// </summary>
    public void PlayStream(float markPos = 0.0f)
    {
        Debug.LogFormat("--> PlayStream {0} : {1} -> {2}", cellInfo.cellId, app.tabIndex, app.listData[app.tabIndex].cellList.Count);
        if (app.CheckPlayDate())
        {
            pl.SetPlayData(cellInfo.cellId, app.listData[app.tabIndex].cellList);
            pl.OnPlay();
            pl.continueTime = markPos;
            refreshCallback(1, dataInfo.idx);
			OnExit();
        }
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Singleton<DialogManager>.Instance.ShowDialogYesNo("알  림", "유료결제가 필요한 컨텐츠 입니다.\n회원정보로 이동 하시겠습니까 ?", StreamPlayReadyCallback);
            }
            else
            {
                Singleton<DialogManager>.Instance.ShowDialogYesNo("알  림", "유료결제가 필요한 컨텐츠 입니다.\n결제 사이트로 이동 하시겠습니까 ?", StreamPlayReadyCallback);
            }
        }
    }

    void StreamPlayReadyCallback(DialogManager.BtnActionType type)
    {
        app.Log("   --> StreamPlayReadyCallback : " + type);
        if (type == DialogManager.BtnActionType.Ok)
        {
            // On iPhone, Ok switches app.changeTab to the info page instead of opening a browser.
            // Both branches close the panel; any other answer leaves it open.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                app.changeTab = (int)AppData.TabType.InfoPage;
            }
            else
            {
                Application.OpenURL("http://www.shop.example");
            }
            OnExit();
        }
    }

    /// <summary>
    /// Marks the entry, switches the button to its delete state, plays the list animation and shows
    /// the effect 0.5 s later. The final one-second wait is followed by nothing.
    /// </summary>
    IEnumerator AddMyList()
    {
        app.AddMyListData(cellInfo.idx);

        SetAddListButton(true);

        listAni.SetActive(true);
        listAni.GetComponent<Animator>().SetTrigger("Show");

        yield return new WaitForSeconds(0.5f);

        listFx.SetActive(true);

        yield return new WaitForSeconds(1.0f);
    }

    void DeleteMyList()
    {
        Singleton<DialogManager>.Instance.ShowDialogYesNo("내목록 삭제", "내 목록에서 삭제하시겠습니까 ?", DeleteCallback);
    }

    void DeleteCallback(DialogManager.BtnActionType type)
    {
        // Only Ok deletes. The star rating is hidden because it is only shown for list entries.
        if (type == DialogManager.BtnActionType.Ok)
        {
            app.DeleteMyListData(cellInfo.idx);

            starObj.SetActive(false);
            SetAddListButton(false);

            refreshCallback(0, dataInfo.idx);
        }
    }

    /// <summary>
    /// If the stream has no app.streamData entry, the call returns and the panel keeps the previous
    /// entry's content.
    /// </summary>
    public void SetStreamInfo(ListCellInfo data)
    {
        // 다운로드가 되지 않은 item
        if (!app.streamData.ContainsKey(data.idx))
        {
            return;
        }
        
        // Restores full opacity in case an earlier call dimmed the picture to 0.1.
        picture.color = new Color(1, 1, 1, 1);
        cellInfo = data;
        dataInfo = app.streamData[data.idx];

        streamInfo.text = cellInfo.info.text;
        title.text = cellInfo.title.text;
        desc.text = cellInfo.desc.text;

        // The star rating appears only when the cell comes from the my-list tab, loaded with its
        // saved star count.
        if (data.tab == (int)AppData.TabType.Mylist)
        {
            starObj.SetActive(true);

            StarCounter counter = (StarCounter)starObj.GetComponent("StarCounter");
            counter.SetRefreshCallback(SelectStarCallback);
            counter.SetStarCount(app.myListData[dataInfo.idx].star);
        }
        else
        {
            starObj.SetActive(false);
        }

        isMyList = app.myListData.ContainsKey(data.idx);

        listAni.SetActive(false);
        listFx.SetActive(false);

        SetAddListButton(isMyList);

        // Without a large image name the picture keeps its previous sprite.
        if (dataInfo.image_L == null || dataInfo.image_L.Length < 1)
        {
            return;
        }

        string path = Singleton<AppData>.Instance.imageFilePath + "/" + dataInfo.image_L;

        Debug.LogFormat(" --> Info Screen SetStreamInfo !! {0} : {1}", dataInfo.idx, path);

        // image가 없으면 서버에서 받음.
        if (app.isLoginOn && app.isNetworkOn && !app.CheckLocalImage(path))
        {
            app.Log(" --> No Local Image !! : " + path);
            Singleton<AppData>.Instance.ImageDownLoad(new ListImageDownloadInfo(app.image_url, dataInfo.image_L, picture));
        }
        else if (app.CheckLocalImage(path))
        {
            // 이미지 파일 로컬 -> 바로 로딩.
            Texture2D t = Singleton<AppData>.Instance.LoadImageTexture(path);
            // Uses the full texture rectangle with the pivot at the bottom-left corner.
            picture.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0, 0));
        }
        else
        {
            app.Log(" --> No Local Image !! : " + path);
            picture.color = new Color(1, 1, 1, 0.1f);
        }
    }

    /// <summary>
    /// Choosing the count already saved clears the rating. With star 3, choosing 3 gives 0 and
    /// choosing 4 gives 4. The result is saved and reported with status 3.
    /// </summary>
    void SelectStarCallback(int starCount)
    {
        app.Log("  --> SelectStarCallback : " + starCount);

        if (starCount == app.myListData[dataInfo.idx].star)
        {
            app.myListData[dataInfo.idx].star = 0;
        }
        else
        {
            app.myListData[dataInfo.idx].star = starCount;
        }
        app.SaveMyListData();

        refreshCallback(3, dataInfo.idx);
    }

	/// <summary>
	/// The hide animation gets 0.5 s before ExitDone deactivates the panel.
	/// </summary>
	public void OnExit() {
		GetComponent<Animator>().SetTrigger("Hide");
		StartCoroutine(ExitDone());
	}

	IEnumerator ExitDone() {
		yield return new WaitForSeconds(0.5f);

		this.gameObject.SetActive(false);
	}


    /// <summary>
    /// A true status means the entry is in the list: it sets the upload icon, the delete label and
    /// a visible folder button. It also writes isMyList.
    /// </summary>
    void SetAddListButton(bool status)
    {
        btnAddList.GetComponent<Image>().sprite = Resources.Load<Sprite>(status ? "Icon_white/Upload@2x" : "Icon_white/Download@2x");
        btnAddList.GetComponent<Image>().gameObject.GetComponentInChildren<Text>().text = status ? "목록삭제" : "목록추가";

        btnFolder.gameObject.SetActive(status);

        isMyList = status;
    }

    /// <summary>
    /// Folder names are listed in app.folderData order. nowIndex is the position of the entry's
    /// current folder, or -1 when there is no match or the entry is not in the list.
    /// </summary>
    void SelectFolder()
    {
        int nowIndex = -1;
        List<string> list = new List<string>();

        for (int i = 0; i < app.folderData.Count; i++)
        {
            list.Add(app.folderData[i].name);
            if (isMyList && app.folderData[i].idx == app.myListData[dataInfo.idx].folderIdx)
            {
                nowIndex = i;
            }
        }
        Singleton<DialogManager>.Instance.ShowDialogListSelect("폴 더 선 택", list, nowIndex, SelectFolderCallback);
    }

    void SelectFolderCallback(JSONObject data)
    {
        if (data.GetField("action").str == "enter")
        {
            // The index is a position in the list built by SelectFolder, so it is also an index
            // into app.folderData.
            var folderIndex = (int)data.GetField("index").n;
            var keys = new List<string>(app.myListData.Keys);
            // Only the first my-list entry whose idx matches the stream gets the folder.
            foreach (var key in keys)
            {
                if (app.myListData[key].idx == dataInfo.idx)
                {
                    app.myListData[key].folderIdx = app.folderData[folderIndex].idx;
                    break;
                }
            }

            app.SaveMyListData();
            refreshCallback(0, dataInfo.idx);
        }
        else if (data.GetField("action").str == "create")
        {
            // Creating waits one second and then opens a name-entry dialog.
            StartCoroutine(CreateFolder());
        }
    }

    IEnumerator CreateFolder()
    {
        yield return new WaitForSeconds(1);

        Singleton<DialogManager>.Instance.ShowDialogEdit("폴 더 추 가", "폴더명", string.Empty, -1, false, FolderEditCallback);
    }

    /// <summary>
    /// Cancel and an empty name return without saving. Any action other than cancel or enter falls
    /// through and saves and refreshes unchanged data.
    /// </summary>
    void FolderEditCallback(JSONObject data)
    {
        app.Log("--> SearchDialogCallback : " + data.Print());

        if (data.GetField("action").str == "cancel")
        {
            return;
        }
        else if (data.GetField("action").str == "enter")
        {
            var str = data.GetField("name").str;
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            else
            {
                MyFolderInfo info = new MyFolderInfo();

                // The new folder's idx is the value of app.GetTimeNow as a string. The current
                // entry moves into the folder, which is then appended.
                info.idx = string.Format("{0}", app.GetTimeNow());
                info.name = str;

                app.myListData[dataInfo.idx].folderIdx = info.idx;
                app.folderData.Add(info);
            }
        }
		
        app.SaveMyListData();
        app.SaveFolderData();
		
		refreshCallback(0, dataInfo.idx);
    }
}
