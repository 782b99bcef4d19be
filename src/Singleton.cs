using UnityEngine;

/// <summary>
/// Base of the app's single objects. Instance is the loaded object of type T when one exists
/// (the Player lives in MainScene with its fields set by the scene), else a new GameObject with
/// T added and kept across scene loads. Once the held object is destroyed, the next call finds
/// or makes it again.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));

                if (_instance == null)
                {
                    GameObject singleton = new GameObject(typeof(T).ToString());
                    _instance = singleton.AddComponent<T>();
                    DontDestroyOnLoad(singleton);
                }
            }

            return _instance;
        }
    }
}
