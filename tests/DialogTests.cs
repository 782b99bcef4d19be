/*
 * Drives each DialogManager dialog on StartScene. Every case shows a dialog, reads one of its text
 * or input parts, presses a button and compares what the callback reported. ButtonCallback reports
 * go through ToString, and ButtonJsonCallback reports go through Print. After the table, two cases
 * check taps that must not report: the in-app tile with the true flag, and a second tap on a
 * closing dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Xunit;

public class DialogTests
{
    [Fact]
    public void EveryDialogBuildsItsPartsAndReportsTheButtonPressed()
    {
        using var run = new AppRun();
        // Loading StartScene and then waiting for a dialog part makes sure that DialogManager
        // exists and that its first dialog is open before the table starts.
        run.Load("StartScene");
        run.DialogPart("Button 1");
        DialogManager d = run.Dialogs;
        string got = null;
        DialogManager.ButtonCallback btn = a => got = a.ToString();
        DialogManager.ButtonJsonCallback json = j => got = j.Print();
        var times = new List<TimeIndexInfo> {
            new TimeIndexInfo { idx = "1", time = 125, text = "intro", color = "#ff0000" },
            new TimeIndexInfo { idx = "2", time = 3725, text = "end", color = "#00ff00" } };
        // Fields: the call that opens the dialog, the part to read (null skips the check), that
        // part's expected text, the part to press, and the expected report. "ListBack/Content" in
        // part or press marks a list dialog.
        var cases = new (Action show, string part, string text, string press, string report)[] {
            (() => d.ShowDialogLoginSelect(json), null, null, "Button 1", "{\"action\":\"button 1\"}"),
            (() => d.ShowDialogLoginSelect(json), null, null, "Button 2", "{\"action\":\"button 2\"}"),
            (() => d.ShowDialogLoginSelect(json), null, null, "ButtonCancel", "{\"action\":\"cancel\"}"),
            (() => d.ShowDialogLogin("kim", "pw", json), "UserID", "kim", "ButtonOk", "{\"action\":\"enter\",\"userId\":\"kim\",\"userPass\":\"pw\"}"),
            (() => d.ShowDialogLogin("", "", json), null, null, "ButtonCancel", "{\"action\":\"cancel\"}"),
            (() => d.ShowDialogCreate("kim", "pw", "Kim", "010", json), "UserPhone", "010", "ButtonOk",
                "{\"action\":\"enter\",\"userId\":\"kim\",\"userPass\":\"pw\",\"userName\":\"Kim\",\"userPhone\":\"010\"}"),
            (() => d.ShowDialogEdit("Title A", "Name", "old", 3, true, json), "Title", "Title A", "ButtonOk", "{\"action\":\"enter\",\"index\":3,\"name\":\"old\"}"),
            (() => d.ShowDialogEdit("Title A", "Name", "old", 3, true, json), "Group/Title", "Name", "ButtonNo", "{\"action\":\"delete\",\"index\":3}"),
            (() => d.ShowDialogEdit("T", "", -1, json), "Group", "", "ButtonCancel", "{\"action\":\"cancel\"}"),
            (() => d.ShowDialogListSelect("Pick", new List<string> { "a", "b" }, 0, json), "ListBack/Content/ListSelectItem(Clone)/Text", "a", "ListBack/Content", "{\"action\":\"enter\",\"index\":1}"),
            (() => d.ShowDialogListSelect("Pick", new List<string> { "a" }, 0, json), "Title", "Pick", "ButtonOk", "{\"action\":\"create\"}"),
            (() => d.ShowDialogTimeIndex(times, json), "ListBack/Content", "2:05|62:05", "ListBack/Content", "{\"action\":\"enter\",\"index\":1}"),
            (() => d.ShowDialogTimeIndex(times, json), null, null, "ButtonCancel", "{\"action\":\"cancel\"}"),
            (() => d.ShowDialogOk("Notice", "Body", btn), "Desc", "Body", "ButtonOk", "Ok"),
            (() => d.ShowDialogYesNo("Ask", "Sure?", btn), "Title", "Ask", "ButtonOk", "Ok"),
            (() => d.ShowDialogYesNo("Ask", "Sure?", btn), null, null, "ButtonCancel", "cancel"),
            (() => d.ShowDialogYesNoCancel("Ask", "Which?", btn), "Desc", "Which?", "ButtonOk", "Ok"),
            (() => d.ShowDialogYesNoCancel("Ask", "Which?", btn), null, null, "ButtonNo", "No"),
            (() => d.ShowDialogYesNoCancel("Ask", "Which?", btn), null, null, "ButtonCancel", "cancel"),
            (() => d.ShowDialogYesNoLong("Long", "text", "Agree?", btn), "ButtonOk/Text", "예", "ButtonOk", "Ok"),
            (() => d.ShowDialogYesNoLong("Agree?", btn), "Quest", "Agree?", "ButtonCancel", "cancel"),
            (() => d.ShowDialogYesNoLong(string.Empty, btn), "ButtonOk/Text", "개인정보처리방침", "ButtonOk", "Ok"),
            (() => d.ShowDialogInApp("US $9", "Plan", "desc", false, btn), "InApp_0/Price", "US $9", "InApp_0", "Ok"),
            (() => d.ShowDialogInApp("US $9", "Plan", "desc", true, btn), "InApp_0/Title", "Plan", "ButtonNo", "No"),
            (() => d.ShowDialogInApp("", "", "", false, btn), null, null, "ButtonTerms", "Terms"),
            (() => d.ShowDialogInApp("", "", "", false, btn), null, null, "ButtonPrivercy", "Privarcy"),
            (() => d.ShowDialogInApp("", "", "", false, btn), null, null, "ButtonCancel", "cancel"),
            (() => d.ShowDialogInAppHelp(true, btn), "ButtonCancel/Text", "취  소", "ButtonOk", "Ok"),
            (() => d.ShowDialogInAppHelp(false, btn), "ButtonCancel/Text", "닫  기", "ButtonCancel", "cancel"),
        };
        foreach (var c in cases)
        {
            got = null;
            c.show();
            // 0.1 s of simulated frames lets the new dialog build before its parts are read.
            run.Wait(0.1f);
            // For list dialogs, the expected text is every row's Time label joined with "|", in
            // child order.
            if (c.part == "ListBack/Content")
                Assert.Equal(c.text, string.Join("|", List(run).ConvertAll(t => t.Find("Time").GetComponent<Text>().text)));
            else if (c.part != null)
            {
                var part = run.DialogPart(c.part);
                // A part is read as a Text if it has one, otherwise as an InputField.
                Assert.Equal(c.text, part.GetComponent<Text>()?.text ?? part.GetComponent<InputField>().text);
            }
            // A list row is not a dialog button path that Press could look up, so the second row
            // is clicked directly and the close is awaited by hand; it reports index 1.
            if (c.press == "ListBack/Content")
            {
                var row = List(run)[1].gameObject;
                run.Click(row);
                run.Until(() => d.dialog == null, 5f);
                run.Wait(0.1f);
            }
            else run.Press(c.press);
            // Compared ignoring case, so "cancel" and "Ok" match however the dialog cases them;
            // the message names the button when it fails.
            Assert.True(string.Equals(c.report, got, StringComparison.OrdinalIgnoreCase), c.press + " reported " + got);
        }

        d.ShowDialogInApp("US $9", "Plan", "desc", true, btn);
        got = null;
        run.Click(run.DialogPart("InApp_0"));
        run.Wait(0.5f);
        // With the flag set to true, tapping InApp_0 sends no report, and the dialog is still open
        // after 0.5 s.
        Assert.True(got == null && d.dialog != null);

        // A second tap while the dialog closes is ignored and leaves the dialog its callback opened.
        int calls = 0;
        // The first callback call opens a "Next" dialog. Both clicks land before the first dialog
        // closes, so there must be exactly one call, and the "Next" dialog must stay open.
        d.ShowDialogOk("Notice", "Body", a => { if (++calls == 1) d.ShowDialogOk("Next", "Body"); });
        UnityEngine.GameObject ok = run.DialogPart("ButtonOk");
        run.Click(ok);
        run.Click(ok);
        run.Wait(0.5f);
        Assert.Equal(1, calls);
        Assert.Equal("Next", run.DialogText("Title"));
    }

    /// <summary>
    /// Direct children of the dialog list in order, active or not.
    /// </summary>
    static List<UnityEngine.Transform> List(AppRun run)
    {
        var list = new List<UnityEngine.Transform>();
        foreach (UnityEngine.Transform t in run.DialogPart("ListBack/Content").transform) list.Add(t);
        return list;
    }
}
