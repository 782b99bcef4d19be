/*
 * Shows one note for viewing or editing and sends its save and delete actions through yes/no
 * confirmation dialogs. Show fills the fields from the given note and AppData and stores the note,
 * mode and callback that the dialog handlers use later. When the user confirms, a handler updates
 * the note, passes action code 0 for save or 1 for delete to the caller's callback, then plays the
 * hide animation before deactivating the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class NoteScreen : MonoBehaviour {

    public NoteInfo noteInfo;
    public Text titleText;
    public InputField descText;
    public Text infoText;
    public Button buttonAdd;
    public Button buttonDel;
    public Button buttonShare;

    AppData app;

    bool isNewNote;
    bool isAwake;
    NoteRefreshCallback refreshCallback;
    public delegate void NoteRefreshCallback(int action, NoteInfo noteInfo);


    /// <summary>
    /// The isAwake flag keeps the button listeners from being registered twice if Awake is called
    /// again.
    /// </summary>
    void Awake() {
        if (isAwake) return;
        isAwake = true;

        app = AppData.Instance;


        buttonAdd.onClick.AddListener(() => {
            app.Log("--> buttonAdd.onClick : " + descText.text, false);
            // An empty text field does nothing, so no dialog opens for an empty note.
            if (descText.text.Length < 1) return;
            if (isNewNote) {
                DialogManager.Instance.ShowDialogYesNo("알 림", "새 노트를 추가 하시겠습니까 ?", AddButtonRefreshCallback);
            } else {
                DialogManager.Instance.ShowDialogYesNo("알 림", "노트를 저장 하시겠습니까 ?", AddButtonRefreshCallback);
            }
        });

        buttonDel.onClick.AddListener(() => {
            DialogManager.Instance.ShowDialogYesNo("알 림", "노트를 삭제 하시겠습니까 ?", DeleteButtonRefreshCallback);
        });

        buttonShare.onClick.AddListener(() => {
            
        });
    }


    public void Show(NoteInfo nInfo, bool newFlag, NoteRefreshCallback callback = null) {
        noteInfo = nInfo;
        isNewNote = newFlag;
        refreshCallback = callback;
        // AppData is fetched again here because Show can run on an inactive object before its
        // Awake has set app.
        app = AppData.Instance;
        
        // streamIdx must be a valid index into app.streamData, or this line throws.
        titleText.text = app.streamData[noteInfo.streamIdx].title;
        
        descText.text = noteInfo.text;
        infoText.text = app.GetNoteTimeString(noteInfo);
        
        gameObject.SetActive(true);
        GetComponent<Animator>().SetTrigger("Show");

        // The icon and label switch between add mode and save mode.
        buttonAdd.GetComponent<Image>().sprite = Resources.Load<Sprite>("Icon_white/" + (isNewNote ? "Add@2x" : "Enter@2x"));
        buttonAdd.GetComponent<Image>().gameObject.GetComponentInChildren<Text>().text = isNewNote ? "노트 추가" : "노트 저장";
    }


    void AddButtonRefreshCallback(DialogManager.BtnActionType action) {
        if (action == DialogManager.BtnActionType.Ok) {

            noteInfo.text = descText.text;
            // Only a new note gets a write time and is added to AppData. An existing note is
            // changed in place by the text assignment above.
            if (isNewNote) {
                noteInfo.writeTime = string.Format("{0}", app.GetTimeNow());
                app.AddNoteData(noteInfo);
            }

            if (refreshCallback != null) {
                refreshCallback(0, noteInfo);
            }
            OnExit();
        }
    }

    void DeleteButtonRefreshCallback(DialogManager.BtnActionType action) {
        if (action == DialogManager.BtnActionType.Ok) {
            // This handler removes nothing itself, and the callback that receives code 1 must do
            // the removal.
            if (refreshCallback != null) {
                refreshCallback(1, noteInfo);
            }
            OnExit();
        }
    }

    public void OnExit() {
        GetComponent<Animator>().SetTrigger("Hide");
        StartCoroutine(ExitDone());
    }

    IEnumerator ExitDone() {
        // The 0.3 second wait lets the Hide animation play before the object is deactivated.
        yield return new WaitForSeconds(0.3f);
        gameObject.SetActive(false);
    }
}
