/*
 * A news ticker entry that fades its whole hierarchy in, and on fade-out slides down while fading
 * before reporting to Panel_News. Awake makes everything transparent at once, StartFadeIn and
 * StartFadeOut switch between the two animations, and Update drives them. Alpha is always applied
 * relative to each Image's or Text's own alpha, recorded the first time ApplyAlpha meets it.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Advertisements;

public class NewsItem : MonoBehaviour
{
    // Use this for initialization
    private void Awake()
    {
        StartAlphas = new Dictionary<GameObject, float>();
        // The first pass records the designed alphas before zeroing them. Changing colours before
        // this would get the altered alpha recorded as the original.
        ApplyAlpha(this.gameObject, 0);
    }
    
    // Update is called once per frame
    private void Update()
    {
        if (IsFadingIn)
        {
            if (gameObject.activeSelf)
            {
                if (fadeInAlpha < 1)
                {
                    float prev = fadeInAlpha;
                    // At 1.5 per second, a full fade-in takes about 0.67 seconds.
                    fadeInAlpha += 1.5f * Time.deltaTime;
                    fadeInAlpha = Mathf.Clamp01(fadeInAlpha);
                    if (prev != fadeInAlpha)
                        ApplyAlpha(this.gameObject, fadeInAlpha);
                }
                else
                {
                    IsFadingIn = false;
                }
            }
        }
        if (IsFadingOut)
        {
            Vector3 pos = transform.localPosition;

            // The entry sinks 100 units per second, and alpha is 1 minus distance/79. At 39.5
            // units down alpha is 0.5, and it reaches zero after 79 units, about 0.79 seconds.
            pos.y -= 100 * Time.deltaTime;

            if (transform.localPosition != pos) // Optimization
            {
                transform.localPosition = pos;

                float alpha = 1f - Mathf.Abs(pos.y - StartY) / 79f;
                if (alpha >= 0)
                    ApplyAlpha(this.gameObject, alpha);

                // While IsFadingOut stays set, the panel is notified again on every later frame,
                // as the item keeps moving.
                if (alpha <= 0)
                {
                    Panel_News.Instance.NewsItem_FadedOut(this);
                }
            }
        }
    }

    public void CreateFlags(Nation[] nations)
    {
        foreach (Nation nat in nations)
        {
            GameObject flag = GameObject.Instantiate(FlagPrefab);

            flag.GetComponent<Image>().sprite = nat.Flag;
            if (!nat.HasRealFlag)
            {
                flag.GetComponent<Image>().color = nat.NationColor;
            }
            else
            {
                flag.GetComponent<Image>().color = Color.white;
            }

            // Clones become siblings of the template and are activated explicitly.
            flag.transform.SetParent(FlagPrefab.transform.parent);
            flag.transform.localScale = Vector3.one;
            flag.transform.localPosition = Vector3.zero;
            flag.SetActive(true);
        }

        // With no nations, the flag row's container two levels up is hidden.
        if (nations.Length == 0)
        {
            FlagPrefab.transform.parent.parent.gameObject.SetActive(false);
        }
    }

    public void StartFadeOut()
    {
        IsFadingOut = true;
        IsFadingIn = false;
        StartY = transform.localPosition.y;
        // Disabling the EventTrigger stops a fading item from reacting to the pointer.
        GetComponent<EventTrigger>().enabled = false;
    }

    public void StartFadeIn()
    {
        IsFadingIn = true;
        IsFadingOut = false;
        fadeInAlpha = 0f;
    }

    /// <summary>
    /// Walks every descendant recursively. Objects added after the first visit record whatever
    /// alpha they hold when first reached.
    /// </summary>
    private void ApplyAlpha(GameObject target, float alpha)
    {
        Image img = target.GetComponent<Image>();
        Text txt = target.GetComponent<Text>();
        if (img != null)
        {
            Color col = img.color;
            if (!StartAlphas.ContainsKey(img.gameObject))
                StartAlphas.Add(img.gameObject, col.a);
            col.a = StartAlphas[img.gameObject] * alpha;
            img.color = col;
        }
        if (txt != null)
        {
            Color col = txt.color;
            if (!StartAlphas.ContainsKey(txt.gameObject))
                StartAlphas.Add(txt.gameObject, col.a);
            col.a = StartAlphas[txt.gameObject] * alpha;
            txt.color = col;
        }

        foreach (Transform child in target.transform)
        {
            ApplyAlpha(child.gameObject, alpha);
        }
    }

    public Text Caption;
    public GameObject FlagPrefab;

    public bool IsFadingOut;
    public bool IsFadingIn;
    private float fadeInAlpha;

    private float StartY;
    private Dictionary<GameObject, float> StartAlphas;
}
