/*
 * Plays the entries of a ListCellInfo list through a uAudio player and streamer, choosing between
 * a saved local file and a remote stream that downloads while it plays. SetPlayData selects the
 * current entry and shows the info panel. OnPlay then runs PlayReady, which stops everything and
 * starts either ReadyToLocalPlay or ReadyToStreamPlay; when a stream download finishes, PlayReady
 * can run again from the saved position. The uAudio time callback UpdateSongTimeUI drives the time
 * bar, the end of track and A-B repeat looping. Buttons wait on isActionReady, which is set half a
 * second after each start, and on app pause the position is handed to a native Android player.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine.UI;
using uAudio;
using UnityEngine.Networking;
using System.IO;

/// <summary>
/// Unity adds an AudioSource whenever this component is added, while playback itself goes through
/// the uAudio player's source, which Awake assigns to audioSource.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class Player : Singleton<Player>
{
    /// <summary>
    /// Protected, so outside code cannot create a Player with new.
    /// </summary>
    protected Player() { }
    /// <summary>
    /// Guards Awake so its listeners and lookups are set up only once.
    /// </summary>
    protected bool _awake = false;
    
    // prefab GameObjects
    public GameObject infoPanel;
    public GameObject downloadBar;
    public GameObject uaudio;

    // prefab UI elements
    public Slider timeBar;
    public Text timeBarInfo;
    public Button btnShuffle;
    public Button btnIndex;
    public Button btnBack;
    public Button btnRew;
    public GameObject btnPlay;
    public GameObject btnPlayFx;
    public Button btnFf;
    public Button btnNext;
    public Button btnRepeat;
    public Button btnNote;
    public GameObject slideArea;

    /// <summary>
    /// One A-B repeat marker: the playback position in seconds and the marker object placed on the
    /// slide area.
    /// </summary>
    public class RepeatInfo 
    {
        public GameObject markObj;
        public float time;

        public RepeatInfo()
        { }
        
        /// <summary>
        /// The new instance shares the same markObj reference; only the fields are copied.
        /// </summary>
        public RepeatInfo Copy()
        {
            return new RepeatInfo{markObj = this.markObj, time = this.time};
        }
    }

    // public variable
    public bool isPlaying = false;
    public bool isPause = false;
    public bool isStreaming = false;
    /// <summary>
    /// The declared order matters: OnShuffle cycles by adding 1, and it uses the enum value as an
    /// index into its icon names.
    /// </summary>
    public enum ShuffleMode {NoRepeat, OneRepeat, AllRepeat, Shuffle};
    public ShuffleMode shuffleMode = ShuffleMode.NoRepeat;
    /// <summary>
    /// Holds at most two markers, kept in ascending time, so index 0 is the loop start and index 1
    /// is the loop end.
    /// </summary>
    public List<RepeatInfo> repeatData = new List<RepeatInfo>();
    public List<ListCellInfo> playListData = new List<ListCellInfo>();
    public ListCellInfo playData = null;
    /// <summary>
    /// A value of -1 means nothing is selected, and OnPlay does nothing while playIndex is
    /// negative.
    /// </summary>
    public int playTab = -1; 
    public int playCategory = -1; 
    public int playIndex = -1; 
    /// <summary>
    /// Key of the current entry in app.streamData, app.streamLocalData and app.streamTimeData.
    /// </summary>
    public string playIdx = string.Empty;
    /// <summary>
    /// Seconds to seek to when the next playback starts; SetPlayStart applies it once and then
    /// resets it to 0.
    /// </summary>
    public float continueTime = 0;
    private uAudioPlayer uaudioPlayer;
    private uAudioStreamer uaudioStreamer;
    public AudioSource audioSource;

    // local variables
    private Text downloadText;
    private Slider downloadSlider;
    private WebClient webClient;
    private RemoteFile remoteFile;
    /// <summary>
    /// The entry being played, either newly built or taken from app.streamLocalData. It is kept so
    /// that DownloadCheckCallback can start streaming after the user answers the dialog.
    /// </summary>
    private StreamLocalInfo newStreamLocData = null;
    private UnityWebRequest webObject;
    /// <summary>
    /// False only while a stream download runs; Update refreshes the download bar only in that
    /// state.
    /// </summary>
    private bool isDownloadDone = false;
    /// <summary>
    /// Set when a download finishes while paused, so OnResume rebuilds playback through PlayReady
    /// instead of resuming the stream.
    /// </summary>
    private bool isDownloadPause = false;
    /// <summary>
    /// False after each OnPlay until SetActionReady fires; pause, back, rewind, fast-forward and
    /// next do nothing while it is false.
    /// </summary>
    private bool isActionReady = false;
    /// <summary>
    /// Total byte length of the remote file, used to estimate the duration.
    /// </summary>
    private int clipLength = 0;
    /// <summary>
    /// Last position reported by UpdateSongTimeUI; PlayerTimebarCallback compares it with the
    /// slider value to tell a user drag from the code's own updates.
    /// </summary>
    private float playTime = 0;
    private AppData app;
    private Sprite imagePlay, imageStop;
    private PlayerInfoPanel panel;
    private int timer = 60;

    //--> Encode
    private int outTime = 0;

    /// <summary>
    /// Becomes true once the duration has been estimated from the remote content length, so the
    /// estimate is made only once per download.
    /// </summary>
    private bool setBaseSize = false;

    /// <summary>
    /// The int passed is an AppData.PlayerStatus value.
    /// </summary>
    public delegate void RefreshCallback(int result);
    private RefreshCallback refreshCallback; 

    // Android native player
    private AndroidJavaObject activityContext;
    private AndroidJavaClass javaClass;
    private AndroidJavaObject javaClassInstance;

    // Interface
    private void Awake()
    {
        if (_awake) return;
        _awake = true;

        app = Singleton<AppData>.Instance;
        uaudioPlayer = uaudio.GetComponent<uAudioPlayer>();
        uaudioStreamer = uaudio.GetComponent<uAudioStreamer>();
        // Loading clips, seeking and reading the time all go through this source taken from the
        // uAudio player.
        audioSource = uaudioPlayer.myAudioSource;
        
        // UpdateSongTimeUI receives uAudio's time reports, which drive the time bar, the
        // end-of-track check and repeat looping.
        uaudioPlayer.Update_UI_songTime = new Action<float>(UpdateSongTimeUI);
        refreshCallback = null;
        repeatData = new List<RepeatInfo>();

        playListData = new List<ListCellInfo>();
        
        // downloadBar must have a child named "Text" that has a Text component, and it must have a
        // Slider on itself.
        downloadText = downloadBar.transform.Find("Text").gameObject.GetComponent<Text>();
        downloadSlider = downloadBar.GetComponent<Slider>();
        imagePlay = Resources.Load<Sprite>("Theme/Player_btn_10");
        imageStop = Resources.Load<Sprite>("Theme/Player_btn_11");

        //--> App Position
        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            // The current Unity activity, passed to the native class so that it has a context.
            activityContext = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        }

        // AndroidJavaClass class types

        using (javaClass = new AndroidJavaClass("com.jalmeria.nbmlib_001k.MainActivity"))
        {
            // Gets the native player instance, which later receives SetMusicPlayList,
            // StartMusicPlayer and StopMusicPlayer.
            if (javaClass != null)
            {
                javaClassInstance = javaClass.CallStatic<AndroidJavaObject>("getInstance");
                javaClassInstance.Call("setContext", activityContext);
            }
        }

        // Button Event
        btnBack.onClick.AddListener(() => { OnBack(); });
        btnRew.onClick.AddListener(() => { OnRew(); });
        btnFf.onClick.AddListener(() => { OnFF(); });
        btnNext.onClick.AddListener(() => { OnNext(); });
        btnShuffle.onClick.AddListener(() => { OnShuffle(); });
        btnRepeat.onClick.AddListener(() => { OnRepeat(); });
        // The note button keeps no local state; it only reports MarkerAdd to the owner's callback.
        btnNote.onClick.AddListener(() => 
        {
            if (refreshCallback != null)
                refreshCallback((int)AppData.PlayerStatus.MarkerAdd);
        });
        btnIndex.onClick.AddListener(() => { OnTimeIndex(); });

        // Looked up by component name; the panel is hidden until an entry is selected.
        panel = infoPanel.GetComponent("PlayerInfoPanel") as PlayerInfoPanel;
        panel.SetVisible(false);

        // Time bar 관련 동기화
        timeBar.onValueChanged.AddListener(PlayerTimebarCallback);

        app.Log("--> Player Awake");
    }
    
    // event callback
    void Start()
    {
        // Clears any selection. isDownloadDone starts true so Update does not poll the download
        // bar before a stream starts, and the time bar stays locked until a clip is loaded.
        app.Log("--> Player Start");
        playIndex = -1;
        playTab = -1;
        playCategory = -1;
        playIdx = string.Empty;
        
        isActionReady = false; 
        isDownloadDone = true;
        isDownloadPause = false;
        timeBar.value = 0;
        timeBar.interactable = false;
    }
    
    void Update()
    {
        // Polls download progress every frame, but only while a stream download is running.
        if (isStreaming && !isDownloadDone)
        {
            RefreshDownLoadBar();
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
    }

    void OnApplicationPause(bool paused)
    {
        // Only entries known in app.streamData are handed to the native player.
        if (!app.streamData.ContainsKey(playIdx)) return;

        // for Android Device
        if (isPlaying && playIndex >= 0)
        {
            // On pause, Unity playback is paused and the native player is started at the same
            // position. On return, the native player is stopped, and its state comes back through
            // OnApplicationResumeCallback.
            if (paused)
            {
                // Arguments: track index, position in seconds, and 1 if paused or 0 if playing.
                object[] args = new object[3] { playIndex, audioSource.time, isPause ? 1 : 0 };

                OnPause();

                javaClassInstance.Call("StartMusicPlayer", args);
            }
            else
            {
                javaClassInstance.Call("StopMusicPlayer");
            }
        }
    }

    // for Android Device
    public void OnApplicationResumeCallback(string result)
    {
        // Expects a JSON array of [index, position in milliseconds, paused flag].
        JSONObject jsonObj = new JSONObject(result);
        int argPlayIndex = app._INT_A(jsonObj, 0); 
        // The position is divided by 1000: for example, 83500 becomes 83.5 seconds.
        float argPlayTime = app._INT_A(jsonObj, 1) / 1000f; 
        bool argPlayStatus = app._INT_A(jsonObj, 2) == 1 ? true : false;
        isPause = argPlayStatus;

        // If the native player is on the same track, seek and resume unless it reported paused.
        // Otherwise select the native track and play it from the native position.
        if (argPlayIndex == playIndex)
        {
            audioSource.time = argPlayTime;
            if (!isPause) OnResume(); 
        }
        else
        {
            SetPlayData(argPlayIndex);

            // Set after SetPlayData, because SetPlayData resets continueTime to 0.
            continueTime = argPlayTime;
            OnPlay(); 
        }
    }

    IEnumerator CheckPlayPause()
    {
        yield return new WaitForSeconds(1); 
        if (isPause) OnPause();
        else OnResume();
    }

    // for initiate player
    public void Init(RefreshCallback _refreshCallback)
    {
        // Replaces the owner's callback and empties the playlist; the next SetPlayData call with a
        // list fills it.
        refreshCallback = _refreshCallback; 
        playListData.Clear();

        // Each Init call adds another listener, so calling it repeatedly triggers
        // refreshCallback(PlayEnd) several times per click.
        infoPanel.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (refreshCallback != null)
                refreshCallback((int)AppData.PlayerStatus.PlayEnd);
        });
    }
    
    // for playing prepare
    public void SetPlayData(int cellId, List<ListCellInfo> cellList = null)
    {
        // A new list replaces playListData, and the native player gets a JSON array of [title,
        // URI] pairs together with the start index. Every item's idx must be a key of
        // app.streamData.
        if (cellList != null)
        {
            playListData.Clear();
            foreach (ListCellInfo item in cellList)
                playListData.Add(item);

            JSONObject jsonPlayList = JSONObject.Create(JSONObject.Type.ARRAY);
            foreach (ListCellInfo item in cellList)
            {
                JSONObject jsonData = JSONObject.Create(JSONObject.Type.ARRAY);
                jsonData.Add(app.streamData[item.idx].title);
                jsonData.Add(GetPlayListURI(item.idx));
                jsonPlayList.Add(jsonData);
            }

            object[] argTmpList = new object[2] { jsonPlayList.Print(), cellId };
            javaClassInstance.Call("SetMusicPlayList", argTmpList);
        }

        // An out-of-range id leaves the current selection unchanged, even though a list passed in
        // has already replaced the playlist.
        if (cellId < 0 || cellId >= playListData.Count) return;

        playIndex = cellId;
        playData = playListData[playIndex];
        playIdx = playData.idx;
        playTab = playData.tab;
        playCategory = playData.category;
        // A new selection starts at the beginning; callers that need another position set
        // continueTime after this call.
        continueTime = 0;

        panel.SetPanel(playData);
        panel.SetVisible(true);

        // Repeat markers belong to the previous track, so they are destroyed here.
        ResetRepeat();

        //--> Reset Player Panel
        if (refreshCallback != null) refreshCallback((int)AppData.PlayerStatus.PlayStart);
    }

    private string GetPlayListURI(string idx)
    {
        // Online and logged in with no saved copy: stream from the remote link. Otherwise a saved
        // file is used only if it exists; logged out with no saved copy, the path it would be saved
        // to; else an empty string.
        if (app.isNetworkOn && app.isLoginOn && !app.streamLocalData.ContainsKey(idx))
        {
            app.Log("  --> is Remote URI : " + app.streamData[idx].linkUrl);
            return app.streamData[idx].linkUrl;
        } 
        else
        {
            if (app.streamLocalData.ContainsKey(idx))
            {
                if (File.Exists(app.streamLocalData[idx].localPath))
                {
                    app.Log("  --> is Local URI : " + app.streamLocalData[idx].localPath);
                    return "file://" + app.streamLocalData[idx].localPath;
                }
            } 
            else if (!app.isLoginOn)
            {
                return "file://"+app.GetStreamLocalPath(idx); 
            }
        }
        return string.Empty;
    }

    public void ClearPanelInfo()
    {   
        panel.SetVisible(false);
    }

    public void OnPlayToggle()
    {
        // Three cases: pause while playing, resume while paused, or start playback when stopped.
        if (isPlaying)
        {
            if (!isPause) OnPause();
            else OnResume();
        }
        else
        {
            OnPlay();
        }
    }
    
    public void OnPlay()
    {
        if (playIndex < 0) return;

        // Locks the controls until the new playback has been ready for half a second.
        isActionReady = false;
        app.Log("-->>> OnPlay : " + playIndex);
        if (app.streamData.ContainsKey(playIdx))
            PlayReady();
        else
            app.Log("-->>> OnPlay IDX Error : " + playIdx);
    }

    public void DeviceStatusCallback(string status)
    {
        app.Log("--> DeviceStatusCallback : " + status);
        // "1" pauses and "0" resumes; any other status is ignored.
        if (status == "1") OnPause();
        if (status == "0") OnResume(); 
    }

    public void OnPause()
    {
        // Ignored until playback has become action-ready.
        if (!isActionReady) return;
        isPause = true;
        SetPlayButton(false);
        if(uaudioPlayer != null)
        {
            uaudioPlayer.Pause();
            app.Log("   --> Paused");
        }
    }

    public void OnResume()
    {
        app.Log("-->>> OnResume : " + isPause);
        isPause = false;
        SetPlayButton(true);
        // When a download finished while paused, playback is rebuilt through PlayReady so it
        // continues from continueTime instead of resuming the stream.
        if (isDownloadPause)
        {
            PlayReady();            
        }
        else if (uaudioPlayer != null)
        {
            uaudioPlayer.Play();
        }
    }

    public void OnStop()
    {
        app.Log("-->>> OnStop");
        // Stopping coroutines cancels pending loads and downloads, as well as delayed flag setters
        // such as SetActionReady and SetPlaying.
        StopAllCoroutines();
        ClearPlayer();
        SetPlayButton(false);
    }

    private void ClearPlayer()
    {
        app.Log("   --> ClearPlayer");

        if (webObject != null)
        {
            // Disposing the web request ends any transfer still attached to it.
            webObject.Dispose();
            webObject = null;
        }

        if (remoteFile != null)
        {
            remoteFile.UnloadLocalBundle();
            remoteFile.Close();
            remoteFile = null;
        }
        
        if (audioSource != null)
        {
            // The position is stored in stopTime for saved entries before the clip is destroyed
            // and the time reset.
            if (app.streamLocalData.ContainsKey(playIdx))
                app.streamLocalData[playIdx].stopTime = audioSource.time;
            // Destroying the clip frees the loaded audio data, since each load creates a new clip.
            Destroy(audioSource.clip);
            audioSource.clip = null;
            audioSource.time = 0;
            app.Log("   --> Clear AudioSource"); 
        }

        if (uaudioPlayer != null)
            uaudioPlayer.Stop();

        if (uaudioStreamer != null)
            uaudioStreamer.Stop();

        // Clearing isPlaying makes the next UpdateSongTimeUI report skip the end check until
        // SetPlaying sets it again.
        isPlaying = false;
        isStreaming = false;
        isPause = false;
        isDownloadPause = false;
        playTime = 0;
        timeBar.value = 0;
    }

    private void OnEnd()
    {
        app.Log("-->>> OnEnd : " + shuffleMode);
        continueTime = 0;
        // OneRepeat replays the same entry, AllRepeat and Shuffle move on (OnNext picks a random
        // entry in Shuffle), and NoRepeat stops.
        switch (shuffleMode)
        {
            case ShuffleMode.OneRepeat:
                OnPlay();
                break;
            case ShuffleMode.AllRepeat:
            case ShuffleMode.Shuffle:
                OnNext();
                break;
            default:
                OnStop();
                break;
        }
    }

    public void OnShuffle()
    {
        // Cycles NoRepeat, OneRepeat, AllRepeat, Shuffle, then back to NoRepeat.
        if (shuffleMode == ShuffleMode.Shuffle)
            shuffleMode = ShuffleMode.NoRepeat;
        else
            shuffleMode += 1;
        
        // Indexed by the ShuffleMode value, so the order must match the enum.
        string[] modeString = {"PlayOne@2x", "RepeatOne@2x", "RepeatAll@2x", "Shuffle@2x"};
        Image ic = btnShuffle.transform.Find("Image").gameObject.GetComponent<Image>();
        ic.sprite = Resources.Load<Sprite>("Icon_white/"+modeString[(int)shuffleMode]);
    }

    public void OnBack()
    {
        if (!isActionReady) return;

        var prevIndex = playIndex; 
        // Wraps to the last entry: index 0 in a five-entry list gives 4.
        if ((prevIndex -= 1) < 0) 
            prevIndex = playListData.Count-1;
        
        SetPlayData(prevIndex);
        OnPlay();
    }

    public void OnRew()
    {
        if (!isActionReady) return;

        // If a loop-start marker lies before the current position, jump to it instead of going
        // back 10 seconds.
        if (repeatData.Count > 0 && repeatData[0].time < audioSource.time)
        {
            OnGotoRepeat(0);
            return;
        }

        // Clamped near zero: at 6 s the position becomes 0.01 instead of -4.
        if (audioSource.time - 10 < 0)
            audioSource.time = 0.01f;
        else
            audioSource.time -= 10;
    }

    public void OnFF()
    {
        if (!isActionReady) return;

        // If a loop-end marker lies ahead, jump just past it instead of going forward 10 seconds.
        if (repeatData.Count > 1 && repeatData[1].time > audioSource.time)
        {
            OnGotoRepeat(1);
            return;
        }

        // Clamped just short of the end: with a maximum of 200 and a position of 195, the result
        // is 199.99.
        if (audioSource.time + 10 >= timeBar.maxValue)
            audioSource.time = timeBar.maxValue - 0.01f;
        else
            audioSource.time += 10;
    }
    
    public void OnNext()
    {
        if (!isActionReady) return;

        var nextIndex = playIndex;
        // Draws until the index differs from the current one. The Count > 1 check keeps this loop
        // from running forever. Range excludes its upper bound, so every draw is a valid index.
        if (shuffleMode == ShuffleMode.Shuffle && playListData.Count > 1)
        {
            do {
                nextIndex = UnityEngine.Random.Range(0, playListData.Count);                            
            } while (nextIndex == playIndex);
        }
        else
        {
            // Wraps past the last entry back to 0.
            if ((nextIndex += 1) >= playListData.Count)
                nextIndex = 0;
        }
        
        SetPlayData(nextIndex);
        OnPlay();
    }

    public void OnRepeat()
    {
        if (audioSource == null) return;
        
        // A marker is added only for local playback, with fewer than two markers and a positive
        // time. Any other press, such as a third press or one while streaming, clears all markers.
        if (!isStreaming && repeatData.Count < 2 && audioSource.time > 0)
        {
            RepeatInfo newRepeat = new RepeatInfo();
            newRepeat.time = audioSource.time;
            
            newRepeat.markObj = Instantiate(Resources.Load<GameObject>("PreFabs/RepeatPos"));
            newRepeat.markObj.transform.SetParent(slideArea.transform);

            Vector2 areaSize = slideArea.GetComponent<RectTransform>().sizeDelta;

            Vector2 newPos = new Vector2(0, areaSize.y*0.8f);
            // The x position is proportional to time: an 800-wide area, a 200 s maximum and a 50 s
            // mark give x = 200. The y position sits at 80% of the area height.
            newPos.x = areaSize.x / timeBar.maxValue * newRepeat.time;

            newRepeat.markObj.GetComponent<RectTransform>().localScale = new Vector3(1f,1f,1f);
            newRepeat.markObj.GetComponent<RectTransform>().anchoredPosition = newPos;

            repeatData.Add(newRepeat);

            // Swaps the markers so that index 0 is always the earlier one.
            if (repeatData.Count > 1 && repeatData[0].time > repeatData[1].time)
            {
                RepeatInfo temp = repeatData[0].Copy();
                repeatData[0] = repeatData[1].Copy();
                repeatData[1] = temp.Copy();
            }

            Image ic = btnRepeat.transform.Find("Image").gameObject.GetComponent<Image>();
            ic.sprite = Resources.Load<Sprite>("Icon_white/SetRepeatOn@2x");
        }
        else
        {
            ResetRepeat();
        }
    }

    public void OnGotoRepeat(int index)
    {
        if (repeatData.Count <= index) return;

        // A jump to the end marker lands 0.1 s past it, so UpdateSongTimeUI's tenth-of-second
        // match does not fire at once and loop back to the start.
        audioSource.time = repeatData[index].time + (index > 0 ? 0.1f : 0f);
    }

    private void OnTimeIndex()
    {
        // Available only during playback from a loaded file, not while streaming.
        if (string.IsNullOrEmpty(playIdx)) return; 
        if (!isPlaying || isStreaming) return;
        
        // Online, the server's time data for this entry is fetched first; offline, the cached data
        // is shown directly.
        if (app.isNetworkActived())
        {
            WWWForm form = new WWWForm();
            form.AddField("mode", "time_info");
            form.AddField("lec_code", playIdx);

            app.PostRequest(app.data_url, form, TimeIndexCallback);
        }
        else
        {    
            ShowTimeIndexDialog();
        }
    }

    private void TimeIndexCallback(JSONObject obj)
    {
        app.Log("----> TimeIndexCallback : " + obj.Print());

        JSONObject jsonTimeData = obj.GetField("time_data");
        // Only non-empty time_data replaces the cache; the dialog is shown either way from
        // whatever is cached.
        if (jsonTimeData != null && jsonTimeData.list != null && jsonTimeData.list.Count > 0)
        {
            app.AddStreamTimeData(playIdx, jsonTimeData);
            app.SaveStreamTimeData();
        }
  
        ShowTimeIndexDialog();
    }

    private void ShowTimeIndexDialog()
    {
        // No dialog appears when there is no time data for the entry.
        if (app.streamTimeData.ContainsKey(playIdx))
            Singleton<DialogManager>.Instance.ShowDialogTimeIndex(app.streamTimeData[playIdx].timeInfo, TimeIndexDialogCallback);
    }

    private void TimeIndexDialogCallback(JSONObject result)
    {
        if (result.GetField("action").str == "cancel") return;

        var index = (int)result.GetField("index").n;

        // OnPlay comes first, and continueTime is set afterwards. The local load yields before
        // SetPlayStart runs, so it picks up this position.
        OnPlay();
        continueTime = app.streamTimeData[playIdx].timeInfo[index].time;
    }

    private void PlayReady()
    {
        // Stopping first clears the previous clip, the download and the coroutines before a new
        // source is chosen.
        OnStop();
        outTime = 0;

        app.Log("======> PlayReady");
        // An unsaved entry gets a new StreamLocalInfo, which is registered in app.streamLocalData
        // only after its download completes.
        if (!app.streamLocalData.ContainsKey(playIdx))
        {
            newStreamLocData = new StreamLocalInfo();
            Debug.LogFormat("--> PlayReady : {0}", playIdx);
            newStreamLocData.idx = playIdx;
            newStreamLocData.url = app.streamData[playIdx].linkUrl;
            newStreamLocData.localPath = app.GetStreamLocalPath(playIdx);
            newStreamLocData.stopTime = 0;
            newStreamLocData.playCount = 0;
        }
        else
        {
            newStreamLocData = app.streamLocalData[playIdx]; 
        }

        var streamPath = newStreamLocData.url; 
        var filePath = "file://" + newStreamLocData.localPath;

        //--> On-Line
        if (app.isNetworkOn && app.isLoginOn)
        {
            app.Log("=====> RemoteFile : " + streamPath);

            StopAllCoroutines();
            remoteFile = new RemoteFile(streamPath, newStreamLocData.localPath);
            setBaseSize = false;
            
            if (remoteFile.IsLocalData)
            {
                app.Log("  ==> Start Local : " + filePath);
                StartCoroutine(ReadyToLocalPlay(filePath));
            } 
            else
            {
                app.Log("  ==> Start Stream : " + streamPath);

                if (isWifiConnection())
                    StartCoroutine(ReadyToStreamPlay(newStreamLocData));
                else
                    Singleton<DialogManager>.Instance.ShowDialogYesNo("알 림", "WIFI 상태가 아닙니다!\n다운로드 하시겠습니까?", DownloadCheckCallback); 
            }
        }
        //--> OFF-Line
        else if (File.Exists(newStreamLocData.localPath))
        {
            app.Log("  ==> Start Local (Off-Line): " + filePath);
            StartCoroutine(ReadyToLocalPlay(filePath));
        } 
        else
        {
            // stream error : 
            // Server & Local File is Empty
            Singleton<DialogManager>.Instance.ShowDialogOk("알 림", "다운로드된 강의가 아닙니다!\n인터넷 연결을 확인해주세요.", null);
        }
    }

    private bool isWifiConnection()
    {
        // Only local-area-network reachability counts as Wi-Fi; a mobile-data connection returns
        // false.
        var isWifiStatus = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        app.Log("----> isWifiConnection : " + isWifiStatus);
        return isWifiStatus;
    }

    private void DownloadCheckCallback(DialogManager.BtnActionType resut)
    {
        // Only Ok starts the stream; any other answer leaves the player stopped.
        if (resut == DialogManager.BtnActionType.Ok)
            StartCoroutine(ReadyToStreamPlay(newStreamLocData));
    }

    // change button state
    private void SetPlayButton(bool status)
    {
        // true shows the stop sprite with the animated effect, and false shows the play sprite and
        // hides the effect.
        if (status)
        {
            btnPlay.GetComponent<Image>().sprite = imageStop;
            btnPlayFx.SetActive(true);
            btnPlayFx.GetComponent<Animator>().SetTrigger("Show");
        }
        else
        {
            btnPlay.GetComponent<Image>().sprite = imagePlay;
            btnPlayFx.GetComponent<Animator>().SetTrigger("Hide");
            btnPlayFx.SetActive(false);
        }
    }

    IEnumerator ReadyToLocalPlay(string filePath)
    {
        SetDownLoadBarVisible(false);
        timeBar.interactable = true;
        isStreaming = false;
        WWW loadRequest = new WWW(filePath);
        yield return loadRequest;
        
        audioSource.time = 0.001f;
        // Builds a streamed, non-3D MPEG clip from the loaded data.
        audioSource.clip = loadRequest.GetAudioClip(false, true, AudioType.MPEG);
        uaudioPlayer.Play();

        // Local files have an exact duration, so the time bar maximum comes from the clip length.
        timeBar.maxValue = audioSource.clip.length;
        app.Log("----> ReadyToLocalPlay : " + timeBar.maxValue);
        SetPlayStart();
    }

    IEnumerator ReadyToStreamPlay(StreamLocalInfo streamLocData)
    {
        SetDownLoadBarVisible(true);
        downloadText.text = "Connecting..";

        timeBar.interactable = false;
        isDownloadDone = false;
        isStreaming = true;

        // The streamer starts playing the URL right away while RemoteFile downloads the same file.
        uaudioStreamer.PlayAudioStream(streamLocData.url);
        SetPlayStart();

        yield return StartCoroutine(remoteFile.Download());
        
        app.AddStreamLocalData(streamLocData);
        isDownloadDone = true;
        isStreaming = false;
        // Saves the stream position so that the rebuilt local playback continues from it.
        continueTime = audioSource.time;
        
        // If still playing, reload from the downloaded file now; if paused, leave isDownloadPause
        // set for OnResume.
        if (isPlaying && !isPause)
            PlayReady();
        else
            isDownloadPause = true;
    }

    IEnumerator ReadyToStreamPlayIOS(StreamLocalInfo streamLocData)
    {
        SetDownLoadBarVisible(true);
        downloadText.text = "Connecting..";
        isDownloadDone = false;
        isStreaming = true;

        uaudioStreamer.PlayAudioStream(streamLocData.url);
        SetPlayStart();

        UnityWebRequest webRequest = UnityWebRequest.Head(streamLocData.url);
        webRequest.SendWebRequest();
        while (!webRequest.isDone) yield return null;
        
        uaudioStreamer.PlayAudioStream(streamLocData.url);
        clipLength = int.Parse(webRequest.GetResponseHeader("Content-Length"));

        timeBar.maxValue = (clipLength*8) / (192000);
        app.Log("----> ReadyToStreamPlay : " + timeBar.maxValue);
        SetPlayStart();
        StartCoroutine(GetDownloadData(streamLocData));      
    }

    private void SetPlayStart()
    {
        SetPlayButton(true);
        // Applies a pending position once and then clears it, so later starts begin at 0 unless it
        // is set again.
        if (continueTime > 0)
        {
            Debug.LogFormat("   --> SetPlayStart ContinueTime : {0} / {1}", continueTime, isPause);
            audioSource.time = continueTime;
        }
        timeBar.value = audioSource.time;
        continueTime = 0; 

        // Play count is kept only for entries already saved locally.
        if (app.streamLocalData.ContainsKey(playIdx))
            app.streamLocalData[playIdx].playCount++;

        // Controls are enabled half a second after the start.
        StartCoroutine(SetActionReady());

        if (isPause) OnPause();
    }

    IEnumerator GetDownloadData(StreamLocalInfo streamLocData)
    {
        webObject = UnityWebRequest.Get(streamLocData.url);
        yield return webObject.SendWebRequest();

        app.Log("----> GetDownloadData Done : " + streamLocData.url);
        if (!string.IsNullOrEmpty(webObject.error))
        {
            app.Log("--> webObject.error : " + webObject.error);
        }

        //--> 다운로드 사이즈가 예상보다 큰 경우 : 서버에서 range error 처리가 안됨(d)
        if (clipLength >= (int)webObject.downloadedBytes)
        {
            Debug.LogFormat("  --> Save Stream To Local : {0} - {1}", webObject.downloadedBytes, streamLocData.localPath);
            
            try
            {
                byte[] results = webObject.downloadHandler.data;
                File.WriteAllBytes(streamLocData.localPath, results);
            }
            catch (Exception ex)
            {
                app.Log("      --> webObject.error : " + ex.Message);
            }

            streamLocData.streamSize = clipLength; 
            app.AddStreamLocalData(streamLocData);

            continueTime = audioSource.time;

            Debug.LogFormat("  --> Continue Check : {0}, {1}", isPlaying, isPause);
            if (isPlaying && !isPause)
                PlayReady(); 
        }
        
        StartCoroutine(FadeRefreshBar());
    }

    IEnumerator FadeRefreshBar()
    {
        yield return new WaitForSeconds(2f);
        SetDownLoadBarVisible(false);
    }

    IEnumerator SetActionReady()
    {
        yield return new WaitForSeconds(0.5f);
        isActionReady = true;
    }

    private void ChangeStreamToLocal()
    {
        var stoptime = audioSource.time;
        uaudioStreamer.Dispose();
        uaudioPlayer.Stop();
        uaudioPlayer.Play();
        audioSource.time = stoptime;

        timeBar.value = audioSource.time;
        timeBar.maxValue = audioSource.clip.length;
        timeBar.interactable = true;
        
        isDownloadDone = true;
        isStreaming = false;
        
        if (refreshCallback != null) refreshCallback((int)AppData.PlayerStatus.PlayStart);
    }

    private void RefreshDownLoadBar()
    {
        if (remoteFile != null)
        {
            // Estimates the duration once from the total bytes using integer division: 4,800,000
            // bytes gives 38,400,000 / 192000 = 200 seconds.
            if (!setBaseSize && remoteFile.ContentLengthMax > 0)
            {
                clipLength = (int)remoteFile.ContentLengthMax;
                timeBar.maxValue = (clipLength*8) / (192000);
                setBaseSize = true;
            }
            
            // Shows a percentage from 0 to 100: 1,200,000 of 4,800,000 bytes gives 25, and the
            // text reads "1200000 (25.00%)".
            downloadSlider.value = (float)remoteFile.ContentLength / (float)remoteFile.ContentLengthMax * 100;
            downloadText.text = remoteFile.ContentLength + string.Format(" ({0:F2}%)", downloadSlider.value);
        }
    }

    private void SetDownLoadBarVisible(bool status)
    {
        // The slider is reset to 0 both when the bar is shown and when it is hidden.
        downloadSlider.value = 0;
        downloadBar.SetActive(status);
    }

    private void UpdateSongTimeUI(float newTimeIN)
    {
        // Reads the source time directly; the callback argument is not used.
        playTime = audioSource.time;
        timeBar.value = playTime;
        // Formats as m:ss. For example, 125.4 s gives 2:05, and a maximum of 200 gives 3:20.
        timeBarInfo.text = $"{(int)(timeBar.value/60)}:{timeBar.value%60:00} / {(int)(timeBar.maxValue/60)}:{timeBar.maxValue%60:00}";
        
        if (isPlaying)
        {
            // Once playing, reaching the slider maximum or a time at or below 0 counts as the end
            // of the track.
            if (timeBar.value == timeBar.maxValue || playTime <= 0)
            {
                OnEnd(); 
                return;
            } 
        }

        //--> REPEAT END
        if (repeatData.Count > 1 && (int)(repeatData[1].time*10) == (int)(playTime*10))
        {
            OnGotoRepeat(0);
            return;
        }

        // The first time reports after a start set isPlaying only after a 0.1 s delay.
        if (!isPlaying)
            StartCoroutine(SetPlaying());
    }

    // 플레이 버그를 시간 변화에서 잡기 위함..
    IEnumerator SetPlaying()
    {
        yield return new WaitForSeconds(0.1f);
        isPlaying = true;
    }

    public bool GetPlayerPanelShow()
    {
        return panel.IsShow();
    }

    private void ResetRepeat()
    {
        // Marker objects are destroyed before the list is cleared, so none stay on the slide area.
        foreach (var item in repeatData)
            Destroy(item.markObj);
        repeatData.Clear(); 

        Image ic = btnRepeat.transform.Find("Image").gameObject.GetComponent<Image>();
        ic.sprite = Resources.Load<Sprite>("Icon_white/SetRepeatOff@2x");
    }

    private void PlayerEventCallback(uAudio.uAudio_backend.PlayBackState songState)
    {
        app.Log(" -->sendPlaybackState: " + songState.ToString());
    }

    private void PlayerTimebarCallback(float timeIN)
    {
        // onValueChanged also fires when UpdateSongTimeUI sets the slider. Matching playTime skips
        // those updates, so only user drags seek.
        if (playTime != timeIN)
        {
            // A drag to 0 becomes 0.01, because UpdateSongTimeUI treats a time at or below 0 as
            // the end of the track.
            float newTime = timeIN > 0 ? timeIN : 0.01f;
            audioSource.time = newTime;
        }
    }
}
