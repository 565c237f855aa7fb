/*
 * Gives its GameObject a string ID, taken from the object's hash code in Awake; the public setter
 * can overwrite it later.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDContainer : MonoBehaviour
{
    private string uId;

    void Awake()
    {
        this.UID = this.gameObject.GetHashCode().ToString();
    }

    public string UID
    {
        get
        {
            return uId;
        }
        set
        {
            this.uId = value;
        }
    }
}
