/*
 * Holds a linked nation; Click only writes a debug log line.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class NationClickCenter : MonoBehaviour
{

    public void Click()
    {
        UnityEngine.Debug.Log("xxx");
    }
    
    public Nation LinkedNation;
}
