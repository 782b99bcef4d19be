/*
 * Holds plain data records for streams, themes, local playback state, user accounts, personal
 * lists, notes and saved settings. It also holds UI records that tie a list entry to its Unity
 * objects and a selection callback. None of these types read files or talk to the network; they
 * only carry fields. Some types have an Init method that allocates their lists, so callers can add
 * items without null checks. Some have a Copy method that builds a new instance field by field.
 * The three delegates at the end set the callback signatures that the cell, category and
 * image-download records store.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class TimeIndexInfo
{
	public string idx;
	public int time;
	public string text;
	public string color;
}

public class StreamTimeInfo
{
	public string idx;
	public List<TimeIndexInfo> timeInfo;
}

public class ThemeInfo
{
	public string idx;
	public string title;
	public int counter;
	public List<int> category;

	/// <summary>
	/// Resets every field, so a reused instance starts empty and gets a fresh category list instead
	/// of keeping the old one.
	/// </summary>
	public void Init()
	{
		idx = string.Empty;
		title = string.Empty;
		counter = 0;
		category = new List<int>();
	}
}

public class StreamFileInfo
{
	public string idx;
	public string title;
	public string url;
	public string linkUrl;

	public void Init()
	{
		idx = string.Empty;
		title = string.Empty;
		url = string.Empty;
		linkUrl = string.Empty;
	}

	/// <summary>
	/// Returns a new instance with the same four values. Strings are immutable, so later changes to
	/// either object's fields do not show up in the other.
	/// </summary>
	public StreamFileInfo Copy()
	{
		StreamFileInfo retInfo = new StreamFileInfo();
		retInfo.idx = idx;
		retInfo.title = title;
		retInfo.url = url;
		retInfo.linkUrl = linkUrl;

		return retInfo;
	}
}

public class StreamInfo
{
	public enum FlagType
	{
		Recom,
		Popular,
		Best,
		New
	}

	public enum ValueType
	{
		Author,
		Length,
		x1,
		x2,
		x3,
		Group
	}

	public string idx;
	public string image_S;
	public string image_M;
	public string image_L;
	public string title;
	public string content;
	public string storeText;
	public string createTime;
	public string updateTime;
	public string authorName;
	public string lengthText;
	public string linkUrl;
	public int viewCount;
	public int playTime;
	public int fileSize;
	public bool isShow;
	public bool isSearch;
	public int status;
	public int type;
	public StreamFileInfo fileInfo;
	public List<bool> flags;
	public List<string> values;
	public List<int> category;

	/// <summary>
	/// Allocates only the three lists. All string, int and bool fields keep their defaults, and
	/// fileInfo stays null until something assigns it.
	/// </summary>
	public void Init()
	{
		flags = new List<bool>();
		values = new List<string>();
		category = new List<int>();
	}
}

public class StreamLocalInfo
{
	public string idx;
	public string localPath;
	public float stopTime;
	public int playCount;

	//check file updated
	public string url;
	public int streamSize;

	/// <summary>
	/// Copies all six fields into a new instance. Its only reference-type members are strings, so
	/// the copy does not share anything that can change.
	/// </summary>
	public StreamLocalInfo Copy()
	{
		StreamLocalInfo retInfo = new StreamLocalInfo();
		retInfo.idx = idx;
		retInfo.localPath = localPath;
		retInfo.stopTime = stopTime;
		retInfo.playCount = playCount;
		retInfo.url = url;
		retInfo.streamSize = streamSize;

		return retInfo;
	}
}

public class MyFolderInfo
{
	public string idx;
	public string name;
	public string color;
}

public class MyListInfo
{
	public string idx;
	public int viewCount;
	public string folderIdx;
	public int star;
	public bool isShow;
}

public class NoteListInfo
{
	public string idx;
	public string streamIdx;
	public int index;
	public int counter;
}

public class PointInfo
{
	public string idx;
	public int time;
	public int point;
}

public class StoreInfo
{
	public string idx;
	public string code;
	public int time;
	public int type;
}

public class UserInfo
{
	public string idx;
	public int status;
	//legacy
	public string userIdx;
	public string userId;
	public string userPass;
	public string name;
	public string icon;
	public string email;
	public string memo;
	public string tphone;
	public string hphone;
	public string userCode;
	public long sdate;
	public long edate;
	public int fdate;
	public int period;
	public string deviceId;
	public string deviceType;
	public string pushId;
	//oauth
	public string loginType;
	public string accessToken;
	public string refreshToken;
	public int expireTime;
	//etc
	public List<string> groupData;
	public List<PointInfo> pointData;
	public List<StoreInfo> storeData;

	/// <summary>
	/// Zeroes only sdate and edate and replaces the three lists with empty ones. Identity, login
	/// and token fields are left as they were.
	/// </summary>
	public void InitUserInfo()
	{
		sdate = 0;
		edate = 0;
		groupData = new List<string>();
		pointData = new List<PointInfo>();
		storeData = new List<StoreInfo>();
	}
}

public class ListCellInfo
{
	public string idx;
	public GameObject obj;
	public GameObject star;
	public GameObject myList;
	public Image picture;
	public Text title;
	public Text desc;
	public Text info;
	public Image mark;
	public Button play;
	public Button edit;
	public Button delete;
	public int tab;
	public int category;
	public int cellId;

	/// <summary>
	/// The delegate takes a single int, which matches this record's cellId field. Theme column
	/// records use the same delegate type.
	/// </summary>
	public CellSelectRequest callback;
}

public class ListThemeColInfo
{
	public string idx;
	public int cellId;
	public GameObject obj;
	public GameObject newIcon;
	public GameObject button;
	public Image icon;
	public Text title;
	public Text counter;

	public CellSelectRequest callback;
}

public class ListThemeInfo
{
	public GameObject obj;
	public List<ListThemeColInfo> colData;
}

public class ListCategoryInfo
{
	public GameObject obj;
	public Button play;
	public Image icon;
	public Button mark;
	public Image markIcon;
	public Text text;
	public Text counter;
	public bool isListOpen;
	public int index;

	/// <summary>
	/// The delegate takes a single int, which matches this record's index field.
	/// </summary>
	public CategorySelectRequest callback;
}

/// <summary>
/// Groups the cell, theme and category records of one list page together with its paging counters.
/// </summary>
public class ListPageInfo
{
	public List<ListCellInfo> cellList;
	public List<ListThemeInfo> themeList;
	public List<ListCategoryInfo> categoryList;
	public bool isListed;
	public int category;
	public int listCount;
	public int listPage;
}

public class NoteInfo
{
	public string idx;
	public string streamIdx;
	public string text;
	public string writeTime;
	public float markPos;
	public bool shareFlag;
	public bool isShow;
}

public class SaveDataInfo
{
	public int specVersion;
	public List<string> voteData;

	/// <summary>
	/// Allocates an empty voteData list and leaves specVersion unchanged.
	/// </summary>
	public void InitSaveDataInfo()
	{
		voteData = new List<string>();
	}
}

/// <summary>
/// The handler receives the whole request object, so it can reach the URL, the file name and the
/// target Image.
/// </summary>
public delegate void FileDownloadRequest(ListImageDownloadInfo info);
public delegate void CellSelectRequest(int cellId);
public delegate void CategorySelectRequest(int index);
