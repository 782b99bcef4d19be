/*
 * Startup flow that signs the device in, makes sure stream data is present, then loads MainScene.
 * Offline, it skips the server and starts with the saved spec version. Online, it posts the device
 * to start_url. A user the server reports as existing gets their data stored and the spec fetched.
 * Otherwise a selection dialog leads to existing-account login or to terms plus account creation,
 * then a join request, with a device-change prompt that can resend it as update_user. The spec
 * callback either reuses local stream data or pages it from the server 30 rows at a time, and
 * StartMain saves the version and loads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;

using System;

public class Login : MonoBehaviour
{
    AppData app;

    public GameObject titleScreen;
    public GameObject showText;

    public GameObject downloadBar;

    bool isWebLoaded = false;
    bool userCreate = false;

    /// <summary>
    /// Spec version from the server's user data, or the saved one when offline; StartMain writes it
    /// to saveData.
    /// </summary>
    int specVersion;
    /// <summary>
    /// Paging state for the stream download: total rows, current page, rows per page and failed
    /// pages.
    /// </summary>
    int streamMax;
    int streamPage;
    int streamRows;
    int streamErrors;

	/// <summary>
	/// Set by the login selection; chooses which dialog reopens after a join error.
	/// </summary>
	bool joinOrgMode = false;

	void Start () {
        app = Singleton<AppData>.Instance;
        app.LoadAppData();

		// Reachability is checked once, at startup.
		app.isNetworkOn = Application.internetReachability != NetworkReachability.NotReachable;

        app.CheckAndCreateFolders();

        downloadBar.SetActive(false);

        Debug.LogFormat("--> Start : specVersion = {0}", app.saveData.specVersion);
        Debug.LogFormat("\t  Device Info : {0} / {1}", app.userData.deviceId, app.userData.deviceType);
        Debug.LogFormat("\t  Network Status : {0}", app.isNetworkOn);

        Singleton<DialogManager>.Instance.SetParent(this.gameObject);

        StartUser();
    }

    //
    // 유저의 시작 스텝.
    // device info -> user_check
    //
    void StartUser()
    {
        // Offline start reuses the saved version, and StartMain still sets isLoginOn.
        if (!app.isNetworkOn)
        {
            specVersion = app.saveData.specVersion;
            StartCoroutine(StartMain());
            return;
        }

        showText.GetComponent<Text>().text = "Server Login..";

        WWWForm dataForm = new WWWForm();
        dataForm.AddField("device_id", app.userData.deviceId);
        dataForm.AddField("device_type", app.userData.deviceType);
        app.PostRequest(app.start_url, dataForm, StartUserCallback);
    }

    void StartUserCallback(JSONObject data)
    {
        // A positive user_create sends the user to login selection; otherwise the response holds
        // the user's data.
        userCreate = ((int)data.GetField("user_create").n) > 0;

        app.Log("--> StartUserCallback : " + data.Print());
        if (!userCreate)
        {
            // SetUserData returns the spec version later compared with the saved one.
            specVersion = app.SetUserData(data);

            app.SaveLocalData(app.userFileName, data);

            GetSpecData();
        }
        else
        {
            ShowLoginSelect();
        }
    }

	void ShowLoginSelect()
	{
		Singleton<DialogManager>.Instance.ShowDialogLoginSelect(LoginSelectCallback);
	}

	void LoginSelectCallback(JSONObject data)
	{
		app.Log("--> LoginSelectCallback : " + data.Print());

		string result = data.GetField("action").str;

		// Button 1 logs into an existing account and button 2 creates one; any other action exits
		// the app.
		if (result == "button 1")
		{
			joinOrgMode = true;
		}
		else if (result == "button 2")
		{
            joinOrgMode = false;
		}
        else
        {
            app.ApplicationExit();
            return;
        }

        ShowLoginDialog();
	}

    void ShowLoginDialog()
    {
        app.Log("--> ShowLoginDialog : " + joinOrgMode);
		if (joinOrgMode)
		{
			// Name and phone are cleared, so an org_user join sends them empty.
			app.userData.name = string.Empty;
			app.userData.hphone = string.Empty;
	        Singleton<DialogManager>.Instance.ShowDialogLogin(app.userData.userId, app.userData.userPass, OrgUserCallback);
		}
		else
		{
            // New users must accept the terms first; declining exits the app.
            Singleton<DialogManager>.Instance.ShowDialogYesNoLong("약관에 동의 하시겠습니까 ?", ShowTermsCallback);
		}
    }

    void ShowTermsCallback(DialogManager.BtnActionType result)
    {
        app.Log("--> ShowTermsCallback : " + result);

        if (result == DialogManager.BtnActionType.Ok)
        {
		    Singleton<DialogManager>.Instance.ShowDialogCreate(app.userData.userId, app.userData.userPass, app.userData.name, app.userData.hphone, NewUserCallback);
        }
        else
        {
            app.ApplicationExit();
        }
    }

	void OrgUserCallback(JSONObject data)
	{
        app.Log("--> OrgUserCallback : " + data.GetField("action").str);
		
		if(data.GetField("action").str == "cancel")
		{
			ShowLoginSelect();
			return;
		}
		
		app.userData.userId = data.GetField("userId").str;
		app.userData.userPass = data.GetField("userPass").str;
		
        showText.GetComponent<Text>().text = "Login User..";
		
		SetJoinUser("org_user");
	}

    void NewUserCallback(JSONObject data)
    {
        app.Log("--> NewUserCallback : " + data.GetField("action").str);
		
		if(data.GetField("action").str == "cancel")
		{
			ShowLoginSelect();
			return;
		}

        app.userData.userId = data.GetField("userId").str;
        app.userData.userPass = data.GetField("userPass").str;
        app.userData.name = data.GetField("userName").str;
        app.userData.hphone = data.GetField("userPhone").str;

        showText.GetComponent<Text>().text = "Create User..";

		SetJoinUser("new_user");
    }

    /// <summary>
    /// One form serves the org_user, new_user and update_user modes; only the mode field differs.
    /// </summary>
    void SetJoinUser(string joinMode)
    {
        WWWForm dataForm = new WWWForm();
        dataForm.AddField("mode", joinMode);
        dataForm.AddField("user_id", app.userData.userId);
        dataForm.AddField("user_pass", app.userData.userPass);
        dataForm.AddField("user_name", app.userData.name);
        dataForm.AddField("user_phone", app.userData.hphone);
        dataForm.AddField("device_id", app.userData.deviceId);
        dataForm.AddField("device_type", app.userData.deviceType);
        dataForm.AddField("push_id", app.userData.pushId);

        app.PostRequest(app.join_url, dataForm, JoinUserCallback, JoinUserErrorCallback);
    }

    void JoinUserCallback(JSONObject data)
    {
        app.Log("--> JoinUserCallback : " + data.Print());

        // A user_update field in the response triggers a yes/no prompt; Ok resends the join as
        // update_user.
        var obj = data.GetField("user_update");
        if (obj != null)
        {
            Singleton<DialogManager>.Instance.ShowDialogYesNo("기기 변경", "기존 로그인한 기기가 있습니다.\n기존 기기에서 로그아웃 하고,\n현재 기기로 로그인 하시겠습니까 ?", JoinUserUpdateCallback);
        }
        else
        {
            // specVersion is not set on this path and stays 0, so GetSpecDataCallback downloads
            // stream data after a join.
            app.SetUserData(data);

            app.SaveLocalData(app.userFileName, data);

            StartCoroutine(WaitGetSpecData());
        }
    }

    IEnumerator WaitGetSpecData()
    {
        yield return new WaitForSeconds(0.5f);

        GetSpecData();
    }

    /// <summary>
    /// A failed join reopens the dialog the user came from. In org mode that is the login dialog.
    /// Otherwise it is the create dialog, reached through ShowTermsCallback with Ok, so the terms
    /// prompt is skipped.
    /// </summary>
    void JoinUserErrorCallback(JSONObject data = null)
    {
        app.Log("--> JoinUserErrorCallback : " + (data != null ? data.Print() : "data is null"));

		if(joinOrgMode) {
			ShowLoginDialog();
		} else {
			ShowTermsCallback(DialogManager.BtnActionType.Ok);
		}
    }

    void JoinUserUpdateCallback(DialogManager.BtnActionType type)
    {
        app.Log("   --> JoinUserUpdateCallback : " + type);
        if (type == DialogManager.BtnActionType.Ok)
        {
            showText.GetComponent<Text>().text = "Update User..";

            SetJoinUser("update_user");
        }
        else
        {
            // Declining the device change returns to the dialog chosen by joinOrgMode.
            ShowLoginDialog();
        }
    }

    //
    // spec 정보 가져오기.
    //
    void GetSpecData()
    {
        app.Log("===> GetSpecData");
        
        WWWForm dataForm = new WWWForm();
        dataForm.AddField("user_idx", app.userData.idx);

        app.PostRequest(app.spec_url, dataForm, GetSpecDataCallback);
    }

    void GetSpecDataCallback(JSONObject obj)
    {
        Debug.LogFormat("--> GetSpecDataCallback {0} : {1} / {2}", userCreate, specVersion, app.saveData.specVersion);

        app.SetSpecData(obj);
        app.SaveLocalData(app.specFileName, obj);

        // Download is skipped only when specVersion is positive, equals the saved version and
        // local stream data loads.
        if (specVersion > 0 && specVersion == app.saveData.specVersion && 
            app.LoadStreamData())
        {
            StartCoroutine(StartMain());
        }
        else
        {
            app.Log("===> Download SpecData");
            downloadBar.SetActive(true);
            showText.GetComponent<Text>().text = "Downloading Data..";
            GetStremInfoData();
        }
    }

    //
    // stream download
    //
    void GetStremInfoData()
    {
        app.Log("--> GetStremInfoData");

        WWWForm dataForm = new WWWForm();
        dataForm.AddField("mode", "total_count");

        app.PostRequest(app.data_url, dataForm, GetStreamInfoDataCallback);
    }

    void GetStreamInfoDataCallback(JSONObject obj)
    {
        // Page size is 30. With a total of 75, requests start at rows 0, 30 and 60.
        streamMax = (int)obj.GetField("total_count").n;
        streamPage = 0;
        streamRows = 30;
        // Stream data is cleared so pages fill it from empty.
        app.streamData.Clear();

        downloadBar.GetComponent<Slider>().maxValue = streamMax;
        downloadBar.GetComponent<Slider>().value = 0;

        GetStremData();
    }

    void GetStremData()
    {
        Debug.LogFormat("--> GetStremData {0} / {1} : {2}", streamPage, streamMax, app.streamData.Count);

        WWWForm dataForm = new WWWForm();
        dataForm.AddField("start", streamPage * streamRows);
        dataForm.AddField("rows", streamRows);

        app.PostRequest(app.data_url, dataForm, GetStreamDataCallback);
    }

    void GetStreamDataCallback(JSONObject obj)
    {
        var json = obj.GetField("lecture_data");

        if (json != null && json.list != null)
        {
            // Each page is saved to its own file, numbered with four digits; page 2 ends in
            // 0002.json.
            string fname = app.streamFileName + string.Format("{0:0000}.json", streamPage);

            app.SetStreamData(json);
            app.SaveLocalData(fname, json);
        }
        else
        {
            app.Log("--~~~>  GetStreamDataCallback Error !! " + streamPage);
            // A failed page is counted and skipped, and paging continues.
            streamErrors++;
        }

        streamPage++;
        // The slider is clamped to the total: after page 3 with a total of 75, 90 becomes 75.
        downloadBar.GetComponent<Slider>().value = (streamPage * streamRows) > streamMax ? streamMax : (streamPage * streamRows);

        // Each response requests the next page until the start row reaches the total. A total of 0
        // still fetches one page first.
        if (streamPage * streamRows < streamMax)
        {
            GetStremData();
        }
        else
        {
            app.Log("--~~~>  Error Count : " + streamErrors);
            StartCoroutine(StartMain());
        }
    }

    
    IEnumerator StartMain()
    {
        showText.GetComponent<Text>().text = "App Start..";

        // The version saved here decides whether the next launch can reuse local stream data.
        app.saveData.specVersion = specVersion;
        app.SaveAppData();
        
        // The status text shows for one second before the main scene loads.
        yield return new WaitForSeconds(1.0f);

        app.isLoginOn = true;
        downloadBar.SetActive(false);

        UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
    }
}
