/*
 * Bundles one image download request: the source URL, the local file name, the UI Image to fill
 * and an optional callback that defaults to null.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class ListImageDownloadInfo
{
	public string targetUrl;
	public string fileName;
	public Image picture;
	public FileDownloadRequest callback;
	public ListImageDownloadInfo(string _targetUrl, string _fileName, Image _picture, FileDownloadRequest _callback = null) {
		targetUrl = _targetUrl;
		fileName = _fileName;
		picture = _picture;
		callback = _callback;
	}
}
