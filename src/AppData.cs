/*
 * Holds the app's shared state in one persistent singleton: the user profile, the lecture stream
 * catalog, and per-stream local playback records, time markers, my-list entries, folders, notes
 * and groups. JSON from the server or from local files is turned into these dictionaries and lists
 * by the Set* methods, using the positional _XXX_A readers (which share the arrayCounter cursor)
 * and the named _XXX_O readers. The Save* methods write the same array layouts back through
 * SaveLocalData, so each reader and writer pair must keep the same field order. streamData must be
 * filled before the dependent sets are loaded, because those drop any entry whose stream index is
 * not in it. PostRequest sends form POSTs as coroutines and checks each reply for server errors
 * and status messages, which are shown through DialogManager. Only when neither is found does it
 * pass the parsed reply to the caller.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;


/// <summary>
/// Singleton base class giving access to the one shared instance; Awake also marks it
/// DontDestroyOnLoad so the same data survives scene changes.
/// </summary>
public class AppData : Singleton<AppData>
{
    /// <summary>
    /// Guard so the setup in Awake runs once per instance even if Awake is reached again.
    /// </summary>
    protected bool _awake = false;

    /// <summary>
    /// Sent as the app_version field on every POST by StartPostRequest and written to the log by
    /// Init.
    /// </summary>
    public string appVersion = "26";
    /// <summary>
    /// Overwritten by CheckServerMessage from server_data's spec_version on any reply that carries
    /// server_data.
    /// </summary>
    public int specVersion = 0;
    /// <summary>
    /// When false, Log prints only messages passed with showFlag set.
    /// </summary>
    public bool showLog = false;

    public string start_url = "https://www.lecture-mall.example/player_00/start.php";
    public string user_url = "https://www.lecture-mall.example/player_00/profile.php";
    public string join_url = "https://www.lecture-mall.example/player_00/join.php";
    public string spec_url = "https://www.lecture-mall.example/player_00/get_spec.php";
    public string data_url = "https://www.lecture-mall.example/player_00/get_lecture.php";
    /// <summary>
    /// Target of UpdatePurchases, which reports the subscription window found in the Apple receipt.
    /// </summary>
    public string inapp_url = "https://www.lecture-mall.example/player_00/inapp.php";
    /// <summary>
    /// Base address that SetListCellInfo puts in front of a stream's image file name to download
    /// it.
    /// </summary>
    public string image_url = "http://www.lecture-mall.example/admin/data/lecimg/";

    public string test_url = "http://www.dev-studio.example/player_test/test.php";

    /// <summary>
    /// Product id that CheckExpireDate looks up in m_StoreController to find a receipt.
    /// </summary>
    public string kProductID_0000 = "nbmplayer_inapp_0001";
    public string kProductPass_0000 = "YOUR_PRODUCT_SHARED_SECRET";
    /// <summary>
    /// Dereferenced by CheckExpireDate on iPhone and OSX players with no null check, so it has to
    /// be assigned before that runs there.
    /// </summary>
    public IStoreController m_StoreController;
    public IExtensionProvider m_StoreExtensionProvider;

    public int tabIndex = 0;
    public int changeTab = -1;

    /// <summary>
    /// Combined with network reachability in isNetworkActived, and with isNetworkOn in
    /// SetListCellInfo, to decide between server work and offline data.
    /// </summary>
    public bool isLoginOn = false;
    public bool isNetworkOn = false;
    /// <summary>
    /// Set the first time an update notice is shown, so CheckServerMessage shows the update dialog
    /// at most once per run.
    /// </summary>
    public bool isUpdateChecked = false;

    /// <summary>
    /// Relative folder that holds every save file; PathForDocumentsFile places it under the
    /// platform's base directory.
    /// </summary>
    public string dataFilePath = "Data";
    public string saveFileName = "app_data.json";
    public string userFileName = "user_data.json";
    public string specFileName = "spec_data.json";
    /// <summary>
    /// Prefix for the numbered catalog files; LoadStreamData appends a four-digit index, giving
    /// stream_0000.json, stream_0001.json and so on.
    /// </summary>
    public string streamFileName = "stream_";
    public string sLocalFileName = "stream_l_data.json";
    public string folderFileName = "folder_data.json";
	public string myListFileName = "list_data.json";
    public string groupFileName = "group_data.json";
    public string noteFileName = "note_data.json";
    public string timeFileName = "time_data.json";

    /// <summary>
    /// Built in Awake from dataFilePath, e.g. "Data/Image" and "Data/Media", and always passed
    /// through PathForDocumentsFile before use.
    /// </summary>
    public string imageFilePath;
    public string mediaFilePath;

    /// <summary>
    /// Catalog keyed by stream idx. It is the master set: local playback, time, my-list and note
    /// loaders keep only entries whose idx appears here.
    /// </summary>
    public Dictionary<string, StreamInfo> streamData;       // stream data
    public Dictionary<string, StreamLocalInfo> streamLocalData;
    public Dictionary<string, StreamTimeInfo> streamTimeData;
	public Dictionary<string, MyListInfo> myListData;
    public Dictionary<string, NoteListInfo> noteListData;

    /// <summary>
    /// Holds five pages, created empty in Awake.
    /// </summary>
    public List<ListPageInfo> listData;      // list data
    public List<ThemeInfo> themeData;       // theme data
    public List<NoteInfo> noteData;         // my note data
	public List<MyFolderInfo> folderData;
	public UserInfo userData;
    public SaveDataInfo saveData;

    /// <summary>
    /// Callbacks of the request whose reply opened a server dialog; OkCallback and ErrorCallback
    /// call them once the dialog is answered.
    /// </summary>
    public DelegateHttpResult httpCallback;
    public DelegateHttpResult httpErrorCallback;

    /// <summary>
    /// Read position for the _XXX_A readers when they are called without an index; each such read
    /// uses this slot and then advances it.
    /// </summary>
    private int arrayCounter;

    public delegate void DelegateHttpResult(JSONObject obj);

    /// <summary>
    /// Chooses which Set* method LoadLocalData hands the parsed file to.
    /// </summary>
    public enum LocalDataType
    {
        User = 0,
        Spec = 1,
        Stream = 2,
        StreamL = 3,
        StreamT = 4,
        MyFolder = 5,
		MyList = 6,
        Note = 7,
        Group = 8,
    };

    /// <summary>
    /// Values compared against ListCellInfo.tab; Mylist makes SetListCellInfo show the star rating.
    /// </summary>
    public enum TabType
    {
        Mylist = 2,
        Note = 3,
        InfoPage = 4,
    };

    public enum PlayerStatus
    {
        PlayStart = 0,
        PlayEnd = 1,
        MarkerAdd = 2,
    };

    // -------------------------------------------------------------------
    //  Constructor
    // -------------------------------------------------------------------
    protected AppData () {}
    
    
    // -------------------------------------------------------------------
    //  Init data
    // -------------------------------------------------------------------
    void Awake ()
    {
        // check singleton
        if (_awake)
        {           
            // Second and later Awake calls stop here, so they never replace the collections filled
            // by earlier loads.
            return;
        }
        _awake = true;

        Log("--> AppData Awake");

        // Every collection is created here, before Init and before any loader, because the Set*
        // methods call Clear or Add on them without null checks.
        userData = new UserInfo();
        userData.InitUserInfo();

        saveData = new SaveDataInfo();
        saveData.InitSaveDataInfo();

        streamData = new Dictionary<string, StreamInfo>();
        streamLocalData = new Dictionary<string, StreamLocalInfo>();
        streamTimeData = new Dictionary<string, StreamTimeInfo>();
        myListData = new Dictionary<string, MyListInfo>();
        noteListData = new Dictionary<string, NoteListInfo>();

        themeData = new List<ThemeInfo>();
        listData = new List<ListPageInfo>();
        noteData = new List<NoteInfo> ();
        folderData = new List<MyFolderInfo>();

        // Five empty pages, each with empty category, cell and theme lists and isListed false.
        for(int i=0; i<5; i++)
        {
            ListPageInfo page = new ListPageInfo();
            page.categoryList = new List<ListCategoryInfo>();
            page.cellList = new List<ListCellInfo>();
            page.themeList = new List<ListThemeInfo>();
            page.isListed = false;
            listData.Add(page);
        }

        // Folder paths are derived here, so changing dataFilePath later does not move the image
        // and media folders.
        imageFilePath = dataFilePath + "/Image";
        mediaFilePath = dataFilePath + "/Media";

        Init();

        // Lets coroutines such as downloads and POSTs keep running while the app is not in focus.
        Application.runInBackground = true;
        GameObject.DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Resets the profile to a signed-out state: empty strings, the device's unique id, deviceType
    /// "-", zero dates and new empty lists. Because sdate and edate are zero, isPlayDateNow returns
    /// false until new dates are set. Awake calls it once, and the offline branch of LoadLocalData
    /// calls it again before it reads the saved user file.
    /// </summary>
    public void Init()
    {   
        Log("--> AppData Init : " + appVersion);

        userData.idx = String.Empty;
        userData.name = String.Empty;
        userData.userId = String.Empty;
        userData.userPass = String.Empty;
        userData.hphone = String.Empty;
        userData.deviceId = SystemInfo.deviceUniqueIdentifier;
		userData.deviceType = "-";
        userData.pushId = String.Empty;
        userData.userPass = String.Empty;
        userData.loginType = String.Empty;
        userData.sdate = 0;
        userData.edate = 0;
        userData.groupData = new List<string>();
        userData.pointData = new List<PointInfo>();
        userData.storeData = new List<StoreInfo>();
    }


    /// <summary>
    /// Updates the subscription dates from the store receipt first (this only does anything on
    /// Apple players), then tests whether the current time falls inside them.
    /// </summary>
    public bool CheckPlayDate()
    {
        CheckExpireDate();

        return isPlayDateNow();
    }

    /// <summary>
    /// Returns true only when both dates are positive and the current local time lies strictly
    /// between them. For example, with sdate 1000 and edate 2000, a time exactly at either bound
    /// counts as outside. Both bounds are converted through SecondsToDateTime, so they are local
    /// times, the same as DateTime.Now.
    /// </summary>
    public bool isPlayDateNow()
    {
        bool retVal = false;
        if(userData.sdate > 0 && userData.edate > 0)
        {
            DateTime dtNow = DateTime.Now;
            DateTime startTime = SecondsToDateTime(userData.sdate);
            DateTime endTime = SecondsToDateTime(userData.edate);
            
            retVal = startTime < dtNow && dtNow < endTime;
        }

        return retVal;
    }

    public void CheckExpireDate()
    {
        Log("====> CheckExpireDate");

        // Receipt checking runs only on iPhone and OSX players; on other platforms the stored
        // dates are left as they are.
        if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Saved so that a server report is sent only when the receipt yields a different end
            // date.
            long oldDate = userData.edate;

            Product validProduct = m_StoreController.products.WithID(kProductID_0000);

            if (validProduct != null && validProduct.hasReceipt)
            {
                // Reads the app receipt from the Apple store configuration as a base64 string and
                // decodes it for AppleReceiptParser.
                ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                var config = builder.Configure<IAppleConfiguration>();

                var receipt = System.Convert.FromBase64String(config.appReceipt);

                // Both dates are cleared first, so the search below starts from zero, and a
                // receipt with no in-app entries leaves the user with no valid play period.
                userData.sdate = 0L;
                userData.edate = 0L;

                AppleReceipt appleReceipt = new AppleReceiptParser().Parse(receipt);

                // Keeps the entry with the latest subscription expiry, and takes sdate from that
                // same entry's purchase date. For example, entries expiring at 5000 and 8000 give
                // edate 8000 and the purchase date of the second entry.
                foreach(var inApp in appleReceipt.inAppPurchaseReceipts)
                {
                    long endSec = DateTimeToSeconds(inApp.subscriptionExpirationDate);

                    if(userData.edate < endSec)
                    {
                        userData.sdate = DateTimeToSeconds(inApp.purchaseDate);
                        userData.edate = endSec;
                    }
                }
                    
                Log(string.Format("  --> CheckExpireDate UpdatePurchases : {0} ~ {1}", oldDate, userData.edate));

                // Reports to the server only when the new window is current and its end differs
                // from the one held before the check.
                if(isPlayDateNow() && oldDate != userData.edate)
                {
                    UpdatePurchases();
                }
            }
        }
    }


    /// <summary>
    /// Posts the current subscription window to inapp_url as whole Unix seconds, with mode
    /// purchases_update. PostRequest adds app_version to the form.
    /// </summary>
    public void UpdatePurchases()
    {
        Debug.LogFormat("--> UpdatePurchases [ {0} ] : {1} ~ {2}", userData.userId, userData.sdate, userData.edate);

        // Without a signed-in user id there is nothing to tie the purchase to, so no request is
        // sent.
        if(string.IsNullOrEmpty(userData.userId))
        {
            return;
        }

        WWWForm query = new WWWForm();
        query.AddField("mode", "purchases_update");
        query.AddField("buyer_id", userData.userId);
        query.AddField("start_date_s", string.Format("{0}", userData.sdate));
        query.AddField("end_date_s", string.Format("{0}", userData.edate));
        query.AddField("price", "11770");

        PostRequest(inapp_url, query, UpdatePurchasesCallback, UpdatePurchasessErrorCallback);
    }

    /// <summary>
    /// Only logs the reply; the local dates were already updated before the request.
    /// </summary>
    void UpdatePurchasesCallback(JSONObject data)
    {
        Log("--> UpdatePurchasesCallback : " + data.Print());
    }

    /// <summary>
    /// Receives null after a network or HTTP failure, or the server's error JSON after the error
    /// dialog, so it checks for null before printing.
    /// </summary>
    void UpdatePurchasessErrorCallback(JSONObject data = null)
    {
        Log("--> UpdatePurchasessErrorCallback : " + (data != null ? data.Print() : "error"));
    }


    /// <summary>
    /// Turns Unix seconds into a DateTime: the seconds are added to the epoch, and the result is
    /// then converted to local time. For example, 90 gives the epoch plus 1 minute 30 seconds,
    /// shown in the device's zone.
    /// </summary>
    public DateTime SecondsToDateTime(long seconds)
    {
        //UTC TIME
        double dSeconds = Convert.ToDouble(seconds);
        DateTime utcTime = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(dSeconds);
        //Convert to Local Time
        return TimeZone.CurrentTimeZone.ToLocalTime(utcTime);
    }

    //--------- Convert Seconds
    public long DateTimeToSeconds(DateTime sourceTime)
    {
        //UTC TIME
        TimeSpan utcTime = sourceTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));
        // Subtracts the epoch with no time-zone conversion and drops any fractional second, so the
        // input should be a UTC time; 90.9 seconds past the epoch gives 90.
        return (long)utcTime.TotalSeconds;
    }

    /// <summary>
    /// Adds a stream to the my list, or counts another view if it is already there, and then
    /// rewrites the whole list file. A new entry starts with viewCount 0, so the second call for
    /// the same idx makes it 1.
    /// </summary>
    public void AddMyListData(string idx)
    {
        // Only streams present in the catalog may be listed; other ids are logged and ignored.
        if(!streamData.ContainsKey(idx))
        {
            Log_e("--> AddMyListData Fail : " + idx);
            return;
        }

        if(myListData.ContainsKey(idx))
        {
            myListData[idx].viewCount++;
            Debug.LogFormat("--> Up MyList : {0} / view: {1}", idx, myListData[idx].viewCount);
        }
        else
        {
            MyListInfo myListInfo = new MyListInfo();
            myListInfo.idx = idx;
            myListInfo.viewCount = 0;
            myListInfo.folderIdx = string.Empty;
            myListInfo.star = 0;

            myListData.Add(idx, myListInfo);
            Debug.LogFormat("--> Add MyList : {0} / {1}", idx, myListData.Count);
        }

        // saveLocal
        SaveMyListData();
    }

    /// <summary>
    /// Removing an idx that is not present changes nothing, but the file is still rewritten.
    /// </summary>
    public void DeleteMyListData(string idx)
    {
        myListData.Remove(idx);
        Debug.LogFormat("--> Delete MyList : {0} / {1}", idx, myListData.Count);

        // saveLocal
        SaveMyListData();
    }

    /// <summary>
    /// Writes [[streamIdx, [[idx, time, text, color], ...]], ...]; SetStreamTimeData and
    /// SetStreamTimeItem read back exactly these positions.
    /// </summary>
    public void SaveStreamTimeData()
    {
        JSONObject stringAsObj = JSONObject.Create(JSONObject.Type.ARRAY);

        foreach(KeyValuePair<string, StreamTimeInfo> pair in streamTimeData)
        {
            JSONObject streamObj = JSONObject.Create(JSONObject.Type.ARRAY);
            streamObj.Add(pair.Value.idx);

            JSONObject timeObj = JSONObject.Create(JSONObject.Type.ARRAY);
            for(int i=0; i<pair.Value.timeInfo.Count; i++)
            {
                JSONObject item = JSONObject.Create(JSONObject.Type.ARRAY);
                item.Add(pair.Value.timeInfo[i].idx);
                item.Add(pair.Value.timeInfo[i].time);
                item.Add(pair.Value.timeInfo[i].text);
                item.Add(pair.Value.timeInfo[i].color);

                timeObj.Add(item);
            }

            streamObj.Add(timeObj);
            stringAsObj.Add(streamObj);
        }

        Debug.LogFormat("  --> SaveStreamTimeData : {0}", stringAsObj.Print());
        SaveLocalData(timeFileName, stringAsObj);
    }

    /// <summary>
    /// One [idx, viewCount, folderIdx, star] array per entry, in the order SetMyListData reads
    /// them.
    /// </summary>
    public void SaveMyListData()
    {
        JSONObject stringAsObj = JSONObject.Create(JSONObject.Type.ARRAY);

        foreach(KeyValuePair<string, MyListInfo> pair in myListData)
        {
            JSONObject myListObj = JSONObject.Create(JSONObject.Type.ARRAY);
            myListObj.Add(pair.Value.idx);
            myListObj.Add(pair.Value.viewCount);
            myListObj.Add(pair.Value.folderIdx);
            myListObj.Add(pair.Value.star);

            stringAsObj.Add(myListObj);
        }

        Debug.LogFormat("  --> SaveMyListData : {0}", stringAsObj.Print());
        SaveLocalData(myListFileName, stringAsObj);
    }

    /// <summary>
    /// Replaces the folder list with [idx, name, color] records. A null or empty input leaves the
    /// list empty. Folders are not checked against streamData.
    /// </summary>
    public void SetMyFolderData(JSONObject obj)
    {
        folderData.Clear();

        if(obj == null || obj.list.Count < 1)
        {
            return;
        }

        foreach(JSONObject jsonObj in obj.list)
        {
            Log(" --> add mylist : " + jsonObj.Print());
            MyFolderInfo folderInfo = new MyFolderInfo();
            folderInfo.idx = _STR_A(jsonObj, 0);
            folderInfo.name = _STR_A(jsonObj, 1);
            folderInfo.color = _STR_A(jsonObj, 2);

            folderData.Add(folderInfo);
        }
    }

    /// <summary>
    /// Rebuilds the marker table from [streamIdx, markers] records. Records for streams not in the
    /// catalog are skipped, so streamData must be loaded first.
    /// </summary>
    public void SetStreamTimeData(JSONObject obj)
    {
        streamTimeData.Clear();

        if(obj == null || obj.list.Count < 1)
        {
            return;
        }

        foreach(JSONObject jsonObj in obj.list)
        {
            string streamIdx = _STR_A(jsonObj, 0);

            if(streamData.ContainsKey(streamIdx))
            {
                AddStreamTimeData(streamIdx, jsonObj[1]);
            }
        }
    }

    /// <summary>
    /// Builds the stream's marker list and stores it. If the stream already has markers, the whole
    /// list is replaced, not merged.
    /// </summary>
    public void AddStreamTimeData(string streamIdx, JSONObject objItem)
    {
        Debug.LogFormat("--> AddStreamTimeData : {0} / {1}", streamIdx, objItem.Print());

        StreamTimeInfo timeInfo = new StreamTimeInfo();
        timeInfo.idx = streamIdx;
        timeInfo.timeInfo = SetStreamTimeItem(objItem);

        if(!streamTimeData.ContainsKey(timeInfo.idx))
        {
            streamTimeData.Add(timeInfo.idx, timeInfo);
            Log(" --> add time data : " + timeInfo.idx);            
        }
        else
        {
            streamTimeData[timeInfo.idx].timeInfo = timeInfo.timeInfo;
            Log(" --> set time data : " + streamTimeData[timeInfo.idx].timeInfo.Count);
        }
    }

    /// <summary>
    /// Turns an array of [idx, time, text, color] arrays into marker objects. A null input gives an
    /// empty list, and time is truncated to an int.
    /// </summary>
    public List<TimeIndexInfo> SetStreamTimeItem(JSONObject timeData)
    {
        List<TimeIndexInfo> timeInfo = new List<TimeIndexInfo>();
        
        if(timeData != null)
        {
            foreach(JSONObject timeNode in timeData.list)
            {
                TimeIndexInfo timeIndex = new TimeIndexInfo();
                timeIndex.idx = _STR_A(timeNode, 0);
                timeIndex.time = _INT_A(timeNode, 1);
                timeIndex.text = _STR_A(timeNode, 2);
                timeIndex.color = _STR_A(timeNode, 3);

                timeInfo.Add(timeIndex);
                Log("    --> add time : " + timeNode.Print());
            }
        }

        return timeInfo;
    }

    /// <summary>
    /// Replaces the my-list from saved [idx, viewCount, folderIdx, star] records. Entries for
    /// streams missing from streamData are dropped. If the same idx appears twice, Dictionary.Add
    /// throws.
    /// </summary>
    public void SetMyListData(JSONObject obj)
    {
		myListData.Clear();

		if(obj == null || obj.list.Count < 1)
        {
            return;
        }

		foreach(JSONObject jsonObj in obj.list)
        {
            Log(" --> add mylist : " + jsonObj.Print());
			MyListInfo listItem = new MyListInfo();
            listItem.idx = _STR_A(jsonObj, 0);
            listItem.viewCount = _INT_A(jsonObj, 1);
            listItem.folderIdx = _STR_A(jsonObj, 2);
            listItem.star = _INT_A(jsonObj, 3);

            if(streamData.ContainsKey(listItem.idx))
            {
    			myListData.Add(listItem.idx, listItem);
            }
		}
    }

    /// <summary>
    /// Returns false when the idx is not listed. Unlike DeleteMyListData it does not save, so the
    /// caller must call SaveMyListData to persist the removal.
    /// </summary>
    public bool RemoveMyListData(string idx)
    {
        if(!myListData.ContainsKey(idx))
        {
            return false;
        }

        Debug.LogFormat("--> Remove MyList : {0} / {1}", idx, myListData.Count);
        myListData.Remove(idx);
        return true;
    }

    /// <summary>
    /// One [idx, name, color] array per folder, matching SetMyFolderData.
    /// </summary>
    public void SaveFolderData()
    {
        JSONObject stringAsObj = JSONObject.Create(JSONObject.Type.ARRAY);

        foreach(MyFolderInfo folderInfo in folderData)
        {
            JSONObject folderObj = JSONObject.Create(JSONObject.Type.ARRAY);
            folderObj.Add(folderInfo.idx);
            folderObj.Add(folderInfo.name);
            folderObj.Add(folderInfo.color);

            stringAsObj.Add(folderObj);
        }

        SaveLocalData(folderFileName, stringAsObj);
    }

	public bool CheckMyListData(string idx)
    {
		return myListData.ContainsKey(idx);
	}

    /// <summary>
    /// Stores the playback record under its idx: an existing key gets the result of data.Copy(),
    /// and a new key gets the passed object. The whole table is then rewritten as [idx, url,
    /// localPath, stopTime, playCount] arrays, the layout SetStreamLocalData reads. The method
    /// returns true whatever SaveLocalData returns.
    /// </summary>
    public bool AddStreamLocalData(StreamLocalInfo data)
    {
        if(streamLocalData.ContainsKey(data.idx))
        {
            streamLocalData[data.idx] = data.Copy();
        }
        else
        {
            streamLocalData.Add(data.idx, data);
        }

        JSONObject stringAsObj = JSONObject.Create(JSONObject.Type.ARRAY);

        foreach( KeyValuePair<string, StreamLocalInfo> pair in streamLocalData )
        {
            JSONObject localObj = JSONObject.Create(JSONObject.Type.ARRAY);
            localObj.Add(pair.Value.idx);
            localObj.Add(pair.Value.url);
            localObj.Add(pair.Value.localPath);
            localObj.Add(pair.Value.stopTime);
            localObj.Add(pair.Value.playCount);

            stringAsObj.Add(localObj);
            Debug.LogFormat("--> Add StreamLocal {0} : {1} / {2}", pair.Value.idx, pair.Value.url, pair.Value.localPath);
        }

        Debug.LogFormat("  --> stringAsObj : {0}", stringAsObj.Print());
        SaveLocalData(sLocalFileName, stringAsObj);

        return true;
    }

    /// <summary>
    /// Gives every catalog stream a blank playback record keyed by its idx and discards the old
    /// ones. Nothing is written to disk here.
    /// </summary>
    public void InitStreamLocalData()
    {
        streamLocalData.Clear();

        foreach(KeyValuePair<string, StreamInfo> pair in streamData)
        {
            StreamLocalInfo localInfo = new StreamLocalInfo();
            localInfo.idx = pair.Key;

            streamLocalData.Add(pair.Key, localInfo);
        }
    }

    // -------------------------------------------------------------------
    //  Set local data
    // -------------------------------------------------------------------  
    public int SetUserData(JSONObject obj)
    {
        // Local variable that hides the specVersion field: the value is only returned, and the
        // field is left as it was.
        int specVersion = 0;
        
        Log("--> SetUserData : " + obj.Print());
        // The three blocks are optional and each is read only when present. Within a present
        // block, each listed key is read through _STR_O or _INT_O, which use GetField's result
        // directly.
        JSONObject dataObj = obj.GetField("user_data");
        if(dataObj != null)
        {
            userData.idx = _STR_O(dataObj, "idx");
            userData.status = _INT_O(dataObj, "status");
            userData.userIdx = _STR_O(dataObj, "user_idx");
        }
        JSONObject profileObj = obj.GetField("user_profile");
        if(profileObj != null)
        {
            userData.userId = _STR_O(profileObj, "id");
            userData.name = _STR_O(profileObj, "name");
            userData.icon = _STR_O(profileObj, "icon");
            userData.email = _STR_O(profileObj, "email");
            userData.memo = _STR_O(profileObj, "memo");
            userData.tphone = _STR_O(profileObj, "tphone");
            userData.hphone = _STR_O(profileObj, "hphone");
            userData.userCode = _STR_O(profileObj, "code");

            // The period is reset before parsing, so a profile without both dates leaves the user
            // with no valid play window.
            userData.sdate = 0L;
            userData.edate = 0L;
            userData.period = 0;

            string sdate = _STR_O(profileObj, "sdate");
            string edate = _STR_O(profileObj, "edate");
            if(!string.IsNullOrEmpty(sdate) && !string.IsNullOrEmpty(edate))
            {
                // The dates come in as strings of Unix seconds; long.Parse throws if either one is
                // not numeric.
                userData.sdate = long.Parse(sdate);
                userData.edate = long.Parse(edate);
                userData.period = _INT_O(profileObj, "period");
            }

            Debug.LogFormat("  --> Load Done {0} : {1}, {2} / {3}", userData.idx, userData.sdate, userData.fdate, userData.period);
        }

        JSONObject serverObj = obj.GetField("server_data");
        if(serverObj != null)
        {
            // Returns the spec version from server_data, or 0 when the reply has no server_data
            // block.
            specVersion = _INT_O(serverObj, "spec_version");
        }

        return specVersion;
    }

    /// <summary>
    /// Refills the group list. Only entries that are non-empty strings are kept; numbers and other
    /// non-string nodes are skipped.
    /// </summary>
    public void SetGroupData(JSONObject obj)
    {
        userData.groupData.Clear();

        if(obj == null || obj.list.Count < 1)
        {
            return;
        }

        foreach(JSONObject jsonObj in obj.list)
        {
            if(!string.IsNullOrEmpty(jsonObj.str))
            {
                userData.groupData.Add(jsonObj.str);
            }

            Debug.LogFormat("  --> SetGroupData : {0} / {1}", jsonObj.str, userData.groupData.Count);
        }
    }

    /// <summary>
    /// Writes the groups as a flat array of strings, the form SetGroupData reads.
    /// </summary>
    public void SaveGroupData()
    {
        JSONObject stringAsObj = JSONObject.Create(JSONObject.Type.ARRAY);

        foreach(string name in userData.groupData)
        {
            stringAsObj.Add(name);
        }

        Debug.LogFormat("  --> SaveGroupData : {0}", stringAsObj.Print());
        SaveLocalData(groupFileName, stringAsObj);
    }

    /// <summary>
    /// Clears both note tables, then reads [idx, streamIdx, text, writeTime, markPos, shareFlag]
    /// records through AddNoteData, which applies the catalog filter.
    /// </summary>
    public void SetNoteData(JSONObject obj)
    {
        noteData.Clear();
        noteListData.Clear();

        if(obj == null || obj.list.Count < 1)
        {
            return;
        }

        foreach(JSONObject jsonObj in obj.list)
        {
            NoteInfo noteInfo = new NoteInfo();
            noteInfo.idx = _STR_A(jsonObj, 0);
            noteInfo.streamIdx = _STR_A(jsonObj, 1);
            noteInfo.text = _STR_A(jsonObj, 2);
            noteInfo.writeTime = _STR_A(jsonObj, 3);
            noteInfo.markPos = _FLT_A(jsonObj, 4);
            noteInfo.shareFlag = _BOL_A(jsonObj, 5);

            AddNoteData(noteInfo);
        }
    }

    /// <summary>
    /// Notes whose stream is not in the catalog are dropped without a message. The first note for a
    /// stream also creates its per-stream entry, with index equal to the number of streams seen so
    /// far. For example, notes for A, B, A give A index 0 and B index 1. The entry's idx is the
    /// current Unix second, so entries created in the same second share it.
    /// </summary>
    public void AddNoteData(NoteInfo newNote)
    {
        if(streamData.ContainsKey(newNote.streamIdx))
        {
            Log(" --> add newNote : " + newNote.streamIdx);
            noteData.Add(newNote);

            if(!noteListData.ContainsKey(newNote.streamIdx))
            {
                NoteListInfo noteListInfo = new NoteListInfo();
                noteListInfo.idx = string.Format("{0}", GetTimeNow());
                noteListInfo.streamIdx = newNote.streamIdx;
                noteListInfo.index = noteListData.Count;
                noteListInfo.counter = 0;

                noteListData.Add(noteListInfo.streamIdx, noteListInfo);
                Log("   --> add note list local : " + noteListData.Count);
            }
        }
    }

    /// <summary>
    /// One [idx, streamIdx, text, writeTime, markPos, shareFlag] array per note, matching
    /// SetNoteData.
    /// </summary>
    public void SaveNoteData()
    {
        JSONObject stringAsObj = JSONObject.Create(JSONObject.Type.ARRAY);

        foreach(NoteInfo noteInfo in noteData )
        {
            JSONObject logObj = JSONObject.Create(JSONObject.Type.ARRAY);
            logObj.Add(noteInfo.idx);
            logObj.Add(noteInfo.streamIdx);
            logObj.Add(noteInfo.text);
            logObj.Add(noteInfo.writeTime);
            logObj.Add(noteInfo.markPos);
            logObj.Add(noteInfo.shareFlag);

            stringAsObj.Add(logObj);
        }

        SaveLocalData(noteFileName, stringAsObj);
    }

    /// <summary>
    /// Replaces the playback table from saved [idx, url, localPath, stopTime, playCount] records,
    /// keeping only streams in the catalog. A repeated idx makes Dictionary.Add throw.
    /// </summary>
    public void SetStreamLocalData(JSONObject obj)
    {
        streamLocalData.Clear();

        if(obj == null || obj.list.Count < 1)
        {
            return;
        }

        foreach(JSONObject jsonObj in obj.list)
        {
            Log(" --> add stream local : " + jsonObj.Print());
            StreamLocalInfo info = new StreamLocalInfo();
            info.idx = _STR_A(jsonObj, 0);
            info.url = _STR_A(jsonObj, 1);
            info.localPath = _STR_A(jsonObj, 2);
            info.stopTime = _INT_A(jsonObj, 3);
            info.playCount = _INT_A(jsonObj, 4);

            if(streamData.ContainsKey(info.idx))
            {
                streamLocalData.Add(info.idx, info);
            }
        }
    }

    /// <summary>
    /// Adds catalog records to streamData without clearing it first, so LoadStreamData can add
    /// several files in turn. Each record is read field by field through the shared cursor, 22
    /// slots in a fixed order: idx, title, content, store text, three image names, view count,
    /// link, create time, update time, four Y/N flags, six values and a category code.
    /// </summary>
    public void SetStreamData(JSONObject obj)
    {
        if( obj != null && obj.list != null )
        {
            Log("--> SetStreamData : " + obj.Print());

            foreach ( JSONObject jsonObj in obj.list )
            {
                // The cursor must return to slot 0 for each record, or the fields of one record
                // would shift into the next.
                InitArrayCounter ();

                try
                {
                    StreamInfo streamInfo = new StreamInfo();
                    streamInfo.Init();

                    streamInfo.idx = _STR_A(jsonObj);
                    // Records with an empty idx, or with an idx already loaded, are skipped; the
                    // first copy of an idx wins.
                    if(streamInfo.idx == null || streamInfo.idx.Length < 1 || streamData.ContainsKey(streamInfo.idx))
                    {
                        continue;
                    }

                    streamInfo.title = StripHTML(_STR_A(jsonObj));
                    streamInfo.content = StripHTML(_STR_A(jsonObj));
                    streamInfo.storeText = StripHTML(_STR_A(jsonObj));
                    streamInfo.image_S = _STR_A(jsonObj);
                    streamInfo.image_M = _STR_A(jsonObj);
                    streamInfo.image_L = _STR_A(jsonObj);
                    streamInfo.viewCount = _INT_A(jsonObj);
                    streamInfo.linkUrl = _STR_A(jsonObj);
                    streamInfo.createTime = _STR_A(jsonObj);
                    streamInfo.updateTime = _STR_A(jsonObj);

                    for(int a=0; a<4; a++)
                    {
                        bool flag = _BOY_A(jsonObj);
                        streamInfo.flags.Add(flag);
                    }
                    for(int a=0; a<6; a++)
                    {
                        string value = _STR_A(jsonObj);
                        streamInfo.values.Add(value);
                    }

                    string catIndex = _STR_A(jsonObj);
                    // A code shorter than six characters is replaced by the fixed default, which
                    // splits into 10, 0, 0.
                    if( catIndex == null || catIndex.Length < 6 )
                    {
                        catIndex = "100000";    // error
                    }

                    // Splits the first six characters into three two-digit numbers, e.g. "010203"
                    // gives 1, 2, 3. Non-digits make int.Parse throw, and the catch below then
                    // skips the record.
                    for(int a=0; a<3; a++)
                    {
                        int value = int.Parse(catIndex.Substring(a*2, 2));
                        streamInfo.category.Add(value);
                    }

                    // Adding is the last step, so a record that fails anywhere above is never half
                    // added.
                    streamData.Add( streamInfo.idx, streamInfo );
                }
                catch (Exception e)
                {
                    Debug.LogFormat("-- > stream data Error : {0}", e.Message);
                    continue;
                }
            }
        }

        Log("=============> stream count : " + streamData.Count);
    }

    /// <summary>
    /// Replaces a fixed set of entities and tags: line breaks become newlines, strong becomes the
    /// bold tag, and the others are removed. Closing tags for font, div and span are listed here
    /// because StripHTMLWord only removes opening tags that begin with those names. A null source
    /// throws on the first Replace.
    /// </summary>
    public string StripHTML(string source)
    {
        source = source.Replace("&nbsp;", " ");
        source = source.Replace("<hr />", string.Empty);
        source = source.Replace("<br />", "\n");
        source = source.Replace("<br>", "\n");
        source = source.Replace("<p>", string.Empty);
        source = source.Replace("</p>", string.Empty);
        source = source.Replace("<div>", string.Empty);
        source = source.Replace("</div>", string.Empty);
        source = source.Replace("</font>", string.Empty);
        source = source.Replace("<span>", string.Empty);
        source = source.Replace("</span>", string.Empty);
        source = source.Replace("<strong>", "<b>");
        source = source.Replace("</strong>", "</b>");

        return StripHTMLWord(source);
    }

    /// <summary>
    /// Removes every opening tag whose name begins with font, div or span, including its
    /// attributes, and leaves all other tags. The match is ordinal, case-sensitive and by prefix.
    /// </summary>
    public string StripHTMLWord(string source)
    {
        // Text with no '<' is returned unchanged without scanning.
        int point = source.IndexOf('<');

        if(point < 0)
        {
            return source;
        }


        Log("---> StripHTMLWord : " + source);
        string[] arrayText = {"font", "div", "span"};

        int cnt = 0;
        do
        {
            int tag_s = source.IndexOf('<', cnt);
            if(tag_s < 0)
            {
                break;
            }

            for(int i=0; i<arrayText.Length; i++)
            {
                if(String.CompareOrdinal (source, tag_s + 1, arrayText[i], 0, arrayText[i].Length) == 0)
                {
                    // For "<font color=red>Hi", the tag starts at 0 and its '>' is at 15, so 16
                    // characters are removed and "Hi" remains. If no '>' follows, nothing is
                    // removed.
                    cnt = source.IndexOf ('>', tag_s);
                    if(cnt >= 0)
                    {
                        source = source.Remove (tag_s, (cnt-tag_s+1));
                        // Steps back one place so the scan resumes where the removed tag began,
                        // which catches a tag that directly follows it.
                        tag_s--;
                    }
                    break;
                }
            }

            cnt = tag_s + 1;
        }while(cnt < source.Length);

        return source;
    }


    /// <summary>
    /// Current UTC time as whole Unix seconds.
    /// </summary>
    public long GetTimeNow()
    {
        return (long)(DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0)).TotalSeconds;
    }

    /// <summary>
    /// Builds a note label from an optional "[ mm:ss ] " position prefix followed by the write time
    /// as a local date and time.
    /// </summary>
    public string GetNoteTimeString(NoteInfo noteInfo)
    {
        string retVal = string.Empty;
        string noteTime = string.Empty;

        if(noteInfo.markPos > 0)
        {
            // markPos is a float: 125.4 gives minutes 2 and a remainder of 5.4, which is shown as
            // "[ 02:05 ] ". A position of 0 or less gets no prefix.
            retVal = string.Format("[ {0:00}:{1:00} ] ", (int)(noteInfo.markPos/60), noteInfo.markPos%60);
        }

        if(!string.IsNullOrEmpty(noteInfo.writeTime) && noteInfo.writeTime.Length > 0)
        {
            // writeTime holds Unix seconds as text; long.Parse throws if it is not numeric.
            long dateSecond = long.Parse(noteInfo.writeTime);
            DateTime dtTime = SecondsToDateTime(dateSecond);
            noteTime = dtTime.ToString("yyyy년 MM월 dd일 HH:mm");
        }

        return string.Format("{0}{1}", retVal, noteTime);
    }

    /// <summary>
    /// Replaces themeData only when the spec has a theme_data array; otherwise the current themes
    /// stay.
    /// </summary>
    public void SetSpecData(JSONObject obj)
    {
        if( obj == null || obj.list == null )
        {
            return;
        }

        JSONObject themeObj = obj.GetField("theme_data");

        if(themeObj != null && themeObj.list != null)
        {
            themeData.Clear();

            foreach(JSONObject cObj in themeObj.list)
            {
                ThemeInfo themeInfo = new ThemeInfo();
                themeInfo.Init();
                themeInfo.idx = _STR_A(cObj, 0);
                themeInfo.title = _STR_A(cObj, 1);

                for(int a=0; a<3; a++)
                {
                    // The first six characters of a theme idx give three two-digit category
                    // numbers, e.g. "030100" gives 3, 1, 0. Unlike SetStreamData there is no
                    // default and no catch, so a short or non-numeric idx throws out of this
                    // method and leaves themeData partly filled.
                    int theme = int.Parse(themeInfo.idx.Substring(a*2, 2));
                    themeInfo.category.Add(theme);
                }

                Log(" --> add category_data : " + cObj.Print());
                themeData.Add(themeInfo);
            }

            Log(" --> theme : " + themeData.Count);
        }
    }

    public bool CheckNewStream(string idx)
    {
        return false;
    }

    public bool CheckNewTheme(string idx)
    {
        return false;
    }


    /// <summary>
    /// Must be called before reading each record with cursor-based reads.
    /// </summary>
    public void InitArrayCounter ()
    {
        arrayCounter = 0;
    }


    public string _STR_A (JSONObject data, int index = -1)
    {
        // An explicit index reads that slot; otherwise the cursor slot is read and the cursor
        // advances. A node with no string value gives an empty string.
        string retVal = index >= 0 ? data[index].str : data[arrayCounter++].str;
        return retVal != null ? retVal : string.Empty;
    }

    public int _INT_A (JSONObject data, int index = -1)
    {
        // The Count guard, which returns 0, applies only to explicit indexes; cursor reads always
        // read a slot and advance. The number is truncated, so 3.9 gives 3.
        return index >= data.Count ? 0 : ( ( index >= 0 ) ? (int)data[index].n : (int)data[arrayCounter++].n );
    }

    public long _LON_A (JSONObject data, int index = -1)
    {
        return index >= data.Count ? 0 : ( ( index >= 0 ) ? (long)data[index].n : (long)data[arrayCounter++].n );
    }

    public float _FLT_A (JSONObject data, int index = -1)
    {
        return index >= data.Count ? 0 : ( ( index >= 0 ) ? data[index].f : data[arrayCounter++].f );
    }

    public bool _BOL_A (JSONObject data, int index = -1)
    {
        return index >= data.Count ? false : ( ( index >= 0 ) ? data[index].b : data[arrayCounter++].b );
    }


    //--- Y/N
    public bool _BOY_A (JSONObject data, int index = -1)
    {
        // Uses one slot like _STR_A. Only "Y" or "y" gives true; an empty or any other value gives
        // false.
        string flag = _STR_A (data, index);
        return flag == "Y" || flag == "y";
    }

    public Color32 _COL_A (JSONObject data, int index = -1)
    {
        // The slot holds a JSON array as a string. Missing channels default to 0 and missing alpha
        // to 255, so "[255,128,0]" gives (255,128,0,255).
        JSONObject colorObj = _ARR_A (data, index);
        int color_r = colorObj.list.Count > 0 ? (byte)colorObj[0].n : 0;
        int color_g = colorObj.list.Count > 1 ? (byte)colorObj[1].n : 0;
        int color_b = colorObj.list.Count > 2 ? (byte)colorObj[2].n : 0;
        int color_a = colorObj.list.Count > 3 ? (byte)colorObj[3].n : 255;

        return new Color32 ((byte)color_r, (byte)color_g, (byte)color_b, (byte)color_a);
    }

    public JSONObject _ARR_A (JSONObject data, int index = -1)
    {
        // Removes a backslash that comes before any character in the listed set and keeps the
        // character, then parses the result as JSON.
        return new JSONObject (Regex.Replace (index >= 0 ? data[index].str : data[arrayCounter++].str,
            "(\\\\)([\\000\\010\\011\\012\\015\\032\\042\\047\\134\\140])", "$2" ), -2, true, true);
    }


    public string _STR_O (JSONObject data, string name)
    {        
        // Reads the named field directly; a field without a string value gives an empty string.
        string retVal = data.GetField(name).str;
        return retVal != null ? retVal : string.Empty;
    }

    public int _INT_O (JSONObject data, string name)
    {
        // Truncates toward zero, so 2.7 gives 2.
        return (int)data.GetField(name).n;
    }

    public float _FLT_O (JSONObject data, string name)
    {
        // Passes the value through short, so the fraction is lost: 3.7 gives 3.
        return (short)data.GetField(name).f;
    }

    public bool _BOL_O (JSONObject data, string name)
    {
        return data.GetField(name).b;
    }

    public Color32 _COL_O (JSONObject data, string name)
    {
        // Same defaults as _COL_A, but reads the array string from a named field.
        JSONObject colorObj = _ARR_O (data, name);
        int color_r = colorObj.list.Count > 0 ? (byte)colorObj[0].n : 0;
        int color_g = colorObj.list.Count > 1 ? (byte)colorObj[1].n : 0;
        int color_b = colorObj.list.Count > 2 ? (byte)colorObj[2].n : 0;
        int color_a = colorObj.list.Count > 3 ? (byte)colorObj[3].n : 255;

        return new Color32 ((byte)color_r, (byte)color_g, (byte)color_b, (byte)color_a);
    }

    public JSONObject _ARR_O (JSONObject data, string name)
    {
        return new JSONObject (Regex.Replace (data.GetField(name).str,
            "(\\\\)([\\000\\010\\011\\012\\015\\032\\042\\047\\134\\140])", "$2" ), -2, true, true);
    }

    public bool isNetworkActived()
    {
        // Reachability is checked again on each call and stored in isNetworkOn; the result needs
        // both that and the login flag.
        isNetworkOn = Application.internetReachability != NetworkReachability.NotReachable;
        return isLoginOn && isNetworkOn;
    }

    /// <summary>
    /// Offline, the core data (app settings, user, spec and catalog) comes from disk; online, it is
    /// expected to be filled already. After that, the per-user files are always loaded, and they
    /// must follow the catalog because each of them filters by streamData.
    /// </summary>
    public void LoadLocalData()
    {
        if(!isNetworkActived())
        {
            Log(" --> Load Offline Data");
            Init();
            LoadAppData();
            LoadLocalData(userFileName, LocalDataType.User);
            LoadLocalData(specFileName, LocalDataType.Spec);
            LoadStreamData();
        }

        LoadLocalData(sLocalFileName, LocalDataType.StreamL);
        LoadLocalData(timeFileName, LocalDataType.StreamT);
        LoadLocalData(folderFileName, LocalDataType.MyFolder);
        LoadLocalData(myListFileName, LocalDataType.MyList);
        LoadLocalData(noteFileName, LocalDataType.Note);
        LoadLocalData(groupFileName, LocalDataType.Group);
    }

    /// <summary>
    /// Reloads the catalog from stream_0000.json upward and stops at the first missing number, so a
    /// gap hides later files. It returns false only when stream_0000.json does not exist. An
    /// existing but empty file still counts as loaded.
    /// </summary>
    public bool LoadStreamData()
    {
        streamData.Clear();

        int fileIndex = 0;
        while(true)
        {
            string fileName = streamFileName + string.Format("{0:0000}.json", fileIndex);
            if(!LoadLocalData(fileName, LocalDataType.Stream))
            {
                if(fileIndex < 1)
                {
                    return false;
                }

                break;
            }

            Log("--> Load Stream " + fileIndex + " : " + fileName);

            // Stops after 9999 files, the last index the four-digit name can hold.
            if((++fileIndex) >= 9999)
            {
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false when the file is missing. An empty file still returns true and leaves saveData
    /// as it was; otherwise JsonUtility builds a new SaveDataInfo from the text.
    /// </summary>
    public bool LoadAppData()
    {
        string path = PathForDocumentsFile(dataFilePath + "/" + saveFileName);

        if(!File.Exists(path))
        {
            Log("  ~~~> LoadAppData Failed : " + path);
            return false;
        }

        FileStream fileStream = new FileStream(path, FileMode.Open);
        if(fileStream != null)
        {
            StreamReader reader = new StreamReader(fileStream);
            if(reader != null)
            {
                string jsonString = reader.ReadToEnd();

                Log("  --> LoadGameData Done : " + jsonString);
                if(jsonString.Length > 0)
                {
                    saveData = JsonUtility.FromJson<SaveDataInfo>(jsonString);
                }

                reader.Close();
                fileStream.Close();

                return true;
            }
        }     

        return false;
    }

    /// <summary>
    /// FileMode.Create replaces any existing file. The Data folder must already exist (see
    /// CheckAndCreateFolders), or FileStream throws.
    /// </summary>
    public bool SaveAppData()
    {
        string path = PathForDocumentsFile(dataFilePath + "/" + saveFileName);

        FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);

        if(fileStream != null)
        {
            StreamWriter writer = new StreamWriter(fileStream);
            if(writer != null)
            {
                string jsonString = JsonUtility.ToJson(saveData);

                writer.WriteLine(jsonString);
                writer.Close();
                fileStream.Close();

                Log("  --> SaveAppData Done : " + path);

                return true;
            }
        }     

        return false;
    }

    /// <summary>
    /// Returns true whenever the file exists and could be read, even if it is empty or if the Set*
    /// method ignores its content. Each Set* method clears its own target first, so loading
    /// replaces that data rather than adding to it, except for the catalog.
    /// </summary>
    public bool LoadLocalData(string fileName, LocalDataType setType)
    {
        string path = PathForDocumentsFile(dataFilePath + "/" + fileName);

        if(!File.Exists(path))
        {
            Log("  ~~~> LoadLocalData Failed : " + path);
            return false;
        }

        FileStream fileStream = new FileStream(path, FileMode.Open);
        if(fileStream != null)
        {
            StreamReader reader = new StreamReader(fileStream);
            if(reader != null)
            {
                string jsonString = reader.ReadToEnd();

                if(jsonString.Length > 0)
                {
                    JSONObject jsonObj = new JSONObject (jsonString, -2, true, true);
                    Log("  --> LoadLocalData Done : " + jsonObj.Print());

                    switch(setType)
                    {
                    case LocalDataType.User:
                        SetUserData(jsonObj);
                        break;

                    case LocalDataType.Spec:
                        SetSpecData(jsonObj);
                        break;

                    case LocalDataType.Stream:
                        SetStreamData(jsonObj);
                        break;

                    case LocalDataType.StreamL:
                        SetStreamLocalData(jsonObj);
                        break;

                    case LocalDataType.StreamT:
                        SetStreamTimeData(jsonObj);
                        break;

                    case LocalDataType.MyFolder:
                        SetMyFolderData(jsonObj);
                        break;

                    case LocalDataType.MyList:
                        SetMyListData(jsonObj);
                        break;

                    case LocalDataType.Note:
                        SetNoteData(jsonObj);
                        break;

                    case LocalDataType.Group:
                        SetGroupData(jsonObj);
                        break;
                    }
                }

                reader.Close();
                fileStream.Close();

                return true;
            }
        }     

        return false;
    }

    /// <summary>
    /// Overwrites the file with the printed JSON and a trailing newline. Like SaveAppData, it needs
    /// the Data folder to exist already.
    /// </summary>
    public bool SaveLocalData(string fileName, JSONObject obj)
    {
        string path = PathForDocumentsFile(dataFilePath + "/" + fileName);
        Log("--> SaveLocalData Ready : " + path);

        FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);

        if(fileStream != null)
        {
            StreamWriter writer = new StreamWriter(fileStream);
            if(writer != null)
            {
                string jsonString = obj.Print();

                writer.WriteLine(jsonString);
                writer.Close();
                fileStream.Close();

                return true;
            }
        }     

        return false;
    }

    /// <summary>
    /// Full path of a file in the media folder, e.g. Data/Media/name under the platform's base
    /// directory.
    /// </summary>
    public string GetStreamLocalPath(string fileName)
    {
        string filePath = PathForDocumentsFile(mediaFilePath + "/" + fileName);      
        return filePath;
    }

    /// <summary>
    /// Creates the data, image and media folders if they are missing; it should run before any save
    /// or image download.
    /// </summary>
    public void CheckAndCreateFolders()
    {
        string[] pathArray = { dataFilePath, imageFilePath, mediaFilePath };

        for(int a=0; a<pathArray.Length; a++)
        {
            string folderPath = PathForDocumentsFile(pathArray[a]);

            if(!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory (folderPath);
            }
        }
    }

    /// <summary>
    /// Finds the base directory for each platform. iPhone uses persistentDataPath. Android uses its
    /// parent, e.g. "/a/b/files" becomes "/a/b". Every other platform uses Application.dataPath.
    /// </summary>
    public string PathForDocumentsFile(string filename)
    {
        // Phone
        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            return path;            
        }

        // Android
        if(Application.platform == RuntimePlatform.Android)
        {
            string path = Application.persistentDataPath;
            path = path.Substring(0, path.LastIndexOf('/'));
            return Path.Combine(path, filename);
        }

        return Application.dataPath + "/" + filename;
    }

    /// <summary>
    /// Does nothing when the cell has no Image to fill; otherwise it starts the WWW-based download
    /// coroutine.
    /// </summary>
    public void ImageDownLoad(ListImageDownloadInfo cellInfo)
    {
        if( cellInfo.picture == null )
        {
            return;
        }

        StartCoroutine(DoImageDownLoad(cellInfo));
    }


    /// <summary>
    /// Checks the local path against the image folder, then downloads to disk and loads the image
    /// through RemoteFile before assigning the sprite.
    /// </summary>
    private IEnumerator DoImageDownLoad2(ListImageDownloadInfo cellInfo)
    {
        string downloadUrl = cellInfo.targetUrl + cellInfo.fileName;
        string localPath = PathForDocumentsFile(imageFilePath + "/" + cellInfo.fileName);

        if(!IsPathInFolder(localPath, imageFilePath))
        {
            Log_w("   --> DownLoad path rejected : " + localPath);
            yield break;
        }

        RemoteFile rf = new RemoteFile(downloadUrl, localPath);

        yield return StartCoroutine (rf.Download());
        yield return StartCoroutine (rf.LoadLocalImage());

        Log("   --> DownLoad Done : " + localPath);
        cellInfo.picture.sprite = rf.LocalSprite;
        rf.UnloadLocalBundle();
    }

    /// <summary>
    /// Fetches targetUrl plus fileName. On success it shows the image at once and stores the raw
    /// bytes in the image folder, so later calls can load it from disk. The callback runs after the
    /// request is disposed, on failure as well as success.
    /// </summary>
    private IEnumerator DoImageDownLoad (ListImageDownloadInfo cellInfo)
    {
        string url = cellInfo.targetUrl + cellInfo.fileName;
        WWW www = new WWW (url);

        yield return www;

        if( cellInfo.picture != null && string.IsNullOrEmpty(www.error) )
        {
            // The 4x4 size is only a starting size; LoadImageIntoTexture resizes the texture to
            // the downloaded image.
            Texture2D loadTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            www.LoadImageIntoTexture(loadTexture);

            cellInfo.picture.sprite = Sprite.Create(loadTexture, new Rect(0, 0, loadTexture.width, loadTexture.height), new Vector2(0f, 0f));
            
            string path = PathForDocumentsFile(imageFilePath + "/" + cellInfo.fileName);
            // A file name containing parent-folder steps could resolve outside the image folder;
            // such paths are logged and the bytes are not written.
            if(IsPathInFolder(path, imageFilePath))
            {
                Log("   --> DownLoad Done : " + path);
                File.WriteAllBytes(path, www.bytes);
            }
            else
            {
                Log_w("   --> DownLoad path rejected : " + path);
            }
            
        }
        else
        {
            Debug.LogFormat("   --> DownLoad fail : {0} / {1}", www.error, url);
        }
        www.Dispose();

        // Update
        if(cellInfo.callback != null)
        {
            cellInfo.callback(cellInfo);
        }
    }

    private bool IsPathInFolder(string path, string folder)
    {
        // Adds a trailing separator so a sibling such as ".../Image2/x" does not match the folder
        // ".../Image".
        string basePath = Path.GetFullPath(PathForDocumentsFile(folder)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
    }

    public bool CheckLocalImage(string imagePath)
    {
        string path = PathForDocumentsFile(imagePath);
        return File.Exists(path);
    }

    /// <summary>
    /// Returns null when the file is missing; the 2x2 texture takes on the image's real size in
    /// LoadImage.
    /// </summary>
    public Texture2D LoadImageTexture(string imagePath)
    {
        string path = PathForDocumentsFile(imagePath);
        Texture2D texture = null;
        
        if(File.Exists(path))
        {
            byte[] bytes = File.ReadAllBytes(path);
            texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
        }

        return texture;
    }

    // temp code
    public void ApplicationExit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Loads every sprite at the Resources path on each call and returns the first one with a
    /// matching name, or null.
    /// </summary>
    public Sprite getSpriteFromAtlas( string atlasPath ,  string name )
    {
        Sprite[] cSprites;

        //atlas resources load
        cSprites = Resources.LoadAll<Sprite>(atlasPath );

        //atlas textures find sprite search
        foreach( Sprite cSprite in cSprites )
        {
            if( cSprite.name == name )
            {
                return cSprite;
            }
        }

        return null;
    }

    public void SetListCellInfo(ListCellInfo newCell, string itemIdx, bool listType = false)
    {
        // The idx must be in streamData, or the indexer throws KeyNotFoundException.
        StreamInfo info = streamData[itemIdx];

        newCell.idx = info.idx;
        newCell.title.text = info.title;
        newCell.desc.text = info.content;

        // Produces "[ values[0] ] updateTime values[1]" from the record's free-form values.
        newCell.info.text = "[ " + info.values[0] + " ] " + info.updateTime + " " + info.values[1];

        // On the my-list tab the star count is read from myListData, so the stream must also be
        // listed there.
        if(newCell.tab == (int)TabType.Mylist)
        {
            newCell.star.SetActive(true);
            StarCounter star = (StarCounter)newCell.star.GetComponent("StarCounter");
            star.SetStarType(StarCounter.StarType.Border);
            star.SetStarCount(myListData[info.idx].star);
        }

        // List layout uses the medium image, and every other layout uses the small one; a stream
        // without that image keeps the cell's current picture.
        string fileName = listType ? info.image_M : info.image_S;
        if(fileName == null || fileName.Length < 1)
        {
            return;
        }

        string imagePath = imageFilePath + "/" + fileName;

        // Online with no cached copy, the image is downloaded and set later by the coroutine. With
        // a cached copy, it is loaded from disk. Offline with no copy, the picture is faded to 10
        // percent alpha.
        if(isLoginOn && isNetworkOn && !CheckLocalImage(imagePath))
        {
            ImageDownLoad(new ListImageDownloadInfo(image_url, fileName, newCell.picture, null));
        }
        else if(CheckLocalImage(imagePath))
        {
            Texture2D imageTexture = LoadImageTexture(imagePath);
            newCell.picture.sprite = Sprite.Create(imageTexture, new Rect(0, 0, imageTexture.width, imageTexture.height), new Vector2(0f, 0f));
        }
        else
        {
            newCell.picture.color = new Color(1f, 1f, 1f, 0.1f);
        }
    }

    /// <summary>
    /// Case-insensitive colour names; an empty or unknown name gives light grey (220,220,220).
    /// </summary>
    public Color32 GetColorFromText(string colorText)
    {
        if(!String.IsNullOrEmpty(colorText))
        {
            switch(colorText.ToLower())
            {
            case "red":
                return new Color32 (200, 0, 0, 255);

            case "green":
                return new Color32 (0, 200, 0, 255);

            case "blue":
                return new Color32 (0, 0, 200, 255);

            case "yellow":
                return new Color32 (200, 200, 10, 255);

            case "brown":
                return new Color32 (200, 100, 50, 255);

            case "grey":
                return new Color32 (150, 150, 150, 255);

            case "darkgrey":
                return new Color32 (55, 55, 55, 255);

            case "purple":
                return new Color32 (200, 0, 200, 255);
            }
        }

        return new Color32 (220, 220, 220, 255);
    }

    /// <summary>
    /// Starts the request and returns at once; the result arrives only through the callbacks.
    /// </summary>
    public void PostRequest(string url, WWWForm bodyJsonString, DelegateHttpResult callback, DelegateHttpResult errorCallback = null, string header = null, string headerValue = null)
    {
        StartCoroutine(StartPostRequest(url, bodyJsonString, callback, errorCallback, header, headerValue));
    }

    private IEnumerator StartPostRequest(string url, WWWForm bodyJsonString, DelegateHttpResult callback, DelegateHttpResult errorCallback = null, string header = null, string headerValue = null)
    {
        // add default
        Log("-----> PostRequest : " + url);
        // Adds to the caller's form, so sending the same WWWForm again would carry this field
        // twice.
        bodyJsonString.AddField("app_version", appVersion);
        
        using (UnityWebRequest request = UnityWebRequest.Post(url, bodyJsonString))
        {
            if(header != null && headerValue != null)
            {
                request.SetRequestHeader(header, headerValue);
            }

            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Transport and HTTP failures call errorCallback with null and show no dialog.
            if(request.isNetworkError || request.isHttpError)
            {
                Log("  ==> Error: " + request.downloadHandler.text);
                if(errorCallback != null)
                {
                    errorCallback(null);
                }
            }
            else
            {
                // The reply body is URL-decoded as UTF-8 before it is parsed as JSON.
                string resultText = WWW.UnEscapeURL(request.downloadHandler.text, System.Text.Encoding.UTF8);
                Log("  ==> resultText: " + resultText);

                JSONObject jsonResult = new JSONObject (resultText, -2, true, true);

                // The error check runs first, so a reply with error_code never reaches the
                // server-message check. The success callback runs only when neither check opens a
                // dialog.
                if(CheckServerError(jsonResult) == false && CheckServerMessage(jsonResult) == false)
                {
                    Log("  --> callback");
                    if(callback != null)
                    {
                        callback(jsonResult);                    
                    }
                }
                else
                {
                    // Kept only for the dialog just shown, which answers this request.
                    httpCallback = callback;
                    httpErrorCallback = errorCallback;
                }
            }
        }
    }

    /// <summary>
    /// Any reply that has an error_code field is treated as failed. The reply is handed to
    /// DialogManager so that ErrorCallback can pass it on after the user presses OK.
    /// </summary>
    bool CheckServerError(JSONObject obj)
    {
        if(obj.GetField("error_code") == null)
        {
            return false;
        }

        Debug.LogFormat("~~~> ServerError {0} : {1}", obj.GetField("error_code").str, obj.GetField("error_msg").str);

        DialogManager.Instance.SetJsonData(obj);
        DialogManager.Instance.ShowDialogOk("Server Error", obj.GetField("error_msg").str, ErrorCallback);

        return true;
    }

    bool CheckServerMessage(JSONObject obj)
    {
        // Replies without server_data pass straight through to the caller.
        if(obj.GetField("server_data") == null)
        {
            return false;
        }

        JSONObject serverData = obj.GetField("server_data");
        Log("--> server_data : " + serverData.Print());

        // Each of these fields is read directly, so a server_data block must contain all of them.
        int service_status = (int)serverData.GetField("status").n;
        int update_flag = (int)serverData.GetField("update_flag").n;
        specVersion = (int)serverData.GetField("spec_version").n;
        string update_notice = serverData.GetField("update_notice").str;
        string server_title = serverData.GetField("server_title").str;
        string server_message = serverData.GetField("server_msg").str;

        // Status 0 means the service is down: the message is shown, and OK quits the app.
        if(service_status == 0)     // down all
        {
            Debug.LogFormat(" ~~> server DOWN !! : {0}", update_notice);
            DialogManager.Instance.ShowDialogOk(server_title, server_message, ExitCallback);
            return true;
        }

        // Votes are stored before the update check, so they are kept even when an update dialog
        // stops the callback.
        JSONObject vote_data = _ARR_O(serverData, "vote_data");
        Log("  --> voteData : " + vote_data.Print());

        if(vote_data != null && vote_data.list != null)
        {
            saveData.voteData.Clear();
            foreach(JSONObject voteTitle in vote_data.list)
            {
                saveData.voteData.Add(voteTitle.str);
            }
        }

        // An update_flag of 1 shows the notice, and OK then delivers the reply to the caller
        // through OkCallback. A value of 2 or more shows the notice and quits on OK.
        if(update_flag > 0 && !isUpdateChecked)   // update
        {
            Debug.LogFormat(" ~~> app UPDATE !! {0} : {1}", update_flag, update_notice);
            isUpdateChecked = true;
            DialogManager.Instance.SetJsonData(obj);
            if(update_flag > 1)
            {
                DialogManager.Instance.ShowDialogOk(server_title, update_notice, ExitCallback);
            }
            else
            {
                DialogManager.Instance.ShowDialogOk(server_title, update_notice, OkCallback);
            }
            return true;
        }        

        return false;
    }

    /// <summary>
    /// Every exit path ends here, quitting the application after a blocking dialog.
    /// </summary>
    private void ExitCallback(DialogManager.BtnActionType actionType)
    {
        Log("-----> ExitCallback : " + actionType);
        ApplicationExit();
    }

    /// <summary>
    /// If the failed request supplied an error callback, it receives the server's error JSON kept
    /// by DialogManager; otherwise the app quits.
    /// </summary>
    private void ErrorCallback(DialogManager.BtnActionType actionType)
    {
        Log("-----> ErrorCallback : " + actionType);

        if(httpErrorCallback != null)
        {
            httpErrorCallback(DialogManager.Instance.jsonData);
        }
        else
        {
            ExitCallback(actionType);
        }
    }

    /// <summary>
    /// Passes the reply that opened the update notice to the stored success callback, so the
    /// request finishes after the user confirms.
    /// </summary>
    private void OkCallback(DialogManager.BtnActionType actionType)
    {
        Log("-----> OkCallback : " + DialogManager.Instance.jsonData.Print());
        httpCallback(DialogManager.Instance.jsonData);
    }    


    /// <summary>
    /// Debug output that can be turned on everywhere with showLog, or for a single call with
    /// showFlag.
    /// </summary>
    public void Log(string msg, bool showFlag = false)
    {
        if(showLog || showFlag)
        {
            Debug.Log(msg);
        }
    }

    void Log_e(string msg)
    {
        // Always printed as warnings, whatever showLog is set to, with rich-text colour tags: red
        // here, yellow in Log_w.
        Debug.LogWarningFormat("<color=red>{0}</color>", msg);
    }

    void Log_w(string msg)
    {
        Debug.LogWarningFormat("<color=yellow>{0}</color>", msg);
    }
}
