/*
 * Shows a notification that fades in when created and fades out either after Seconds or when
 * clicked. After fading out it destroys itself. Alpha moves at 2 per second in the direction of
 * factor, clamped between 0 and MaxAlpha, and is applied to every descendant relative to that
 * descendant's starting alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour {

    public Text Content;

    Dictionary<GameObject, float> StartAlphas;

    /// <summary>
    /// Duration of the notification in seconds
    /// </summary>
    float seconds;
    public float Seconds
    {
        get { return seconds; }
        set
        {
            seconds = value;
            // A value of -1 schedules no fade-out, so the tooltip stays until it is clicked.
            if(value != -1)
            {
                Invoke("FadeOut", seconds);
            }
        }
    }

    float alpha;
    float factor;
    public float MaxAlpha;

    void Awake()
    {
        StartAlphas = new Dictionary<GameObject, float>();

        // Records every starting alpha before hiding everything, so the fade can scale from those
        // values.
        ApplyAlpha(this.gameObject, 0);

        this.factor = 0;
        this.alpha = 0;

        FadeIn();
    }

	void Update ()
    {
        // Fade in/out
        float old = alpha;
        alpha += 2.0f * Time.deltaTime * factor;

        // With MaxAlpha set to 1, the fade-in lasts 0.5 s.
        alpha = Mathf.Clamp(alpha, 0.0f, MaxAlpha);

        if (old != alpha)
        {
            ApplyAlpha(this.gameObject, alpha);
        }

        if (factor == -1)
        {
            if (alpha <= 0)
            {
                Destroy(this.gameObject);
            }
        }
	}

    void ApplyAlpha(GameObject target, float alpha)
    {
        Image image = target.GetComponent<Image>();
        Text text = target.GetComponent<Text>();

        if (image != null)
        {
            Color c = image.color;

            if (!StartAlphas.ContainsKey(image.gameObject))
            {
                StartAlphas.Add(image.gameObject, c.a);
            }

            c.a = StartAlphas[image.gameObject] * alpha;
            image.color = c;
        }

        if (text != null)
        {
            Color c = text.color;

            if (!StartAlphas.ContainsKey(text.gameObject))
            {
                StartAlphas.Add(text.gameObject, c.a);
            }

            // Text is scaled by alpha divided by MaxAlpha. With MaxAlpha 0.8, images end at 80% of
            // their starting alpha while text reaches 100%.
            c.a = StartAlphas[text.gameObject] * (alpha / MaxAlpha);
            text.color = c;
        }

        foreach (Transform child in target.transform)
        {
            ApplyAlpha(child.gameObject, alpha);
        }
    }

    void FadeIn()
    {
        factor = 1;
    }

    void FadeOut()
    {
        factor = -1;
    }

    #region Interaction
    public void Click()
    {
        FadeOut();
    }
    #endregion
}
