/*
 * Publishes itself, and the Camera on the same GameObject, through statics set in Awake.
 */
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static UICamera Instance;
    public Camera CameraInstance;

    void Awake()
    {
        Instance = this;
        CameraInstance = this.GetComponent<Camera>();
    }
}
