/*
 * Downloads one server file in a coroutine through UnityWebRequest, updating ContentLength and
 * ContentLengthMax every frame so a caller can show progress, and writes the local copy only after
 * a transfer that ends without error. LoadLocalImage then turns that copy into LocalSprite.
 * Calling Download again, or Close, replaces or drops the held request, and the earlier coroutine
 * sees this and ends without writing a file.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.IO;

/// <summary>
/// A file on the server with its local copy. Download fetches the whole file and writes it to
/// the local path only when it is complete; meanwhile ContentLengthMax is the Content-Length
/// and ContentLength the bytes received so far.
/// </summary>
public class RemoteFile
{
    private string mRemoteFilePath;
    private string mLocalFilePath;
    private UnityWebRequest request;

    public long ContentLength;
    public long ContentLengthMax;
    public Sprite LocalSprite;

    public RemoteFile(string remoteFilePath, string localFilePath)
    {
        mRemoteFilePath = remoteFilePath;
        mLocalFilePath = localFilePath;
    }

    public bool IsLocalData
    {
        get { return File.Exists(mLocalFilePath); }
    }

    public IEnumerator Download()
    {
        request = UnityWebRequest.Get(mRemoteFilePath);
        UnityWebRequest www = request;
        www.SendWebRequest();

        // request == www lets Close or a new Download end this loop early. Content-Length can be
        // missing until the headers arrive, so ContentLengthMax keeps its earlier value until
        // then.
        while (request == www && !www.isDone)
        {
            string length = www.GetResponseHeader("Content-Length");
            if (!string.IsNullOrEmpty(length))
                ContentLengthMax = long.Parse(length);
            ContentLength = (long)www.downloadedBytes;
            yield return null;
        }

        if (request != www)
            yield break;

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.LogFormat("--> RemoteFile Download Error {0} : {1}", mRemoteFilePath, www.error);
        }
        else
        {
            ContentLength = (long)www.downloadedBytes;
            File.WriteAllBytes(mLocalFilePath, www.downloadHandler.data);
        }
        Close();
    }

    public IEnumerator LoadLocalImage()
    {
        if (File.Exists(mLocalFilePath))
        {
            // The 4x4 size is only a start, because LoadImage resizes the texture to the decoded
            // image. Pivot (0,0) puts the sprite's origin at its bottom-left corner.
            Texture2D texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            texture.LoadImage(File.ReadAllBytes(mLocalFilePath));
            LocalSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0f, 0f));
        }
        yield return null;
    }

    public void UnloadLocalBundle()
    {
        LocalSprite = null;
    }

    public void Close()
    {
        if (request != null)
        {
            request.Dispose();
            request = null;
        }
    }
}
