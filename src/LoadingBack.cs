using UnityEngine;

public class LoadingBack : MonoBehaviour {
	public GameObject loadingImg;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (loadingImg != null) {
			// Fixed step per frame, so spin speed scales with frame rate.
			loadingImg.GetComponent<RectTransform>().Rotate(new Vector3(0,0,-10));
		}
	
	}
}
