/*
 * Shows one modal dialog at a time on a uGUI canvas and reports the user's choice back through a
 * callback. Awake loads a backdrop, two list-row prefabs and the dialog prefabs from Resources.
 * Each ShowDialog method stores the caller's callback, builds a fresh dialog through InitDialog,
 * fills in its texts and wires its buttons, then fires the Animator's Show trigger. A button press
 * goes to CloseDialog, which accepts only the first press. CloseDialog hides and destroys the
 * dialog after 0.3 s and, in parallel, hands the result to the stored callback after the same
 * delay. Plain dialogs report a BtnActionType, while list, form and edit dialogs report a
 * JSONObject whose "action" field names the choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DialogManager : Singleton<DialogManager>
{
    /// <summary>
    /// Set on the first Awake, so a repeated Awake call returns before it reloads the prefabs or
    /// replaces the lists.
    /// </summary>
    protected bool _awake = false;

    /// <summary>
    /// Each member's integer value indexes dialogList, which Awake fills in dialogName order, so
    /// the two must keep the same order. Both have thirteen entries, running from TimeIndex with
    /// DialogTimeIndex to InAppHelpAndroid with DialogInAppHelp_A.
    /// </summary>
    public enum Type
    {
        TimeIndex,
        ListSelect,
        Create,
        Login,
        LoginSelect,
        YesNoCancel,
        YesNo,
        YesNoLong,
        Edit,
        Ok,
        InApp,
        InAppHelp,
        InAppHelpAndroid
    };

    /// <summary>
    /// Holds loaded prefabs, not live objects. InitDialog instantiates a copy of one of them for
    /// each ShowDialog call.
    /// </summary>
    public List<GameObject> dialogList;
    public GameObject dialogBackOrg;
    /// <summary>
    /// dialogBack and dialog hold the live backdrop and dialog. At most one such pair exists,
    /// because InitDialog destroys the old pair before making a new one and DeleteDialog nulls
    /// both.
    /// </summary>
    public GameObject dialogBack;
    public GameObject dialog;

    /// <summary>
    /// Canvas object that every backdrop and dialog is parented to. InitDialog reads its transform,
    /// so it must be set through SetParent before the first dialog is shown.
    /// </summary>
    public GameObject parentObj;
    /// <summary>
    /// listSelectItemOrg is the row prefab for the list-select dialog, and listTimeItemOrg is the
    /// row prefab for the time-index dialog.
    /// </summary>
    public GameObject listSelectItemOrg;
    public GameObject listTimeItemOrg;

    public JSONObject jsonData;

    /// <summary>
    /// Resource names under Dialogs/, loaded in this order by Awake. Position i must match the Type
    /// member with value i.
    /// </summary>
    public string[] dialogName = new string[]
    {
        "DialogTimeIndex",
        "DialogListSelect",
        "DialogCreate",
        "DialogLogin",
        "DialogLoginSelect",
        "DialogYesNoCancel",
        "DialogYesNo",
        "DialogYesNoLong",
        "DialogEdit",
        "DialogOk",
        "DialogInApp",
        "DialogInAppHelp",
        "DialogInAppHelp_A"
    };

    /// <summary>
    /// Callback for dialogs that report a BtnActionType. ExitDialog clears it before invoking it,
    /// so a stored callback runs at most once per close.
    /// </summary>
    private ButtonCallback btnCloseCallback;
    public delegate void ButtonCallback(BtnActionType action);
    /// <summary>
    /// Terms and Privarcy come only from the in-app dialog's extra buttons. Cancel comes only from
    /// DialogCancelCallback.
    /// </summary>
    public enum BtnActionType
    {
        Cancel,
        No,
        Ok,
        Exit,
        Terms,
        Privarcy
    };

    /// <summary>
    /// Callback for dialogs that report a JSONObject. When both callbacks are set,
    /// DialogCancelCallback uses this one.
    /// </summary>
    private ButtonJsonCallback btnCloseJsonCallback;
    public delegate void ButtonJsonCallback(JSONObject data);

    /// <summary>
    /// AppData instance, used here for logging and for turning colour text into a Color.
    /// </summary>
    AppData app;
    /// <summary>
    /// True from InitDialog until the first close request. CloseDialog checks and clears it, so a
    /// second tap, or a tap on another button during the 0.3 s hide, is ignored.
    /// </summary>
    bool isTouchActive;

    /// <summary>
    /// Protected, so code outside the class and its subclasses cannot create an instance with new.
    /// </summary>
    protected DialogManager()
    {
    }

    void Awake()
    {
        if (_awake)
        {
            return;
        }
        _awake = true;

        app = Singleton<AppData>.Instance;

        // Resources.Load returns null for a path it can't find. A null here only shows up later,
        // when InitDialog or a list builder tries to instantiate it.
        dialogBackOrg = Resources.Load("Dialogs/DialogBack", typeof(GameObject)) as GameObject;
        listSelectItemOrg = Resources.Load("Dialogs/ListSelectItem", typeof(GameObject)) as GameObject;
        listTimeItemOrg = Resources.Load("Dialogs/ListSelectItem2", typeof(GameObject)) as GameObject;

        // listSelectData is created here because InitDialog iterates it. Showing a dialog before
        // Awake has run would therefore hit a null list.
        dialogList = new List<GameObject>();
        listSelectData = new List<GameObject>();

        // Loads one prefab per name. A name that doesn't resolve still adds a null entry, so the
        // indexes stay aligned with Type and the logged count equals dialogName.Length.
        for (int i=0; i<dialogName.Length; ++i)
        {
            GameObject dialogObj = Resources.Load("Dialogs/"+ dialogName[i], typeof(GameObject)) as GameObject;
            dialogList.Add(dialogObj);
        }

        app.Log("--> DialogManager Awake : " + dialogList.Count);
    }

    public void SetParent(GameObject _parent)
    {
        parentObj = _parent;
    }

    public void SetJsonData(JSONObject _jsonData)
    {
        jsonData = _jsonData;
    }

    IEnumerator HideDialog(GameObject dialog)
    {
        dialog.GetComponent<Animator>().SetTrigger("Hide");

        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Single entry point for BtnActionType results. The hide-and-destroy coroutine and the
    /// callback coroutine run side by side and each waits 0.3 s, so the callback fires at about the
    /// time the dialog object is destroyed.
    /// </summary>
    private void CloseDialog(BtnActionType result)
    {
        if (!isTouchActive) return;
        isTouchActive = false;
        StartCoroutine(CloseDialog());
        StartCoroutine(ExitDialog(result));
    }

    /// <summary>
    /// Same flow as the BtnActionType overload, but the result goes to the JSON callback.
    /// </summary>
    private void CloseDialog(JSONObject result)
    {
        if (!isTouchActive) return;
        isTouchActive = false;
        StartCoroutine(CloseDialog());
        StartCoroutine(ExitDialog(result));
    }

    /// <summary>
    /// The 0.3 s delay matches the wait in CloseDialog(). The caller's callback therefore runs
    /// after the hide animation has had time to play. A null callback is allowed, and then the
    /// result is dropped. The callback is cleared before it runs, so a later dialog's cancel
    /// never reaches a closed dialog's callback.
    /// </summary>
    IEnumerator ExitDialog(BtnActionType result)
    {
        yield return new WaitForSeconds(0.3f);
        ButtonCallback callback = btnCloseCallback;
        btnCloseCallback = null;
        if (callback != null)
            callback(result);
    }

    /// <summary>
    /// Mirrors the BtnActionType version for the JSON callback, with the same clear-before-invoke
    /// order.
    /// </summary>
    IEnumerator ExitDialog(JSONObject result)
    {
        yield return new WaitForSeconds(0.3f);
        ButtonJsonCallback callback = btnCloseJsonCallback;
        btnCloseJsonCallback = null;
        if (callback != null)
            callback(result);
    }

    /// <summary>
    /// If dialog is null, the animation is skipped, but the coroutine still waits and runs
    /// DeleteDialog, which then only clears state.
    /// </summary>
    IEnumerator CloseDialog()
    {
        if (dialog != null)
        {
            dialog.GetComponent<Animator>().SetTrigger("Hide");
        }

        yield return new WaitForSeconds(0.3f);

        DeleteDialog();
    }

    /// <summary>
    /// Also clears isTouchActive, so a button that can still be reached on a half-destroyed dialog
    /// is ignored.
    /// </summary>
    void DeleteDialog()
    {
        if (dialog != null)
            Destroy(dialog);
        if (dialogBack != null)
            Destroy(dialogBack);

        dialog = null;
        dialogBack = null;
        isTouchActive = false;
    }

    /// <summary>
    /// Destroys any previous dialog and backdrop first, so calling a ShowDialog method while
    /// another dialog is open replaces it instead of stacking a second one.
    /// </summary>
    GameObject InitDialog(GameObject dialogPrefab)
    {
        if (dialog != null)
        {
            Destroy(dialog);
            dialog = null;
        }
        if (dialogBack != null)
        {
            Destroy(dialogBack);
            dialogBack = null;
        }
        // The backdrop is parented before the dialog. The dialog is therefore the later sibling
        // and is drawn on top of the backdrop.
        dialogBack = GameObject.Instantiate(dialogBackOrg);
        dialogBack.transform.SetParent(parentObj.transform);
        // Scale is reset to 1 and position is zeroed after SetParent, because reparenting with the
        // default arguments keeps the world transform and can leave a different local scale under
        // a scaled canvas.
        dialogBack.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        dialogBack.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);

        dialog = GameObject.Instantiate(dialogPrefab);
        dialog.transform.SetParent(parentObj.transform);
        dialog.transform.localPosition = new Vector2(0, 0);
        // The dialog starts at 1.2 scale and fully transparent. Each ShowDialog method then ends
        // by firing the Animator's Show trigger on it.
        dialog.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1.2f);
        dialog.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
        dialog.GetComponent<CanvasGroup>().alpha = 0;

        // The old rows were children of the old dialog, but this list still holds references to
        // them. It is emptied before the new rows are added.
        for (int i = 0; i < listSelectData.Count; ++i)
        {
            Destroy(listSelectData[i]);
            listSelectData[i] = null;
        }
        listSelectData.Clear();

        // Opens the dialog to input. It stays open until the first CloseDialog call.
        isTouchActive = true;
        return dialog;
    }

    /// <summary>
    /// Builds one row per entry. A click on any row closes the dialog with action "enter" and that
    /// row's index, and cancel goes through DialogCancelCallback. If no callback of either kind is
    /// stored, cancel leaves the dialog open.
    /// </summary>
    public void ShowDialogTimeIndex(List<TimeIndexInfo> listData, ButtonJsonCallback enterCallback = null)
    {
        Debug.LogFormat("--> ShowDialogTimeIndex : {0}", listData.Count);

        btnCloseJsonCallback = enterCallback;
        dialog = InitDialog(dialogList[(int)Type.TimeIndex]);

        listSelectData.Clear();
        // Rows are parented to the ScrollRect's content, so they scroll with it.
        ScrollRect listBack = dialog.transform.Find("ListBack").GetComponent<ScrollRect>();

        Button btnCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();

        for (int i = 0; i < listData.Count; ++i)
        {
            // Copied into a fresh local on each pass, so each listener captures its own row number
            // instead of the loop variable's final value.
            int listIndex = i;
            GameObject listItem = GameObject.Instantiate(listTimeItemOrg);
            listItem.transform.SetParent(listBack.content.transform);
            // Same scale and position reset as for the backdrop, applied to each row after it
            // joins the scroll content.
            listItem.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
            listItem.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);

            // Shows the time as minutes:seconds, with seconds padded to two digits. For an integer
            // time of 125, 125 / 60 = 2 and 125 % 60 = 5, shown as "2:05".
            listItem.transform.Find("Time").GetComponent<Text>().text = string.Format("{0:0}:{1:00}", listData[i].time / 60, listData[i].time % 60);
            listItem.transform.Find("Text").GetComponent<Text>().text = listData[i].text;
            // The entry's colour text is turned into a Color by AppData.GetColorFromText.
            listItem.transform.Find("Text").GetComponent<Text>().color = Singleton<AppData>.Instance.GetColorFromText(listData[i].color);
            listItem.GetComponent<Button>().onClick.AddListener(() =>
            {
                app.Log("--> ListSelectCallback : " + listIndex);
                JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
                result.AddField("action", "enter");
                result.AddField("index", listIndex);
                CloseDialog(result);
            });
            listSelectData.Add(listItem);
        }

        btnCancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });
        // The Show trigger fires last, after all rows and listeners are in place.
        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// index is the preselected row, which is highlighted without closing the dialog. A row click
    /// closes with action "enter" and the clicked index, and Ok closes with action "create" and no
    /// index.
    /// </summary>
    public void ShowDialogListSelect(string title, List<string> listData, int index, ButtonJsonCallback enterCallback = null)
    {
        Debug.LogFormat("--> ShowDialogListSelect : {0} / {1}", listData.Count, index);
        btnCloseJsonCallback = enterCallback;
        dialog = InitDialog(dialogList[(int)Type.ListSelect]);
        selectIndex = index;

        listSelectData.Clear();
        ScrollRect listBack = dialog.transform.Find("ListBack").GetComponent<ScrollRect>();

        Button btnOk = dialog.transform.Find("ButtonOk").GetComponent<Button>();
        Button btnCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();

        // A null or empty title keeps the text already in the prefab.
        if (!string.IsNullOrEmpty(title))
        {
            dialog.transform.Find("Title").GetComponent<Text>().text = title;
        }

        for (int i =0; i<listData.Count; ++i)
        {
            int listIndex = i;
            GameObject listItem = GameObject.Instantiate(listSelectItemOrg);
            listItem.transform.SetParent(listBack.content.transform);
            listItem.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
            listItem.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);

            // The entry goes into the row's first Text child, and ListSelectCallback recolours
            // that same child.
            listItem.GetComponentInChildren<Text>().text = listData[i];
            listItem.GetComponent<Button>().onClick.AddListener(() =>
            {
                ListSelectCallback(listIndex, true);
            });
            listSelectData.Add(listItem);
        }

        // Ok doesn't report the highlighted index. Only a row click sends an index back.
        btnOk.onClick.AddListener(() =>
        {
            JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
            result.AddField("action", "create");
            CloseDialog(result);
        });

        btnCancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });

        // With exitFlag false this only repaints the rows, so the preselected one shows as chosen.
        // An index outside 0 to Count-1 highlights no row.
        ListSelectCallback(index, false);
        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Index of the last highlighted row, which ListSelectCallback sends back as "index".
    /// </summary>
    int selectIndex;
    /// <summary>
    /// Rows built for the current list dialog, in display order, so position i is row i. InitDialog
    /// empties it.
    /// </summary>
    List<GameObject> listSelectData;

    /// <summary>
    /// Repaints every row. The chosen row gets a brighter background (alpha 55 instead of 15) and
    /// white text, and the others get grey text. With exitFlag true it then closes the dialog and
    /// reports "enter" with the chosen index.
    /// </summary>
    void ListSelectCallback(int index, bool exitFlag)
    {
        app.Log("--> ListSelectCallback : " + index);
        selectIndex = index;
        for (int i=0; i<listSelectData.Count; ++i)
        {
            listSelectData[i].GetComponent<Image>().color = i == index ? new Color32(255, 255, 255, 55) : new Color32(255, 255, 255, 15);
            listSelectData[i].GetComponentInChildren<Text>().color = i == index ? new Color32(255, 255, 255, 255) : new Color32(200, 200, 200, 255);
        }
        if (exitFlag)
        {
            JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
            result.AddField("action", "enter");
            result.AddField("index", selectIndex);
            CloseDialog(result);
        }
    }

    /// <summary>
    /// Short form with no label override and the delete button hidden.
    /// </summary>
    public void ShowDialogEdit(string title, string desc, int index, ButtonJsonCallback enterCallback = null)
    {
        ShowDialogEdit(title, string.Empty, desc, index, false, enterCallback);
    }

    /// <summary>
    /// Ok returns action "enter", the index echoed back unchanged, and the field's current text as
    /// "name". With showDelete, the No button returns "delete" with the same index; otherwise that
    /// button is deactivated. title and desc must not be null because their Length is read, and
    /// empty strings keep the prefab's text.
    /// </summary>
    public void ShowDialogEdit(string title, string descName, string desc, int index, bool showDelete, ButtonJsonCallback enterCallback = null)
    {
        Debug.LogFormat("--> ShowDialogEdit : {0} / {1}", title, desc);
        btnCloseJsonCallback = enterCallback;

        dialog = InitDialog(dialogList[(int)Type.Edit]);

        InputField inputGroupName = dialog.transform.Find("Group").GetComponent<InputField>();

        if (title.Length>0)
        {
            dialog.transform.Find("Title").GetComponent<Text>().text = title;
        }
        if (desc.Length>0)
        {
            inputGroupName.text = desc;
        }
        if (!string.IsNullOrEmpty(descName))
        {
            // descName replaces the label nested inside the input field.
            inputGroupName.transform.Find("Title").GetComponent<Text>().text = descName;
        }

        Button btnGroupNameOk = dialog.transform.Find("ButtonOk").GetComponent<Button>();
        // The field is read when Ok is pressed, so the result carries whatever the user typed, not
        // desc.
        btnGroupNameOk.onClick.AddListener(() =>
        {
            JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
            result.AddField("action", "enter");
            result.AddField("index", index);
            result.AddField("name", inputGroupName.text);
            CloseDialog(result);
        });
        // The delete action uses the prefab's No button.
        Button btnDelete = dialog.transform.Find("ButtonNo").GetComponent<Button>();
        if (!showDelete)
        {
            btnDelete.gameObject.SetActive(false);
        }
        else
        {
            btnDelete.onClick.AddListener(() =>
            {
                JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
                result.AddField("action", "delete");
                result.AddField("index", index);
                CloseDialog(result);
            });
        }

        Button btnGroupNameCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();
        btnGroupNameCancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });
        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Ok reports Ok, No reports No, and Cancel goes through DialogCancelCallback, which reports
    /// Cancel through btnCloseCallback when no JSON callback is stored.
    /// </summary>
    public void ShowDialogYesNoCancel(string title, string desc, ButtonCallback btnCallback)
    {
        Debug.LogFormat("--> ShowDialogYesNoCancel : {0} / {1}", title, desc);
        btnCloseCallback = btnCallback;
        dialog = InitDialog(dialogList[(int)Type.YesNoCancel]);

        // title and desc must be non-null. An empty string keeps the prefab's own text.
        if (title.Length > 0)
        {
            dialog.transform.Find("Title").GetComponent<Text>().text = title;
        }
        if (desc.Length > 0)
        {
            dialog.transform.Find("Desc").GetComponent<Text>().text = desc;
        }

        Button btnOk = dialog.transform.Find("ButtonOk").GetComponent<Button>();
        btnOk.onClick.AddListener(() =>
        {
            CloseDialog(BtnActionType.Ok);
        });
        Button btnNo = dialog.transform.Find("ButtonNo").GetComponent<Button>();
        btnNo.onClick.AddListener(() =>
        {
            CloseDialog(BtnActionType.No);
        });
        Button btnCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();
        btnCancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });
        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Same as the three-button form, without a No button.
    /// </summary>
    public void ShowDialogYesNo(string title, string desc, ButtonCallback btnCallback)
    {
        Debug.LogFormat("--> ShowDialogYesNo : {0} / {1}", title, desc);
        btnCloseCallback = btnCallback;
        dialog = InitDialog(dialogList[(int)Type.YesNo]);

        if (title.Length > 0)
        {
            dialog.transform.Find("Title").GetComponent<Text>().text = title;
        }
        if (desc.Length > 0)
        {
            dialog.transform.Find("Desc").GetComponent<Text>().text = desc;
        }

        Button btnOk = dialog.transform.Find("ButtonOk").GetComponent<Button>();
        btnOk.onClick.AddListener(() =>
        {
            CloseDialog(BtnActionType.Ok);
        });
        Button btnCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();
        btnCancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });
        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// desc goes into the scrolling content so long text can scroll, and quest fills the separate
    /// Quest line.
    /// </summary>
    public void ShowDialogYesNoLong(string title, string desc, string quest, ButtonCallback btnCallback)
    {
        Debug.LogFormat("--> ShowDialogYesNoLong : {0} / {1}", title, quest);
        btnCloseCallback = btnCallback;
        dialog = InitDialog(dialogList[(int)Type.YesNoLong]);

        ScrollRect listBack = dialog.transform.Find("ListBack").GetComponent<ScrollRect>();
        if (title.Length > 0)
        {
            dialog.transform.Find("Title").GetComponent<Text>().text = title;
        }
        if (desc.Length > 0)
        {
            listBack.content.transform.Find("Desc").GetComponent<Text>().text = desc;
        }
        if (quest.Length>0)
        {
            dialog.transform.Find("Quest").GetComponent<Text>().text = quest;
        }
        Button btnOk = dialog.transform.Find("ButtonOk").GetComponent<Button>();
        btnOk.onClick.AddListener(() =>
        {
            CloseDialog(BtnActionType.Ok);
        });
        Button btnCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();
        btnCancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });
        // An empty quest turns the dialog into an acknowledgement. The Ok button is widened from
        // 200 to 240 and gets a different fixed Korean label, Cancel gets a close label, and the
        // Quest line gets fixed text. Pressing Ok still reports BtnActionType.Ok.
        if (quest.Length<1)
        {
            btnOk.GetComponent<RectTransform>().sizeDelta = new Vector2(240, 55);
            btnOk.transform.Find("Text").GetComponent<Text>().text = "개인정보처리방침";
            btnCancel.transform.Find("Text").GetComponent<Text>().text = "닫  기";
            dialog.transform.Find("Quest").GetComponent<Text>().text = "약관 동의 완료";
        }
        else
        {
            // When a question is given, both buttons get fixed answer labels and the narrower 200
            // width.
            btnOk.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 55);
            btnOk.transform.Find("Text").GetComponent<Text>().text = "예";
            btnCancel.transform.Find("Text").GetComponent<Text>().text = "아 니 오";
        }
        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// There is no cancel button, so Ok is the only way to close this dialog.
    /// </summary>
    public void ShowDialogOk(string title, string desc, ButtonCallback btnCallback = null)
    {
        Debug.LogFormat("--> ShowDialogOk : {0} / {1} ", title, desc);
        btnCloseCallback = btnCallback;
        dialog = InitDialog(dialogList[(int)Type.Ok]);

        if (title.Length > 0)
        {
            dialog.transform.Find("Title").GetComponent<Text>().text = title;
        }
        if (desc.Length > 0)
        {
            dialog.transform.Find("Desc").GetComponent<Text>().text = desc;
        }

        Button btnOk = dialog.transform.Find("ButtonOk").GetComponent<Button>();
        btnOk.onClick.AddListener(() =>
        {
            CloseDialog(BtnActionType.Ok);
        });
        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Fields are prefilled only from non-empty arguments, and both arguments must be non-null. Ok
    /// reports "enter" with the fields' current text as "userId" and "userPass".
    /// </summary>
    public void ShowDialogLogin(string userId, string userPass, ButtonJsonCallback enterCallback = null)
    {
        Debug.LogFormat("--> ShowDialogLogin : {0}", userId);

        btnCloseJsonCallback = enterCallback;
        dialog = InitDialog(dialogList[(int)Type.Login]);

        InputField inputUserId = dialog.transform.Find("UserID").GetComponent<InputField>();
        InputField inputUserPass = dialog.transform.Find("UserPass").GetComponent<InputField>();

        Button btnOk = dialog.transform.Find("ButtonOk").GetComponent<Button>();
        Button btnCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();

        if (userId.Length>0)
        {
            inputUserId.text = userId;
        }
        if (userPass.Length>0)
        {
            inputUserPass.text = userPass;
        }

        // Field text is read when the button is pressed, not when the dialog opens.
        btnOk.onClick.AddListener(() =>
        {
            JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
            result.AddField("action", "enter");
            result.AddField("userId", inputUserId.text);
            result.AddField("userPass", inputUserPass.text);
            CloseDialog(result);
        });

        btnCancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });

        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// The two choices report "button 1" and "button 2". Cancel builds its own "cancel" result and
    /// calls CloseDialog directly, so unlike the other dialogs it closes even when no callback was
    /// given.
    /// </summary>
    public void ShowDialogLoginSelect(ButtonJsonCallback enterCallback = null)
    {
        Debug.LogFormat("--> ShowDialogLoginSelect");

        btnCloseJsonCallback = enterCallback;
        dialog = InitDialog(dialogList[(int)Type.LoginSelect]);

        Button btnLogin = dialog.transform.Find("Button 1").GetComponent<Button>();
        Button btnCreate = dialog.transform.Find("Button 2").GetComponent<Button>();
        Button btnCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();

        btnLogin.onClick.AddListener(() =>
        {
            JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
            result.AddField("action", "button 1");
            CloseDialog(result);
        });

        btnCreate.onClick.AddListener(() =>
        {
            JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
            result.AddField("action", "button 2");
            CloseDialog(result);
        });

        btnCancel.onClick.AddListener(() =>
        {
            JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
            result.AddField("action", "cancel");
            CloseDialog(result);
        });

        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Same pattern as the login dialog, with four fields. Each field is prefilled only from a
    /// non-empty argument, and Ok reports all four current values under userId, userPass, userName
    /// and userPhone.
    /// </summary>
    public void ShowDialogCreate(string userId, string userPass, string userName, string userPhone, ButtonJsonCallback enterCallback = null)
    {
        Debug.LogFormat("--> ShowDialogCreate : {0} / {1} / {2}", userId, userName, userPhone);

        btnCloseJsonCallback = enterCallback;
        dialog = InitDialog(dialogList[(int)Type.Create]);

        InputField inputUserId = dialog.transform.Find("UserID").GetComponent<InputField>();
        InputField inputUserPass = dialog.transform.Find("UserPass").GetComponent<InputField>();
        InputField inputUserName = dialog.transform.Find("UserName").GetComponent<InputField>();
        InputField inputUserPhone = dialog.transform.Find("UserPhone").GetComponent<InputField>();

        Button btnOk = dialog.transform.Find("ButtonOk").GetComponent<Button>();
        Button btnCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();

        if (userId.Length > 0)
        {
            inputUserId.text = userId;
        }
        if (userPass.Length > 0)
        {
            inputUserPass.text = userPass;
        }
        if (userName.Length > 0)
        {
            inputUserName.text = userName;
        }
        if (userPhone.Length > 0)
        {
            inputUserPhone.text = userPhone;
        }

        btnOk.onClick.AddListener(() =>
        {
            JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
            result.AddField("action", "enter");
            result.AddField("userId", inputUserId.text);
            result.AddField("userPass", inputUserPass.text);
            result.AddField("userName", inputUserName.text);
            result.AddField("userPhone", inputUserPhone.text);
            CloseDialog(result);
        });

        btnCancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });

        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Shared by every cancel button except the login-select one. The JSON callback is checked
    /// first. If neither callback is stored, nothing is sent and the dialog stays open.
    /// </summary>
    public void DialogCancelCallback()
    {
        if (btnCloseJsonCallback != null)
        {
            JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
            result.AddField("action", "cancel");
            CloseDialog(result);
        }
        else if (btnCloseCallback != null)
        {
            CloseDialog(BtnActionType.Cancel);
        }
    }

    /// <summary>
    /// price and title, when non-empty, overwrite the texts on the purchase button. With activeFlag
    /// true the purchase button gets no listener, so pressing it does nothing; with false it
    /// reports Ok. No, Terms and Privarcy each report their own BtnActionType.
    /// </summary>
    public void ShowDialogInApp(string price, string title, string desc, bool activeFlag, ButtonCallback btnCallback = null)
    {
        Debug.LogFormat("--> ShowDialogInApp : " + activeFlag);
        btnCloseCallback = btnCallback;
        dialog = InitDialog(dialogList[(int)Type.InApp]);

        Button btnInApp_0 = dialog.transform.Find("InApp_0").GetComponent<Button>();
        Button btnInApp_No = dialog.transform.Find("ButtonNo").GetComponent<Button>();
        Button btnInApp_Cancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();
        // The terms and privacy buttons also close this dialog, and the caller receives the action
        // after the close delay.
        Button btnTerms = dialog.transform.Find("ButtonTerms").GetComponent<Button>();
        Button btnPrivercy = dialog.transform.Find("ButtonPrivercy").GetComponent<Button>();

        if (price.Length>0)
        {
            btnInApp_0.transform.Find("Price").GetComponent<Text>().text = price;
        }

        if (title.Length>0)
        {
            btnInApp_0.transform.Find("Title").GetComponent<Text>().text = title;
        }

        if (!activeFlag)
        {
            btnInApp_0.onClick.AddListener(() =>
            {
                CloseDialog(BtnActionType.Ok);
            });
        }

        btnInApp_No.onClick.AddListener(() =>
        {
            CloseDialog(BtnActionType.No);
        });

        btnTerms.onClick.AddListener(() =>
        {
            CloseDialog(BtnActionType.Terms);
        });

        btnPrivercy.onClick.AddListener(() =>
        {
            CloseDialog(BtnActionType.Privarcy);
        });

        btnInApp_Cancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });
        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Builds from the InAppHelpAndroid prefab. purchaseFlag only chooses which fixed label the
    /// cancel button shows. Ok reports Ok, and cancel goes through DialogCancelCallback.
    /// </summary>
    public void ShowDialogInAppHelp(bool purchaseFlag, ButtonCallback btnCallback = null)
    {
        Debug.LogFormat("--> ShowDialogInAppHelp : " + purchaseFlag);
        btnCloseCallback = btnCallback;
        dialog = InitDialog(dialogList[(int)Type.InAppHelpAndroid]);

        Button btnOk = dialog.transform.Find("ButtonOk").GetComponent<Button>();
        btnOk.onClick.AddListener(() =>
        {
            CloseDialog(BtnActionType.Ok);
        });
        Button btnCancel = dialog.transform.Find("ButtonCancel").GetComponent<Button>();

        if (purchaseFlag)
        {
            btnCancel.transform.Find("Text").GetComponent<Text>().text = "취  소";
        }
        else
        {
            btnCancel.transform.Find("Text").GetComponent<Text>().text = "닫  기";
        }
        btnCancel.onClick.AddListener(() =>
        {
            DialogCancelCallback();
        });
        dialog.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Supplies a fixed Korean terms-of-use title and body to the four-argument overload. quest and
    /// btnCallback pass through unchanged, so an empty quest gives the acknowledgement layout.
    /// </summary>
    public void ShowDialogYesNoLong(string quest, ButtonCallback btnCallback)
    {
        // The body is one concatenated literal whose embedded newline escapes become line breaks
        // in the scrolling Desc text.
        ShowDialogYesNoLong("'NORVANIA Player' 이용 약관"
            , "제1장 총칙\n\n"
            + "제1조 (목적)\n"
            + "본 약관은 회원이 NORVANIA 아카데미(이하 '회사')에서 제공하는 NORVANIA Player 서비스를 이용하는 것과 관련하여 회원과 회사 간의 권리, 의무 및 책임사항, 서비스 이용에 따른 이용조건 및 절차 등 기본적인 사항을 규정함을 목적으로 합니다.\n"
            + "제2조 (약관의 효력 및 변경)\n"
            + "① 회사가 본 약관의 내용을 'NORVANIA Player' 서비스의 홈페이지(http://www.player-shop.example) 또는 이동통신형 단말기(이하 '단말기')를 통하여 구현된 서비스 화면에 게시하거나 기타의 방법으로 이용자에게 공시하고, 이에 동의한 이용자가 본 서비스에 가입하여 회원이 되었을 때 약관은 그 효력이 발생합니다.\n"
            + "② 회사는 필요하다고 인정되면 본 약관을 변경할 수 있으며, 약관을 변경할 때에는 곧바로 전 항과 같은 방법으로 변경 7일 전에 본 약관 제19조의 방법으로 공지하거나 통지합니다. 다만, 회원의 권리를 제한하거나 회원에게 의무를 부과하는 것 등에 관한 중요한 규정을 변경할 때는 변경 30일 전에 위 방법으로 공지하거나 통지합니다.\n"
            + "③ 회사가 제2항에 따라 변경된 약관을 공지하거나 통지하면서, 회원에게 약관 변경 적용일까지 거부 의사를 표시하지 않으면 약관의 변경에 동의한 것으로 간주한다는 내용을 공지하거나 통지하였음에도 회원이 명시적으로 약관 변경에 대한 거부 의사를 표시하지 않는다면 회원이 변경된 약관에 동의한 것으로 간주합니다. 변경된 약관에 동의하지 않는 회원은 'NORVANIA Player' 서비스의 이용을 중단하고 이용 계약을 해지할 수 있습니다.\n"
            + "제3조 (약관 외 준칙)\n"
            + "① 본 약관에 밝히지 않은 사항은 전기통신기본법, 전기통신사업법, 정보통신망 이용촉진 및 정보보호 등에 관한 법률, 위치정보의 보호 및 이용 등에 관한 법률, 전자상거래 등에서의 소비자보호에 관한 법률 등(이하 ‘관계 법령’) 및 회사가 정한 본 서비스 세부이용지침 등의 규정을 따릅니다.\n"
            + "② 회사는 필요한 경우 특정 서비스에 관하여 적용될 사항(이하 '개별약관'이라 함)을 정하여 이를 제2조 제2항의 방법에 의하여 공지할 수 있습니다.\n"
            + "③ 회사는 필요하면 본 서비스 이용과 관련된 세부이용지침을 정하여 이를 제2조 제2항의 방법으로 공지할 수 있습니다.\n"
            + "④ 본 약관과 관련하여 회사의 정책 변경, 법령의 제,개정, 공공기관의 고시나 지침 등에 따라 회사가 홈페이지의 공지사항 게시판 등을 통해 공지하는 내용도 이용계약의 일부를 구성합니다.\n"
            + "제4조(용어의 정의)\n"
            + "① 본 약관에서 사용하는 용어의 정의는 다음과 같습니다.\n"
            + " - 'NORVANIA Player'(이하 '본 서비스')이란 회원의 이동전화, 휴대용 단말기 등 각종 유무선 기기(이하 '단말기')의 위치정보(GPS, 음파 등 이용)를 기반으로 회원이 이용할 수 있는 제반 서비스로서 제9조에 규정된 서비스를 말합니다.\n"
            + " - '회원'이란 이동전화 서비스 이용자로서 본 서비스 약관에 동의하고 인증절차를 거쳐 가입을 완료하여 본 서비스를 이용할 수 있는 권한을 취득한 자를 말합니다. 다만, 인증절차를 마치지 않아 가입을 완료하지 않은 상태에 있는 이용자는 ‘준회원’으로 취급되며 본 서비스 이용에 제한을 받을 수 있습니다.\n"
            + " - '제휴사'란 회사와의 계약하에 회원에게 본 서비스를 통하여 상품 등을 판매하거나 각종 정보 및 혜택, 멤버십 포인트 및 로그인 서비스, 스탬프, 티켓, 쿠폰 또는 상품권 등을 제공하는 회사를 말합니다.\n"
            + " - '운영자'란 본 서비스의 전반적인 관리와 원활한 운영을 위하여 회사가 선정한 자를 말합니다.\n"
            + " - '모바일 애플리케이션' 회원이 단말기에 내려받아 설치함으로써 본 서비스를 단말기상에서 이용할 수 있도록 하는 프로그램을 말합니다.\n"
            + " - '멤버십 타운'이란 고객이 이동전화 단말기를 통해 접속하여 제휴사의 멤버십 포인트 서비스 회원에 가입하거나 멤버십 카드, 스탬프, 티켓, 쿠폰, 상품권 등을 내려받을 수 있는 무선 인터넷 페이지(http://player-shop.example ,WAP, 모바일웹)를 말합니다.\n"
            + " - 'NORVANIA Player 로그인'이란 회원이 별도 추가 정보의 입력 없이 회사의 다른 서비스 또는 제휴사의 서비스에 가입할 수 있도록 본 서비스가 제공하는 기능을 말합니다.\n"
            + "  - '상품 등'이란 회원이 구매하거나 기타의 방법으로 적법하게 취득한 재화(쿠폰, 상품권 등 포함) 또는 용역으로서 모든 상품을 말합니다.\n"
            + "② 본 약관에서 사용하는 용어의 정의는 전 항에서 정하는 것을 제외하고는 관계 법령과 서비스별 안내에서 정하는 바를 따릅니다.\n"

            + "\n제2장 서비스 이용계약\n"
            + "\n제5조 (이용 계약의 성립)\n"
            + "① 회사는 본 서비스를 이용하고자 하는 자(이하 ‘이용자’)가 홈페이지 또는 단말기를 통하여 제시된 본 서비스 이용약관에 '동의함' 버튼을 선택한 뒤 개인회원 가입 버튼을 클릭하여 전송하면 약관에 동의하는 것으로 간주합니다."
            + "② 이용 계약은 전 항의 약관 동의를 포함하는 이용자의 서비스 이용 신청을 회사가 승낙하면 성립합니다."
            + "제6조 (이용 신청)\n"
            + "이용 신청은 이용자가 회원이 되어 본 서비스를 이용하기 위해 수행하는 절차로서, 이용자가 본 서비스의 모바일 애플리케이션을 내려받은 후 최초 실행 때 제시되는 이용약관에 동의하고 가입 신청 절차를 수행하는 방식으로 이루어집니다. 다만, 본 서비스 중 일부 서비스는 회원으로 가입하지 않고 이용가능하며 그 경우에는 별도 회원가입 절차를 진행하지 않습니다."
            + "제7조 (이용 신청의 승낙)\n"
            + "① 회사는 전 조의 규정에 따른 유효한 이용 신청이 있으면 이용자의 서비스 이용 신청을 승낙합니다.\n"
            + "② 회사가 이용자의 이용 신청을 승낙하는 동시에 이용자는 회사가 제공하는 본 서비스의 회원이 되어 본 서비스를 모두 이용할 수 있으며, 본 서비스의 이용에 따른 별도의 비용이 들어가게 되면 회사는 회원에게 이를 알립니다.\n"
            + "제8조 (이용 신청에 대한 승낙의 제한)\n"
            + "회사는 다음 각 호에 해당하는 이용자의 이용 신청에 대하여는 승낙을 하지 않을 수 있습니다. "
            + "다른 사람의 명의를 사용하거나 이동전화 명의자의 허락 없이 SMS 인증, 범용공인인증 또는 신용카드인증을 수행하는 등 이용자 등록 시 허위로 신청하는 경우. "
            + "회사에 의하여 이용계약이 해지된 날로부터 2개월 이내에 재이용신청을 하는 경우. "
            + "기술상 서비스 제공이 불가능한 경우. "
            + "고객 등록 사항을 누락하거나 오기하여 신청하는 경우. "
            + "E-mail 승인 또는 SMS 인증 등 회사가 정한 인증절차를 완료하지 않은 경우, "
            + "만 14세 미만의 아동인 경우. "
            + "가입신청자가 회원 자격을 상실한 사실이 있는 경우. 단, 회원 자격을 상실한 날로부터 1년이 경과한 자로서 회사의 재가입 승낙을 얻은 경우에는 그러하지 아니합니다. "
            + "회사로부터 회원자격정지 조치 등을 받은 회원이 그 조치기간 중에 이용계약을 임의 해지하고 재이용신청을 하는 경우. "
            + "사회의 안녕질서 또는 미풍양속을 저해하거나, 저해할 목적으로 신청한 경우 "
            + "기타 회사가 정한 이용신청 요건이 만족되지 않았거나 위법 또는 부당한 이용신청임이 확인된 경우 또는 회원의 책임 있는 사유로 인하여 회사가 승낙할 수 없는 경우\n"

            + "\n제3장 서비스 이용\n"
            + "\n제9조 (서비스의 내용)\n"
            + "① 회사는 이용자 또는 회원에게 다음 각 호의 서비스를 제공합니다.\n"
            + " - 회원 주변에서 회사 또는 제휴사가 제공하는 혜택 정보 또는 광고를 배너 또는 기타 적법한 수단으로 회원에게 제공/전송하는 서비스.\n"
            + " - 제휴사가 회원에게 제공하는 서비스를 관람 또는 이용할 수 있는 이용권 등의 구매, 조회 및 관련 정보의 알림, 추천 등 일체의 서비스.\n"
            + " - 회사가 제공하는 NORVANIA Player 로그인을 이용할 수 있도록 하는 서비스.\n"
            + " - 기타 회사가 본 서비스의 본질에 부합하며, 회원의 편의성을 향상시킨다고 판단하여 유·무선 인터넷, 모바일 어플리케이션을 통해 제공하는 일체의 서비스\n"
            + "② 회원은 본 서비스에서 제공하는 모든 서비스를 이용할 수 있으며, 일부 서비스의 경우는 별도의 모바일 어플리케이션을 통해서도 이용할 수 있습니다.\n"
            + "③ 본 서비스 내 개별 서비스별 구체적인 안내사항은 개별서비스 화면에서 확인할 수 있습니다\n"
            + "제 10 조 (서비스의 이용 개시)\n"
            + "① 회사는 이용자가 본 서비스의 모바일 어플리케이션을 본인 명의의 단말기에 다운로드 및 설치한 뒤 이용약관에 동의함으로써 본 서비스의 제공을 개시합니다.\n"
            + " - 회사가 정하는 일부 서비스의 경우 이용약관 동의 없이 사용할 수 있으나, 회사의 방침에 따라 제한될 수 있습니다.\n"
            + "제11조 (대리행위 및 보증의 부인)\n"
            + "① 회사는 회원과 제휴사 간의 자유로운 서비스의 매개를 위한 시스템을 운영 및 관리, 제공할 뿐이므로 회원 또는 제휴사를 대리하지 않으며, 회원과 제휴사 또는 회원과 회원 사이에 성립된 계약과 관련된 책임과 회원이 제공한 정보에 대한 책임은 해당 회원이 직접 부담하여야 합니다.\n"
            + "② 회사는 본 서비스를 통하여 이루어지는 회원과 제휴사 간의 계약과 관련하여 체결 의사의 존재 여부 및 진정성, 계약 내용 및 조건의 완전성, 안정성, 적법성 및 타인의 권리에 대한 비침해성, 회원 또는 제휴사가 입력하는 정보 및 그 정보를 통하여 링크된 URL에 게재된 자료의 진실성 또는 적법성 등 일체에 대하여 보증하지 않으며, 이와 관련한 일체의 위험과 책임은 해당 회원 또는 제휴사가 전적으로 부담합니다.\n"
            + "③ 회원은 상품 등을 구매하기 전에 반드시 그 상세 내용과 거래 조건을 정확하게 확인한 후 구매해야 합니다. 한편, 구매의 철회, 환불 등 제반 문제는 회원과 제휴사 간의 문제이므로 회사는 이에 관여하지 않습니다. 다만, 회사는 회원과 제휴사 간의 거래와 관련하여 통신판매중개자로서 `전자상거래 등에서의 소비자보호에 관한 법률’ 등 관련 법령에서 정한 책임은 부담합니다.\n"
            + "④ 본 서비스에서 회사는 회사의 기프티콘 서비스를 회원에게 제공하며, 기프티콘 서비스를 통한 상품 등의 구매에 대하여는 기프티콘 서비스의 이용약관과 정책에 따라 철회, 환불 등의 절차를 진행합니다.\n"
            + "제12조 (서비스의 이용시간)\n"
            + "① 본 서비스의 이용은 연중무휴 1일 24시간을 원칙으로 합니다. 다만, 회사의 업무상이나 기술상의 이유로 또는 이동전화망이나 인터넷망의 불안정이나 기술상의 이유로 본 서비스가 일시 중지될 수 있으며, 운영상의 필요성으로 회사가 정한 기간에 본 서비스가 일시 중지될 수 있습니다.\u2028② 회사는 본 서비스를 일정 범위로 나누어 범위별로 이용할 수 있는 시간을 별도로 정할 수 있으며 이때 그 내용을 공지합니다.\n"
            + "제13조 (서비스의 변경 및 중지)\n"
            + "① 회사는 본 서비스를 변경하여 제공할 수 있습니다. 이때 회사는 변경될 서비스의 내용과 제공일자를 제19조에서 정한 방법으로 회원에게 공지하거나 통지합니다.\n"
            + "② 회사는 다음 각 호에 해당하면 본 서비스의 전부 또는 일부를 제한하거나 중지할 수 있습니다.\n"
            + " - 서비스용 설비의 보수 등 공사로 부득이한 경우.\n"
            + " - 회원이 회사의 본 서비스 운영을 방해하는 경우.\n"
            + " - 정전, 제반 설비의 장애 또는 이용량의 폭주 등으로 정상적인 서비스 이용에 지장이 있는 경우\u00A0\u2028"
            + "4. 본 서비스의 변경 및 중단 등과 같은 특수한 사정으로 본 서비스를 유지할 수 없는 경우\u2028"
            + "5. 기타 천재지변, 국가비상사태 등 불가항력 사유가 있는 경우.\n"
            + "③ 전 항에 따라 본 서비스를 중단할 때에는 회사는 제19조에서 정한 방법으로 회원에게 통지합니다. 다만, 회사가 통제할 수 없는 사유로 본 서비스를 중단(회사 또는 운영자의 고의ㆍ과실이 없는 디스크 장애, 시스템 다운 등)하게 되어 미리 통지할 수 없었을 때에는 그렇지 않습니다.\n"
            + "④ 회사는 고의 또는 과실이 없는 한 본 조에 따른 본 서비스의 변경, 중지로 발생하는 문제에 대해 어떠한 책임도 지지 않습니다.제14조 (정보의 제공 및 광고의 게재)\n"
            + "① 회사는 본 서비스의 운영과 관련한 공지사항을 본 서비스의 홈페이지 또는 모바일 애플리케이션의 서비스 화면에 게재하거나 문자메시지(SMS), 이메일(E-mail), 스마트푸시(Smart Push)등으로 통지할 수 있습니다.\n"
            + "② 회사는 본 서비스의 운영과 관련한 각종 정보와 광고를 본 서비스의 홈페이지 또는 모바일 애플리케이션의 서비스 화면에 게재하거나 회원의 동의를 얻어 이메일(E-mail), 우편, 단문/장문 문자메시지(SMS/MMS), 텔레마케팅(TM) 등의 방법으로 회원에게 제공할 수 있습니다.\n"
            + "제15조 (게시물 또는 내용물의 게시 등 중단)\n"
            + "① 회사는 회원이 게시하거나 전달하는 모든 게시물이 다음 각 호에 해당한다고 판단되면 사전 통지 없이 게시, 전달 등을 중단할 수 있으며, 이에 대해 회사는 어떠한 책임도 지지 않습니다.\n"
            + " - 회사, 다른 회원 또는 제3자를 비방하거나 중상모략으로 명예를 손상하는 경우.\n"
            + " - 공공질서와 미풍양속을 거스르는 내용의 게시물을 유포하는 경우.\n"
            + " - 범죄 행위에 결부된다고 인정되는 경우.\n"
            + " - 회사 또는 제3자의 저작권 등 기타 권리를 침해하는 경우.\n"
            + " - 본 조 제2항에 정한 세부이용지침을 통하여 회사에서 규정한 게시 기간을 초과한 경우.\n"
            + " - 불필요하거나 승인되지 않은 광고, 판촉물을 게재하는 경우.\n"
            + " - 기타 관계 법령과 회사의 지침 등을 위반하는 것으로 판단되는 경우.\n"
            + "② 회사는 게시물과 관련된 세부이용지침을 별도로 정하여 시행할 수 있으며, 회원은 그 지침에 따라 각종 게시물을 등록하거나 삭제하여야 합니다.\n"
            + "제16조(게시물의 지적재산권)\n"
            + "① 회원이 본 서비스 내에 게시한 게시물에 대한 저작권 및 관련 책임은 해당 회원에게 있으며 회사는 본 서비스의 활성화를 위하여 회원의 게시물을 서비스 내에 게시하거나 활용할 수 있습니다.\n"
            + "② 회사는 회원이 본 서비스 내에 게시한 게시물이 타인의 저작권 등 지적 재산권을 침해하더라도, 이에 대한 민ㆍ형사상의 책임을 지지 않습니다. 만일 회원이 타인의 저작권 등 지적 재산권을 침해하여 회사가 타인으로부터 손해배상 청구 등 이의제기를 받는다면 회원은 회사의 면책을 위하여 노력해야 하며, 회사가 면책되지 못할 때에는 회사에 발생한 모든 손해를 부담해야 합니다.\n"
            + "③ 회사는 게시한 회원의 동의 없이 게시물을 본 서비스 내 이용 외에 다른 목적으로 사용할 수 없습니다. 단, 회사의 본 서비스를 홍보할 목적으로 미디어, 통신사 등에 이용자의 게시물 내용을 보도, 방영하게 할 때에는 회원에게 미리 동의를 구합니다.\n"
            + "④ 회사는 회원이 탈퇴하거나 적법한 사유로 해지되면 해당 회원이 게시하였던 게시물을 삭제할 수 있습니다.\n"
            + "⑤ 회사가 작성한 저작물에 대한 저작권은 회사에 귀속됩니다.\n"
            + "⑥ 회원은 본 서비스를 이용하여 얻은 정보를 가공, 판매하는 행위 등 본 서비스에 게재된 자료를 영리 목적으로 이용하거나 제3자에게 이용하게 할 수 없으며, 게시물에 대한 저작권 침해는 관계 법령의 적용을 받습니다.\n"

            + "\n제4장 계약당사자의 의무\n"
            + "\n제17조 (회사의 의무)\n"
            + "① 회사는 본 서비스 제공과 관련하여 수집한 회원의 개인정보 또는 개인위치정보(이하 통칭할 경우 ‘개인정보 등’)를 해당 회원의 동의 없이 제3자에게 제공, 누설, 전송, 배포하지 않습니다. 단, 관계 법령에 따라 권한 있는 자가 적법한 절차를 통해 개인정보의 제공을 요청할 때에는 그렇지 않습니다.\n"
            + "② 회사는 서비스의 개선, 고객 만족도 향상 등의 목적으로 회원의 사전 동의 없이 회원 전체 또는 일부의 개인정보에 관한 통계자료를 작성하여 이를 사용할 수 있습니다.\n"
            + "③ 회사는 본 서비스와 관련한 회원의 불만사항이 접수되면 이를 신속하게 처리해야 하며, 신속한 처리가 어려울 때에는 그 사유와 처리 일정을 홈페이지의 공지사항 또는 이동전화망을 통하여 구현된 서비스 화면에 게재하거나 문자메시지(SMS) 등으로 해당 회원에게 통지합니다.\n"
            + "④ 본 서비스로 말미암아 회원에게 손해가 발생하였을 때 그러한 손해가 회사의 고의나 과실에서 비롯되었다면 회사에서 책임을 부담하며, 그 책임의 범위는 통상손해에 한합니다.\n"
            + "⑤ 회사는 관련 법령 등 본 서비스의 운영, 유지와 관련된 법규를 지킵니다.\n"
            + "제18조 (회원의 의무)\n"
            + "① 회원은 본 서비스를 이용할 때 다음 각 호의 1에 해당하는 행위를 해서는 안 됩니다.\n"
            + " - 이용 신청 또는 변경 때 거짓된 정보를 적거나 다른 회원의 이동전화번호를 무단으로 부정하게 사용하는 행위.\n"
            + " - 본 서비스를 이용하여 얻은 회사의 정보를 회사의 사전 동의 없이 복제 또는 유통하거나 상업적으로 이용하는 행위.\n"
            + " - 회사 또는 제3자의 지적 재산권 등 기타 권리를 침해하는 행위.\n"
            + " - 본 서비스와 관련된 설비의 오동작이나 정보 등의 파괴 및 혼란을 유발하는 컴퓨터 바이러스 감염 자료를 등록 또는 유포, 연결(링크)하는 행위.\n"
            + " - 본 서비스 운영을 고의로 방해하거나 본 서비스의 안정적 운영을 방해할 수 있는 정보 및 수신자의 명시적인 수신거부 의사를 거부하고 광고성 정보를 전송하는 행위.\n"
            + " - 타인으로 가장하거나 타인과의 관계를 허위로 명시하는 행위.\n"
            + " - 다른 회원의 개인정보를 수집, 저장, 공개하는 행위.\n"
            + " - 자기 또는 타인에게 재산상의 이익을 주거나 타인에게 손해를 끼칠 목적으로 거짓된 정보를 유통하는 행위.\n"
            + " - 기타 불법적이거나 부당한 행위.\n"
            + "② 본 서비스에 관한 저작권 및 지적재산권 등 모든 권리는 회사에 귀속되며, 회원은 회사로부터 본 서비스를 이용할 수 있는 사용권을 획득한 것이므로 회원은 관계 법령, 본 약관 및 위치기반서비스 이용약관의 규정, 이용안내 및 본 서비스상에 공지한 주의사항, 회사가 통지하는 사항 등을 지켜야 하며, 기타 회사의 업무에 방해되는 행위를 해서는 안 됩니다.\n"
            + "③ 회원은 회사에서 공식적으로 인정한 경우 이외에는 본 서비스를 이용하여 상품을 판매하는 영업활동을 할 수 없으며, 특히 해킹, 광고를 통한 수익, 음란 사이트를 통한 영업활동의 결과 및 손실, 관계기관에 의한 구속 등 법적 조치 등에 관해 회사는 책임을 지지 않으며, 이러한 행위로 회사에 손해가 발생했을 때 회원은 회사에 대하여 손해배상 의무를 집니다.\n"
            + "④ 회원이 본 조 제1항에 명시된 행위를 했을 때 회사는 부가적으로 제공한 혜택의 일부 또는 전부의 회수, 특정 서비스의 이용제한, 이용계약의 해지, 손해배상의 청구 등의 조치를 할 수 있습니다.\n"
            + "⑤ 본 조 제4항에서 정한 조치를 할 때 회사는 해당 내용을 미리 회원에게 통보하며, 회원과 연락할 수 없거나 긴급을 요할 때에는 먼저 조치한 후에 통보할 수 있습니다.\n"
            + "⑥ 회원은 본 조 제4항에 따른 회사의 조치에 대해 항변 사유가 있으면, 회사가 인정하는 경우 즉시 본 서비스의 이용을 재개합니다.\n"
            + "제19조 (회원에 대한 통지)\n"
            + "① 회원에게 통지할 때 회사는 해당 내용을 홈페이지의 공지사항 또는 모바일 어플리케이션의 서비스 화면에 게재하거나 문자메시지(SMS) 등으로 회원에게 전달할 수 있습니다.\n"
            + "② 회사가 불특정 다수 회원에게 통지할 때는 홈페이지 또는 모바일 어플리케이션의 서비스 화면에 7일 이상 게시하는 것으로 개별 통지를 대신할 수 있습니다.\n"
            + "제20조 (이용자의 개인정보 등 보호)\n"
            + "회사는 관련 법령이 정하는 바에 따라 회원 등록정보를 포함한 회원의 개인정보 등을 보호하기 위하여 노력합니다. 회원의 개인정보 등에 대한 보호와 관련된 사항은 관련 법령 및 회사가 정하는 '개인정보취급방침'에 정한 바를 따릅니다.\n"
            + "제21조 (개인정보의 제공, 위탁)\n"
            + "① 회사는 본 서비스의 제공을 위하여 관련 법령에 따라 회원의 개인정보 등을 제휴사, 가맹점 또는 위탁사 등에 제공할 수 있습니다.\n"
            + "② 회사는 수집된 개인정보의 취급 및 관리 업무(이하 '업무')를 스스로 수행함을 원칙으로 하나, 필요하면 업무의 일부 또는 전부를 회사가 선정한 회사에 위탁할 수 있습니다.\n"
            + "③ 회사는 회원의 개인정보 등을 본 서비스를 제공하기 위한 목적 이외의 용도로 사용하거나 회원의 동의 없이 제3자에게 제공하지 않습니다. 단, 다음의 경우는 예외로 합니다.\n"
            + " - 배송에 필요한 최소한의 회원의 개인정보(성명, 주소, 전화번호)를 배송업체에 알려주는 경우.\n"
            + " - 통계작성, 학술연구, 시장조사에 필요한 경우로서 특정 개인을 식별할 수 없는 형태로 제공하는 경우.\n"
            + " - 상품 등의 거래에 따른 대금정산을 위하여 필요한 경우.\n"
            + " - 법령이 회원의 개인정보 등의 이용과 제3자에 대한 정보제공을 허용하는 경우\n"

            + "\n제5장 계약해지 및 이용제한\n"
            + "\n제22조 (계약해지 및 이용제한)\n"
            + "① 회원은 언제든지 회사에 이용계약 해지의 의사를 통지하여 이용계약을 해지할 수 있습니다. 단, 해지의사를 통지하기 전에 현재 진행 중인 모든 상품의 거래를 완료하거나 철회 또는 취소하여야 하며, 거래를 철회하거나 취소했을 때 발생할 수 있는 불이익은 회원 본인이 부담하여야 합니다.\n"
            + "② 회원 탈퇴로 인해 발생한 불이익에 대한 책임은 회원 본인이 져야 하며, 이용계약이 종료되면 회사는 회원에게 부가적으로 제공한 각종 혜택을 회수할 수 있습니다.\n"
            + "③ 회사는 회원이 임의 해지, 재가입 등을 반복적으로 행하여 회사가 제공하는 할인쿠폰, 이벤트 혜택 등의 경제적 이익을 취하거나 이 과정에서 타인의 명의를 무단으로 사용하는 등 불법과 편법 행위를 하는 회원을 차단하기 위하여 회원의 회원탈퇴 후 3개월 동안 해당 회원의 아이디(ID), 성명, 본인확인기관을 통해 받는 연계정보(CI), 중복가입 식별정보(DI), 탈퇴일자, 탈퇴사유 등 개인정보를 보관합니다.\n"
            + "④ 회사는 회원이 제18조에 규정한 회원의 의무를 이행하지 않으면 사전 통지 없이 즉시 이용계약을 해지하거나 본 서비스의 제공을 중지할 수 있습니다.\n"
            + "⑤ 회사는 회원 가입 후 1년 동안 본 서비스를 사용한 적이 없는 회원에게 서비스를 계속 사용할지를 묻고, 회사가 정한 기한 내에 그에 대한 답변이 없으면 관계 법령에 따라 조치를 취할 수 있습니다.\n"
            + "⑥ 본 조 제4항과 제5항에 규정된 회사의 조치에 대해 회원은 회사가 정한 절차에 따라 이의신청을 할 수 있습니다.\n"
            + "⑦ 전 항의 이의가 정당하다고 회사가 인정하면, 회사는 즉시 본 서비스의 이용을 재개합니다.\n"
            + "제23조 (양도 금지)\n"
            + "회원은 본 서비스의 이용권한 등 이용 계약상 지위를 타인에게 양도, 증여할 수 없으며, 담보로 제공할 수 없습니다.\u2028\n"

            + "제6장 손해배상 등\n"
            + "제24조 (손해배상)\n"
            + "① 본 약관의 규정을 위반하여 회사에 손해를 끼친 회원은 회사에 발생한 모든 손해를 배상해야 합니다.\n"
            + "② 회원이 본 서비스를 이용하면서 불법 행위나 본 약관을 위반하는 행위를 하여 회사가 해당 회원 이외의 제3자로부터 손해배상 청구 또는 소송을 비롯한 각종 이의제기를 받는다면 해당 회원은 자신의 책임과 비용으로 회사를 면책시켜야 하며, 회사가 면책되지 못하면 회사에 발생한 모든 손해를 배상해야 합니다.\n"
            + "제25조 (면책사항)\n"
            + "① 천재지변 또는 이에 준하는 불가항력으로 본 서비스를 제공할 수 없을 때 회사는 본 서비스 제공에 관한 책임이 면제됩니다.\n"
            + "② 회사는 회사의 귀책사유가 아닌 사유로 발생한 본 서비스의 이용장애에 대해 책임을 지지 않습니다.\n"
            + "③ 회사는 회원이 본 서비스를 이용하여 기대하는 수익을 달성하지 못했거나 상실한 것에 대해 책임을 지지 않으며 그 밖에 본 서비스를 통하여 얻은 정보로 인하여 발생한 손해 등에 대해서도 책임을 지지 않습니다. 회사는 회원이 사이트에 게재한 정보, 자료, 사실의 신뢰도 및 정확성 등에 대해 책임을 지지 않습니다.\n"
            + "④ 회사는 본 서비스를 매개로 회원 상호 간 또는 회원과 제3자 상호 간에 분쟁이 발생하였을 때 이에 개입할 의무가 없으며 분쟁에 따른 손해를 배상할 책임도 없습니다.\n"
            + "⑤ 회원이 자신의 개인정보를 타인에게 유출하거나 제공하여 발생하는 피해에 대해 회사는 일절 책임을 지지 않습니다.\n"
            + "⑥ 제휴사 또는 회원이 상품 등이나 게시물을 통해 표현하거나 드러내는 제휴사 또는 회원의 견해와 회사의 견해는 무관하며, 회사는 제휴사 또는 회원이 제공하는 상품 등이나 게시물의 정보 등에 대해 어떠한 책임도 부담하지 않습니다.\n"
            + "⑦ 본 서비스 화면에서 링크, 배너 등을 통하여 연결된 회사(이하 ‘피연결회사’)와 회원 간에 이루어진 거래에 회사는 개입하지 않으며, 해당 거래에 대해 책임을 지지 않습니다.\n"
            + "제26조 (관할법원)\n"
            + "① 본 서비스 이용과 관련하여 회사와 회원 사이에 분쟁이 발생하면, 회사와 회원은 분쟁의 해결을 위해 성실히 협의합니다.\n"
            + "② 전 항의 협의에도 불구하고 분쟁이 해결되지 않으면, 회사와 회원 양 당사자는 민사소송법상의 관할법원에 소를 제기할 수 있습니다.\n"

            + "\n부칙\n"
            + "(시행일) 본 약관은 2018년 3월 12일부터 시행합니다."
            , quest, btnCallback);
    }
}
