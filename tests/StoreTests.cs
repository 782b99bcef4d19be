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
    public void InAppSubscriptionFailsUnpaidRestoresAndSucceedsWhenPaid()
    {
        using var run = new AppRun();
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
        Assert.Equal("", AppRun.Get<Text>("UserInfoScreen/Desc5").text);

        OpenShop(run);
        run.Click("InAppScreen/Restore");
        Assert.True(AppRun.Find("UserInfoScreen").activeSelf);
        Assert.Null(AppRun.Find("UserInfoScreen/LoadingBack(Clone)"));
        Assert.False(run.App.CheckPlayDate());

        StoreStandIn.Paid = true;
        OpenShop(run);
        run.Click("InAppScreen/Buy");
        Lec.Slowly(() => run.Dialogs.dialog != null, "receipt check");
        Assert.Equal("결제 성공", run.DialogText("Title"));
        run.Press("ButtonOk");
        Assert.True(run.App.CheckPlayDate());
        Assert.Contains("~", AppRun.Get<Text>("UserInfoScreen/Desc4").text);
        Assert.Contains("구독중", AppRun.Get<Text>("UserInfoScreen/Desc5").text);

        OpenShop(run);
        Assert.EndsWith("구독중", AppRun.Get<Text>("InAppScreen/Title").text);
        Assert.Equal("이미 구독중 입니다.", AppRun.Get<Text>("InAppScreen/Desc").text);

        Lec.Restart(run);
        Assert.Equal(30, run.App.userData.period);
    }
}
