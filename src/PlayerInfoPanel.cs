/*
 * Shows the selected entry's picture, title and info text, copied from a ListCellInfo's UI
 * elements, and tracks its own visibility in isShow.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoPanel : MonoBehaviour
{
    public Image picture;
    public Text title;
    public Text info;
    public bool isShow = false;

    private bool isAwake;

    private void Awake()
    {
        if (isAwake) return;
        isAwake = true;
    }

    public void SetPanel(ListCellInfo cellInfo)
    {
        // cellInfo's picture, title and info elements must all be set; their sprite and text are
        // copied.
        picture.sprite = cellInfo.picture.sprite;
        title.text = cellInfo.title.text; 
        info.text = cellInfo.info.text;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public bool IsShow()
    {
        return isShow;
    }

    public void SetVisible(bool status)
    {
        // isShow matches the GameObject's active state only while visibility is changed through
        // this method.
        if (isShow == status) return;

        isShow = status;
        this.gameObject.SetActive(status);
    }
}
