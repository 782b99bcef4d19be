using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One app run: a fresh engine, its own data folder and its own lecture server stand-in mapped
// through the host map, frames stepped in simulated time.
public sealed class AppRun : IDisposable
{
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "lecture-test-" + Guid.NewGuid().ToString("N"));
    public readonly LectureServer.Server Server = new LectureServer.Server();

    // The engine loop holds its thread while HTTP runs on pool tasks: keep enough pool threads.
    static AppRun() => System.Threading.ThreadPool.SetMinThreads(32, 32);

    public AppRun()
    {
        EngineRuntime.Reset();
        Directory.CreateDirectory(DataDir);
        Application.dataPath = Application.persistentDataPath = DataDir;
        // Lecture downloads come at once; playback tests hold them back with their own gate.
        Server.MediaBytesPerSecond = 0;
        Application.HostMap["www.lecture-mall.example"] = "127.0.0.1:" + Server.Start();
    }

    public void Dispose()
    {
        EngineRuntime.Reset();
        Server.Stop();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }

    public AppData App => AppData.Instance;
    public DialogManager Dialogs => DialogManager.Instance;
    public string DataFile(string name) => Path.Combine(DataDir, "Data", name);

    public void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        EngineRuntime.Step(0.02f);
    }

    // Steps until the condition holds, failing the test past the limit of simulated seconds.
    public void Until(Func<bool> condition, float seconds = 60f, string what = null)
    {
        Assert.True(EngineRuntime.RunUntil(condition, seconds, 0.02f), "timed out: " + (what ?? "condition"));
    }

    public void Wait(float seconds) => EngineRuntime.RunUntil(() => false, seconds, 0.02f);

    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/', 2);
        GameObject root = EngineRuntime.RootObjects.FirstOrDefault(r => r != null && r.name == parts[0]);
        if (root == null || parts.Length == 1) return root;
        Transform t = root.transform.Find(parts[1]);
        return t == null ? null : t.gameObject;
    }

    public static T Get<T>(string path) => Find(path).GetComponent<T>();

    public void Click(GameObject target)
    {
        Assert.True(target != null && target.activeInHierarchy, "no active button");
        target.GetComponent<Button>().onClick.Invoke();
        EngineRuntime.Step(0.02f);
    }

    public void Click(string path) => Click(Find(path));

    // The open dialog's part, e.g. DialogPart("ButtonOk").
    public GameObject DialogPart(string path)
    {
        Until(() => Dialogs.dialog != null, 10f, "a dialog");
        Transform t = Dialogs.dialog.transform.Find(path);
        Assert.True(t != null, "dialog has no " + path);
        return t.gameObject;
    }

    // Presses a button of the open dialog and waits for the dialog to close and call back.
    public void Press(string button)
    {
        GameObject part = DialogPart(button), dialog = Dialogs.dialog;
        Click(part);
        Until(() => dialog == null, 5f, "dialog closed");
        Wait(0.1f);
    }

    public void Type(string field, string text) => DialogPart(field).GetComponent<InputField>().text = text;

    public string DialogText(string part) => DialogPart(part).GetComponent<Text>().text;

    // Starts StartScene and signs a new user up through the dialogs, up to MainScene.
    public void SignUp(string id = "newbie", string pass = "pw1")
    {
        Load("StartScene");
        Until(() => Dialogs.dialog != null, 120f, "login select");
        Press("Button 2");
        Press("ButtonOk");
        CreateUser(id, pass);
        UntilMain();
    }

    // Fills the open create dialog and sends it.
    public void CreateUser(string id, string pass)
    {
        Type("UserID", id);
        Type("UserPass", pass);
        Type("UserName", "Kim");
        Type("UserPhone", "010-0000-0000");
        Press("ButtonOk");
    }

    // Steps until MainScene is loaded (calling each every frame), then lets it settle.
    public void UntilMain(Action each = null)
    {
        Until(() => { each?.Invoke(); return Find("MainScene") != null; }, 120f, "MainScene");
        Wait(0.5f);
    }
}
