/*
 * Tests the in-app subscription reached through the user info screen: with StoreStandIn.Paid false
 * the purchase fails and no period is shown, and once it is true a receipt check grants the
 * period. Clearing the app's dates and pressing Restore brings the end date back, and a restart
 * keeps a 30-day period.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class StoreTests
{
    static void OpenShop(AppRun run)
    {
        run.Click("TopMenu/Info");
        run.Click("UserInfoScreen/InApp");
        Assert.True(AppRun.Find("InAppScreen").activeSelf);
    }

    [Fact]
    public void InAppSubscriptionFailsUnpaidSucceedsWhenPaidAndIsRestored()
    {
        using var run = new AppRun();
        // Set before SignUp so that a store controller is built, as the next assertion checks.
        Application.platform = RuntimePlatform.IPhonePlayer;
        run.SignUp();
        Assert.NotNull(run.App.m_StoreController);
        OpenShop(run);
        Assert.Equal("US $9.99", AppRun.Get<Text>("InAppScreen/Price").text);
        Assert.Equal("강의 30일 이용권 구매", AppRun.Get<Text>("InAppScreen/Title").text);
        Assert.Equal("30일 동안 모든 강의를 들을 수 있습니다.", AppRun.Get<Text>("InAppScreen/Desc").text);

        run.Click("InAppScreen/Buy");
        Assert.Equal("결제 실패", run.DialogText("Title"));
        run.Press("ButtonOk");
        Assert.False(run.App.CheckPlayDate());
        // An empty Desc5 means no subscription is shown.
        Assert.Equal("", AppRun.Get<Text>("UserInfoScreen/Desc5").text);

        StoreStandIn.Paid = true;
        OpenShop(run);
        run.Click("InAppScreen/Buy");
        // Success is reported only after the receipt check, so the test waits for a dialog.
        Lec.Slowly(() => run.Dialogs.dialog != null, "receipt check");
        Assert.Equal("결제 성공", run.DialogText("Title"));
        run.Press("ButtonOk");
        Assert.True(run.App.CheckPlayDate());
        Assert.Contains("~", AppRun.Get<Text>("UserInfoScreen/Desc4").text);
        Assert.Contains("구독중", AppRun.Get<Text>("UserInfoScreen/Desc5").text);

        OpenShop(run);
        Assert.EndsWith("구독중", AppRun.Get<Text>("InAppScreen/Title").text);
        Assert.Equal("이미 구독중 입니다.", AppRun.Get<Text>("InAppScreen/Desc").text);

        // As on a new install, the app holds no period and the store holds the purchase: restoring
        // asks the store, and its answer brings the period back.
        long edate = run.App.userData.edate;
        run.App.userData.sdate = run.App.userData.edate = 0;
        run.Click("InAppScreen/Restore");
        Assert.Equal(edate, run.App.userData.edate);
        // No loading overlay stays behind once the restore finishes.
        Assert.Null(AppRun.Find("UserInfoScreen/LoadingBack(Clone)"));

        Lec.Restart(run);
        Assert.Equal(30, run.App.userData.period);
    }
}
