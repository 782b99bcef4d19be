/*
 * Shows a row of star buttons as a rating. Start makes button i select i+1 stars, and SelectStar
 * clears a repeated pick to zero. It then repaints through SetStarCount and passes the new count
 * to the callback. Call SetStarType before SetStarCount, since the type picks the sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarCounter : MonoBehaviour
{
	public delegate void RefreshCallback(int star);

	public enum StarType
	{
		Normal,
		Border,
		InList,
		InCell
	}

	public Button[] starBtn;

	RefreshCallback refreshCallback;

	StarType starType = StarType.Normal;
	bool isTouchOn = true;

	int starCount = -1;

	void Start()
	{
		for (int i = 0; i < starBtn.Length; i++)
		{
			// Copied on each pass so every listener keeps its own 1-based count, not the shared
			// loop variable.
			int idx = i + 1;
			starBtn[i].onClick.AddListener(() => SelectStar(idx));
		}
	}

	void Update()
	{
		
	}

	#region external
	public void SetRefreshCallback(RefreshCallback callback)
	{
		refreshCallback = callback;
	}

	public void SetStarType(StarType type)
	{
		starType = type;
	}

	public void SetTouchType(bool type)
	{
		isTouchOn = type;
	}

	public void SetStarCount(int count)
	{
		starCount = count;

		string on = starType == StarType.Border ? "FavoritesOn_1@2x" : "FavoritesOn@2x";
		string off = starType == StarType.Border ? "Favorites_1@2x" : "Favorites@2x";
		for (int i = 0; i < starBtn.Length; i++)
		{
			Image img = starBtn[i].gameObject.GetComponentInChildren<Image>();
			img.sprite = Resources.Load<Sprite>("Icon_white/" + (i < starCount ? on : off));
			img.color = i < starCount ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 80);
		}
	}
	#endregion

	#region internal
	void SelectStar(int count)
	{
		Debug.LogFormat("--> SelectStar : {0} / {1}", count, starCount);

		if (!isTouchOn) return;
		// Clicking the current count clears it: with 3 stars shown, button 3 gives 0.
		if (starCount == count) count = 0;

		SetStarCount(count);

		if (refreshCallback != null)
			refreshCallback(count);
	}
	#endregion
}
