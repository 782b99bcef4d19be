/*
 * A component whose Start and Update do nothing.
 */
using UnityEngine;

public class TopMenu : MonoBehaviour
{
    void Start()
    {        
    }

    void Update()
    {
        
    }
}
