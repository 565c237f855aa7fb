/*
 * Queues news items and shows them one at a time; each fades in and is told to fade out after
 * three seconds. CreateNews builds an inactive item and appends it to Items. Update takes the head
 * of the queue whenever nothing is shown or the shown item has begun fading out. The caption shows
 * the count of Items at the moments it is refreshed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Panel_News : MonoBehaviour
{
    public static Panel_News Instance;

    public GameObject PrefabNewsItem;
    public Text Caption;

    List<NewsItem> Items;
    NewsItem ToShow;

    void Awake()
    {
        Instance = this;
        Items = new List<NewsItem>();
        // Items must exist before UpdateCaption reads its count.
        UpdateCaption();
    }

    void Update()
    {
        if (Items.Count > 0)
        {
            if (ToShow == null || ToShow.IsFadingOut)
            {
                ToShow = Items[0];
                if (ToShow.gameObject.activeSelf == false)
                {
                    ToShow.gameObject.SetActive(true);
                }
                ToShow.StartFadeIn();
                // Invoke calls StartFadeOut on the item by name after 3 seconds.
                ToShow.Invoke("StartFadeOut", 3);
                Items.RemoveAt(0);
            }
        }
    }

    public void CreateNews(string content, params Nation[] nations)
    {
        GameObject news = Instantiate(PrefabNewsItem);
        news.transform.SetParent(transform);
        news.transform.SetSiblingIndex(0);
        news.gameObject.SetActive(false);
        news.transform.localScale = Vector3.one;
        news.transform.localPosition = Vector3.zero;
        news.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 75);
        news.GetComponent<RectTransform>().anchoredPosition = new Vector2(-2, -2);
        news.GetComponent<NewsItem>().Caption.text = content;
        news.GetComponent<NewsItem>().CreateFlags(nations);
        Items.Add(news.GetComponent<NewsItem>());
        UpdateCaption();
    }

    void UpdateCaption()
    {
        Caption.text = "News: " + Items.Count;
    }

    public void NewsItem_FadedOut(NewsItem item)
    {
        Items.Remove(item);
        Destroy(item.gameObject);
        UpdateCaption();
    }

    public void DeleteAllNews()
    {
        // Only items still queued are in Items; an item already taken by Update is not destroyed
        // here.
        foreach(NewsItem item in Items)
        {
            Destroy(item.gameObject);
        }
        Items.Clear();
        UpdateCaption();
    }
}
