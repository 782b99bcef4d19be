/*
 * Shows a purchase panel with price, title and description text, and reports the user's choice
 * through a callback. Show stores the callback and a blocking flag, and each button handler except
 * the two link buttons ends in ExitScreen. ExitScreen hides the panel and then passes a Result to
 * the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class InAppScreen : MonoBehaviour
{
    public delegate void CloseCallback(Result result);

    public enum Result
    {
        Exit,
        Purchases,
        Restore,
        Link1,
        Link2,
    }

    public CloseCallback exitCallback;

    public Text priceText;
    public Text titleText;
    public Text descText;

    bool activeFlag;

    // Use this for initialization
    void Start()
    {
    }

    public void Show(string price, string title, string desc, bool flag, CloseCallback callback)
    {
        exitCallback = callback;
        activeFlag = flag;

        priceText.text = price;
        titleText.text = title;
        descText.text = desc;
    }

    public void OnButton1()
    {
        Application.OpenURL("http://www.shop.example/app_00/terms.html");
    }

    public void OnButton2()
    {
        Application.OpenURL("http://www.shop.example/app_00/privacy.html");
    }

    public void OnInAppPurchases()
    {
        // While the flag given to Show is true, the purchase button is ignored and the panel stays
        // open.
        if (activeFlag)
            return;

        ExitScreen(Result.Purchases);
    }

    public void OnRestorePurchases()
    {
        ExitScreen(Result.Restore);
    }

    public void OnExit()
    {
        ExitScreen(Result.Exit);
    }

    void ExitScreen(Result result)
    {
        // The panel is hidden before the callback runs. With no callback set, the panel simply
        // closes.
        this.gameObject.SetActive(false);

        if (exitCallback != null)
        {
            exitCallback(result);
        }
    }
}
