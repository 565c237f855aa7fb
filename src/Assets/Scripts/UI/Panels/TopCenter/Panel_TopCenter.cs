/*
 * Exposes this component through a static Instance that is set when Unity calls Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_TopCenter : MonoBehaviour
{
    public static Panel_TopCenter Instance;

    void Awake()
    {
        Instance = this;
    }
}
