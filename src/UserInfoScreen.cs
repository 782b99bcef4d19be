/*
 * A Unity UI panel that shows the user's ids, name, app version, subscription period and an
 * editable group list, and runs a subscription purchase through Unity IAP. Awake wires the buttons
 * once and caches the shared AppData, which holds the user data, store controller and extension
 * provider. Start begins IAP setup on iPhone or the macOS editor when no controller exists yet. A
 * purchase goes from ShowInApp to the InAppScreen, back through InAppScreenCallback to
 * BuyProductID, then ProcessPurchase posts the receipt to the server and CheckReceiptCallback
 * refreshes the expiry display. A blocking overlay covers these asynchronous steps, and the
 * success and failure handlers remove it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using UnityEngine.Networking;

using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;


/// <summary>
/// UnityPurchasing.Initialize is passed this instance, so the IStoreListener methods below receive
/// initialization and purchase results.
/// </summary>
public class UserInfoScreen : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Separate purchase panel; Awake switches its Canvas to camera space and hides it, and
    /// ShowInApp activates it.
    /// </summary>
    public GameObject inappScreen;
    /// <summary>
    /// Entries 0 to 2 take user id, name and user index, 3 the subscription period and 4 the
    /// status, so at least five are needed; Awake empties them all.
    /// </summary>
    public Text[] textDesc;
    public Text appInfo;
    public Button buttonRefresh;
    public Button buttonInApp;
    public Button buttonHelp;
    public Button buttonLink;
    public Button buttonTerms;
    /// <summary>
    /// Parent under which group items are created.
    /// </summary>
    public GameObject groupBack;
    /// <summary>
    /// groupItem is cloned for each existing group, groupItemAdd for the single trailing add entry.
    /// </summary>
    public GameObject groupItem;
    public GameObject groupItemAdd;

    /// <summary>
    /// Template cloned by SetShowBlackScreen as the blocking overlay.
    /// </summary>
    public GameObject loadingBackOrg;

    /// <summary>
    /// Item instances now on screen; each refresh destroys and rebuilds them.
    /// </summary>
    private List<GameObject> groupList;
    private AppData app = null;
    /// <summary>
    /// Keeps Awake from adding the button listeners a second time.
    /// </summary>
    private bool isAwake = false;
    /// <summary>
    /// Set when this screen starts a purchase; ProcessPurchase sends a receipt for checking only
    /// while it is true and then clears it, so purchases that arrive without a request here are not
    /// sent.
    /// </summary>
    private bool isInAppPurchese = false;

    /// <summary>
    /// Current overlay instance, or null when none is shown.
    /// </summary>
    private GameObject loadingBack;

    
    public void Init()
    {

    }

    /// <summary>
    /// Fills the texts from app.userData before activating the object and firing the Show trigger;
    /// it relies on app, which Awake sets.
    /// </summary>
    public void Show()
    {
        // set name
        textDesc[0].text = app.userData.userId;
        textDesc[1].text = app.userData.name;
        textDesc[2].text = app.userData.userIdx;
        appInfo.text = "made by JalmeRia, Version " + app.appVersion;
        RefreshInformation();

        // Asks AppData to update the subscription dates and then redraws texts 3 and 4.
        CheckExpireDate();

        gameObject.SetActive(true);
        gameObject.GetComponent<Animator>().SetTrigger("Show");
    }

    // information refresh
    private void RefreshInformation()
    {
        // group
        ClearGroupList();
        for (int index = 0; index < app.userData.groupData.Count; index++)
        {
            groupList.Add(AddGroupItem(index));
        }
        // add
        groupList.Add(AddGroupItem(-1));
    }

    /// <summary>
    /// With either timestamp zero or negative, texts 3 and 4 keep whatever they showed before. When
    /// CheckPlayDate is false both dates stay as one space, so the length test drops the "~" and
    /// text 4 gets the unsubscribed label.
    /// </summary>
    private void RefreshExpireDate()
    {
        if (app.userData.sdate <= 0 || app.userData.edate <= 0)
            return;

        string startDate = " ";
        string endDate = " ";
        string statusDesc = "비구독중";
        if (app.CheckPlayDate())
        {
            DateTime startDateTime = app.SecondsToDateTime(app.userData.sdate);
            DateTime endDateTime = app.SecondsToDateTime(app.userData.edate);
            startDate = startDateTime.ToString("yyyy년 MM월 dd일 HH:mm");
            endDate = endDateTime.ToString("yyyy년 MM월 dd일 HH:mm");
            statusDesc = "<color=yellow>[구독중]</color>";
        }
        textDesc[3].text = string.Format("{0} {1} {2}", startDate, endDate.Length > 1 ? "~" : string.Empty, endDate);
        textDesc[4].text = string.Format("{0}", statusDesc);
    }

    /// <summary>
    /// Calling it twice with true still leaves one overlay, and calling it with false when none is
    /// shown does nothing.
    /// </summary>
    private void SetShowBlackScreen(bool status)
    {
        if (status)
        {
            if (loadingBack == null)
            {
                loadingBack = GameObject.Instantiate(loadingBackOrg);
                // SetParent keeps the world transform by default, so scale and anchored position
                // are reset after it so the overlay sits at its anchor at unit scale.
                loadingBack.transform.SetParent(this.transform);
                loadingBack.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
                loadingBack.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, 0f, 0f);
            }
        }
        else
        {
            if (loadingBack != null)
            {
                GameObject.Destroy(loadingBack);
                loadingBack = null;
            }
        }
    }

    /// <summary>
    /// An index of -1 clones the add template and keeps its label; any other index labels the item
    /// with that group's name.
    /// </summary>
    private GameObject AddGroupItem(int groupIndex)
    {
        app.Log("--> AddGroupItem : " + groupIndex);

        GameObject item = GameObject.Instantiate(groupIndex >= 0 ? groupItem : groupItemAdd);
        item.transform.SetParent(groupBack.transform);
        item.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        item.GetComponent<RectTransform>().localPosition = new Vector3(0f, 0f, 0f);
        if (groupIndex >= 0)
        {
            item.transform.Find("Text").gameObject.GetComponent<Text>().text = app.userData.groupData[groupIndex];
        }
        // The lambda captures this call's groupIndex, so each button reports its own index to
        // SelectGroup.
        item.GetComponent<Button>().onClick.AddListener(() =>
        {
            SelectGroup(groupIndex);
        });
        return item;
    }

    // Use this for initialization

    private void Awake()
    {
        if (isAwake == true)
            return;

        isAwake = true;

        app = AppData.Instance;
        app.Log(" --> UserInfoScreen Awake");

        for (int index = 0; index < textDesc.Length; index++)
        {
            textDesc[index].text = string.Empty;
        }
        groupList = new List<GameObject>();

        buttonRefresh.onClick.AddListener(() =>
        {
            DialogManager.Instance.ShowDialogYesNo("알 림", "앱을 재실행 하시겠습니까 ?", ButtonRefreshCallback);
        });

        // The purchase panel is prepared and hidden here, and only shown by ShowInApp.
        inappScreen.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
        inappScreen.GetComponent<RectTransform>().localPosition = new Vector3(0f, 0f, 0f);
        inappScreen.SetActive(false);

        // The purchase button appears only on the same platforms where Start sets up purchasing.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            buttonInApp.gameObject.SetActive(true);
        }
        else
        {
            buttonInApp.gameObject.SetActive(false);
        }

        buttonInApp.onClick.AddListener(() =>
        {
            ShowInApp();
        });
        
        buttonTerms.onClick.AddListener(() =>
        {
            ShowTerms();
        });
        buttonLink.onClick.AddListener(() =>
        {
            Application.OpenURL("http://www.pelbelix.com");
        });

        buttonHelp.onClick.AddListener(() =>
        {
            ShowHelp();
        });
    }

    // Start is called before the first frame update
    public void Start()
    {
        isInAppPurchese = false;
        // Setup is skipped when AppData already holds a controller from an earlier screen
        // instance.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            if (app.m_StoreController == null)
            {
                InitializePurchasing();
            }
        }
    }

    #region InApp Purchase
    public void InitializePurchasing()
    {
        app.Log("==> InitializePurchasing");

        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier.
        builder.AddProduct(app.kProductID_0000, ProductType.Subscription);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);

        // Logged once the request is sent; the result arrives later through OnInitialized or
        // OnInitializeFailed.
        app.Log(" --> UnityPurchasing.Initialize Done !");
    }
    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return app.m_StoreController != null && app.m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// The flag is set before the readiness check, so a retried attempt still counts as started
    /// here.
    /// </summary>
    private void BuyProductID(string productId)
    {
        isInAppPurchese = true;
        if (IsInitialized())
        {
            app.Log("==> try BuyProductID : " + productId);
            // Look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = app.m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                app.Log(String.Format("--> Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                app.m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                app.Log("--> BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            app.Log("--> BuyProductID FAIL. Not initialized.");
            // RetryInitalize calls BuyProductID again after one second, so this repeats every
            // second until the store is ready; it never starts setup itself.
            StartCoroutine(RetryInitalize());
        }
    }

    IEnumerator RetryInitalize()
    {
        yield return new WaitForSeconds(1f);

        BuyProductID(app.kProductID_0000);
    }

    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring.
            Debug.Log("--> RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("==> RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = app.m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            SetShowBlackScreen(true);
            // When the restore call ends, the expiry display is refreshed and the overlay removed,
            // whatever the result.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("--> RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                CheckExpireDate();
                SetShowBlackScreen(false);
            });
        }
        // Otherwise ...
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("--> RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            SetShowBlackScreen(false);
        }
    }

    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("==> OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        app.m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        app.m_StoreExtensionProvider = extensions;

        // 사용할 수 있는 상품을 모두 출력
        foreach (Product product in controller.products.all)
        {
            if (product.availableToPurchase)
            {
                Debug.Log(String.Join(" - ",
                        new String[]{
                            product.metadata.localizedTitle,
                            product.metadata.localizedDescription,
                            product.metadata.isoCurrencyCode,
                            product.metadata.localizedPrice.ToString(),
                            product.metadata.localizedPriceString
                        }));
            }
        }

        // Redraws the subscription state once the store is ready.
        CheckExpireDate();
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded.
        Debug.Log("==> OnInitializeFailed :" + error);

        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("  ~~> Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Debug.Log("  ~~> Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Debug.Log("  ~~> No products available for purchase!");
                break;
        }
    }

    /// <summary>
    /// Every path returns Complete, so the store treats the transaction as finished here, before
    /// any server check ends.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A subscription product has been purchased by this user.
        app.Log("==> ProcessPurchase");
        if (String.Equals(args.purchasedProduct.definition.id, app.kProductID_0000, StringComparison.Ordinal))
        {
            Debug.Log(String.Format("  --> ProcessPurchase: PASS"));


            // The receipt is read through the Apple extension, so this path depends on the Apple
            // store extension.
            string tReceipt = app.m_StoreExtensionProvider.GetExtension<IAppleExtensions>().GetTransactionReceiptForProduct(args.purchasedProduct);
            Debug.Log(String.Format("  --> tReceipt : " + tReceipt));

            // Without an empty receipt and with a purchase started here, the receipt is sent for
            // checking and the overlay stays until its callbacks; otherwise the overlay is just
            // removed.
            if (isInAppPurchese == true && !string.IsNullOrEmpty(tReceipt))
            {
                isInAppPurchese = false;

                CheckReceipt(tReceipt);
            }
            else
            {
                SetShowBlackScreen(false);
            }
        }
        // Unrecognized product.
        else
        {
            Debug.Log(String.Format("  --> ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            SetShowBlackScreen(false);
            DialogManager.Instance.ShowDialogOk("결제 실패", "상품 구매에 <color=yellow>실패</color>하였습니다.");
        }

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Removes the overlay and shows the failure dialog.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail.
        Debug.Log(String.Format("==> OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        ShowInAppPurcharesFail();
    }

    #endregion


    #region CHECK RECEIPT SERVER
    /// <summary>
    /// Posts a receipt_check form with the user id, store password, store name and receipt to
    /// inapp_url; the result comes back through the two callbacks below.
    /// </summary>
    void CheckReceipt(string tReceipt)
    {
        app.Log("--> CheckReceipt : " + tReceipt);

        WWWForm form = new WWWForm();
        form.AddField("mode", "receipt_check");
        form.AddField("buyer_id", app.userData.userId);
        form.AddField("store_pass", app.kProductPass_0000);
        form.AddField("store", "ios");
        form.AddField("payload", tReceipt);

        app.PostRequest(app.inapp_url, form, CheckReceiptCallback, CheckReceiptErrorCallback);
    }
    /// <summary>
    /// Shows success, then refreshes the expiry display before removing the overlay.
    /// </summary>
    void CheckReceiptCallback(JSONObject data)
    {
        app.Log("--> CheckReceiptCallback : " + data.Print());
        DialogManager.Instance.ShowDialogOk("결제 성공", "상품 구매에 <color=yellow>성공</color>하였습니다.");

        // reflash
        CheckExpireDate();
        SetShowBlackScreen(false);

    }
    /// <summary>
    /// data defaults to null so the call also works when there is no error body.
    /// </summary>
    void CheckReceiptErrorCallback(JSONObject data = null)
    {
        app.Log("--> CheckReceiptErrorCallback : " + ((data != null) ? data.Print() : "error"));
        ShowInAppPurcharesFail();
    }

    /// <summary>
    /// Shared failure path: removes the overlay and shows the failure dialog.
    /// </summary>
    void ShowInAppPurcharesFail()
    {
        SetShowBlackScreen(false);
        DialogManager.Instance.ShowDialogOk("결제 실패", "상품 구매에 <color=yellow>실패</color>하였습니다.");
    }

    #endregion

    #region CHECK SERVER
    /// <summary>
    /// Posts a purchases_check form with the user id; both callbacks only log and remove the
    /// overlay.
    /// </summary>
    void CheckPurchases()
    {
        app.Log("--> CheckPurchases : " + app.userData.userId);

        WWWForm form = new WWWForm();
        form.AddField("mode", "purchases_check");
        form.AddField("buyer_id", app.userData.userId);

        app.PostRequest(app.inapp_url, form, CheckPurchasesCallback, CheckPurchasesErrorCallback);
    }
    void CheckPurchasesCallback(JSONObject data)
    {
        app.Log("--> CheckPurchasesCallback : " + data.Print());
        SetShowBlackScreen(false);
    }
    void CheckPurchasesErrorCallback(JSONObject data = null)
    {
        app.Log("--> CheckPurchasesErrorCallback : " + ((data != null) ? data.Print() : "error"));
        SetShowBlackScreen(false);
    }
    #endregion

    /// <summary>
    /// AppData updates the dates first, so RefreshExpireDate draws the new values.
    /// </summary>
    public void CheckExpireDate()
    {
        app.Log("==> info CheckExpireDate");
        app.CheckExpireDate();
        RefreshExpireDate();
    }

    /// <summary>
    /// True only when a receipt is given and its expiration is later than the local current time;
    /// null gives false.
    /// </summary>
    public bool isSubscriptionActive(AppleInAppPurchaseReceipt apple)
    {
        bool _bIsSubscribed = false;
        if (apple != null)
        {
            DateTime dtDateToUse = apple.subscriptionExpirationDate;
            DateTime _now = DateTime.Now;
            if (DateTime.Compare(_now, dtDateToUse) < 0)
            {
                _bIsSubscribed = true;
            }
        }
        return _bIsSubscribed;
    }

    /// <summary>
    /// Only Ok reloads the start scene.
    /// </summary>
    private void ButtonRefreshCallback(DialogManager.BtnActionType action)
    {
        if (action == DialogManager.BtnActionType.Ok)
        {
            SceneManager.LoadScene("StartScene");
        }
    }

    /// <summary>
    /// Returns without any feedback when the store is not ready or lists no products; otherwise it
    /// uses the first product's metadata, and isDateOk picks the title suffix and whether the store
    /// description or the already-subscribed text is shown.
    /// </summary>
    private void ShowInApp()
    {
        if (app.m_StoreController == null)
            return;

        app.Log("--> ShowInApp : " + app.m_StoreController.products.all.Length);
        if (app.m_StoreController.products.all.Length > 0)
        {
            bool isDateOk = app.CheckPlayDate();
            DateTime sDateTime = app.SecondsToDateTime(app.userData.sdate);
            DateTime eDateTime = app.SecondsToDateTime(app.userData.edate);
            Debug.LogFormat("--> CheckPlayDate : {0} ~ {1} => {2}", sDateTime.ToString("yyyy년 MM월 dd일 HH:mm"), eDateTime.ToString("yyyy년 MM월 dd일 HH:mm"), isDateOk);
            ProductMetadata product = app.m_StoreController.products.all[0].metadata;
            string price = "US " + product.localizedPriceString;
            string title = product.localizedTitle + ((isDateOk == false) ? " 구매" : " 구독중");
            string description = ((isDateOk == false) ? product.localizedDescription : "이미 구독중 입니다.");

            // This screen hides while the purchase screen is shown, and InAppScreenCallback shows
            // it again whatever the result.
            gameObject.SetActive(false);
            inappScreen.SetActive(true);
            InAppScreen _scene = (InAppScreen)inappScreen.GetComponent("InAppScreen");
            _scene.Show(price, title, description, isDateOk, InAppScreenCallback);
        }
    }

    /// <summary>
    /// The screen is shown again first; Purchases shows the overlay then buys, Restore restores,
    /// and any other result only returns here.
    /// </summary>
    private void InAppScreenCallback(InAppScreen.Result result)
    {
        app.Log("--> InAppScreenCallback : " + result);
        gameObject.SetActive(true);
        if (result == InAppScreen.Result.Purchases)
        {
            SetShowBlackScreen(true);
            BuyProductID(app.kProductID_0000);
        }
        else if (result == InAppScreen.Result.Restore)
        {
            RestorePurchases();
        }
    }

    /// <summary>
    /// Ok buys and No restores; Terms and Privarcy open pages in the browser.
    /// </summary>
    private void InAppCallback(DialogManager.BtnActionType result)
    {
        app.Log("--> InAppCallback : " + result);

        if (result == DialogManager.BtnActionType.Ok)
        {
            SetShowBlackScreen(true);
            BuyProductID(app.kProductID_0000);
        }
        else if (result == DialogManager.BtnActionType.No)
        {
            RestorePurchases();
        }
        else if (result == DialogManager.BtnActionType.Terms)
        {
            Application.OpenURL("http://www.pelbelix.com/jalvatix_00/terms.html");
        }
        else if (result == DialogManager.BtnActionType.Privarcy)
        {
            Application.OpenURL("http://www.pelbelix.com/jalvatix_00/privacy.html");
        }
    }
    /// <summary>
    /// Only Ok starts a purchase, with the overlay shown first.
    /// </summary>
    private void InAppConfirmCallback(DialogManager.BtnActionType result)
    {
        app.Log("--> InAppConfirmCallback : " + result);

        if (result == DialogManager.BtnActionType.Ok)
        {
            SetShowBlackScreen(true);
            BuyProductID(app.kProductID_0000);
        }
    }

    /// <summary>
    /// The help dialog opens after a one second delay.
    /// </summary>
    private void ShowHelp()
    {
        StartCoroutine(ShowHelpDialog());
    }
    private IEnumerator ShowHelpDialog()
    {
        yield return new WaitForSeconds(1f);
        DialogManager.Instance.ShowDialogInAppHelp(false, HelpDialogCallback);
    }
    /// <summary>
    /// Only Ok opens the site in the browser.
    /// </summary>
    private void HelpDialogCallback(DialogManager.BtnActionType result)
    {
        app.Log("--> HelpDialogCallback : " + result);
        if (result == DialogManager.BtnActionType.Ok)
        {
            Application.OpenURL("http://www.pelbelix.com");
        }
    }

    /// <summary>
    /// The terms dialog opens after a one second delay.
    /// </summary>
    private void ShowTerms()
    {
        StartCoroutine(ShowTermsDialog());
    }
    private IEnumerator ShowTermsDialog()
    {
        yield return new WaitForSeconds(1f);
        DialogManager.Instance.ShowDialogYesNoLong(string.Empty, TermsDialogCallback);
    }
    /// <summary>
    /// Only Ok opens the privacy page in the browser.
    /// </summary>
    private void TermsDialogCallback(DialogManager.BtnActionType result)
    {
        app.Log("--> TermsDialogCallback : " + result);
        if (result == DialogManager.BtnActionType.Ok)
        {
            Application.OpenURL("http://www.pelbelix.com/jalvatix_00/privacy.html");
        }
    }

    /// <summary>
    /// A negative index opens the add dialog empty; any other index opens the edit dialog with that
    /// group's current name.
    /// </summary>
    private void SelectGroup(int groupIndex)
    {
        app.Log(" --> SelectGroup : " + groupIndex);

        if (groupIndex < 0)
        {
            // add
            DialogManager.Instance.ShowDialogEdit("그 룹 명  추 가", string.Empty, groupIndex, SelectGroupCallback);
        }
        else
        {
            DialogManager.Instance.ShowDialogEdit("그 룹 명  편 집", "그룹명", app.userData.groupData[groupIndex], groupIndex, true, SelectGroupCallback);
        }
    }
    // ok,cancel,delete
    private void SelectGroupCallback(JSONObject data)
    {
        app.Log("--> SelectGroupCallback : " + data.Print());
        if (data.GetField("action").str == "cancel")
            return;

        int index = (int)data.GetField("index").n;

        if (data.GetField("action").str == "enter")
        {
            string name = data.GetField("name").str;

            if (string.IsNullOrEmpty(name))
                return;

            if (index < 0)
            {
                app.userData.groupData.Add(name);
            }
            else
            {
                app.userData.groupData[index] = name;
            }
        }
        else if (data.GetField("action").str == "delete")
        {
            app.userData.groupData.RemoveAt(index);
        }

        // refresh info
        RefreshInformation();

        // save to server
        app.SaveGroupData();
    }
    /// <summary>
    /// Destroy takes effect at the end of the frame, but the list is emptied at once so the rebuild
    /// starts fresh.
    /// </summary>
    private void ClearGroupList()
    {
        foreach (GameObject item in groupList)
        {
            // Remove this object
            GameObject.Destroy(item);
        }
        groupList.Clear();
    }

    /// <summary>
    /// Fires the Hide trigger, then deactivates the object 0.5 seconds later through ExitDone.
    /// </summary>
    public void OnExit()
    {
        GetComponent<Animator>().SetTrigger("Hide");

        StartCoroutine(ExitDone());
    }

    private IEnumerator ExitDone()
    {
        yield return new WaitForSeconds(0.5f);

        gameObject.SetActive(false);
    }
}
