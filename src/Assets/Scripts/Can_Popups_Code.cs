/*
 * Keeps a stack of popup windows on a UI canvas. Each static Create method follows the same path:
 * it switches this canvas on, instantiates a prefab under it through Create, passes the popup its
 * data through Show, and pushes it onto ActivePopups, so the newest popup is the top one. Every
 * frame Update shows the top entry and, if that popup is Blocking, hides every popup beneath it.
 * Once the list is empty, Update turns the game UI back on and switches this canvas off. Info
 * popups can instead be parked in HiddenPopups until EnableHiddenPopups moves them into the stack.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Can_Popups_Code : MonoBehaviour {

    /// <summary>
    /// Set in Awake. Every static method reads it, so calling one before Awake has run throws a
    /// NullReferenceException.
    /// </summary>
    public static Can_Popups_Code Instance;

    public GameObject PrefabPopupInfo;
    public GameObject PrefabPopupContractRequest;
    public GameObject PrefabPopupIndustry;
    public GameObject PrefabPopupProduction;
    public GameObject PrefabPopupResearch;
    public GameObject PrefabPopupDiplomacy;
    public GameObject PrefabPopupEnhancements;
    public GameObject PrefabPopupSplitCorps;
    public GameObject PrefabPopupYesNo;
    public GameObject PrefabPopupMarket;
    public GameObject PrefabPopupCreateOffer;
    public GameObject PrefabPopupBuyOffer;
    public GameObject PrefabPopupPeace;
    public GameObject PrefabPopupMainmenu;
    public GameObject PrefabPopupNewGame;
    public GameObject PrefabPopupLoading;
    public GameObject PrefabPopupLoadingSmall;
    public GameObject PrefabPopupStats;
    public GameObject PrefabPopupCommand;
    public GameObject PrefabPopupAdvice;

    /// <summary>
    /// Ordered stack in which the last element is the top popup, the one Update activates and lets
    /// block the others.
    /// </summary>
    public List<PopupGeneral> ActivePopups;
    /// <summary>
    /// Info popups created with showLater. They exist as inactive objects outside the stack until
    /// EnableHiddenPopups moves them in.
    /// </summary>
    private List<PopupGeneral> HiddenPopups;

    /// <summary>
    /// Awake switches this canvas off, so it stays hidden and does not run Update until some Create
    /// method switches it back on.
    /// </summary>
    private void Awake() {
        Instance = this;
        ActivePopups = new List<PopupGeneral>();
        HiddenPopups = new List<PopupGeneral>();
        Instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs only while this canvas is active, and the empty branch deactivates the canvas, so
    /// updating stops once the last popup leaves the stack.
    /// </summary>
    private void Update() {
        if (ActivePopups.Count > 0) {
            // Reactivates the top popup if it is inactive. This covers a popup that an earlier
            // Blocking popup hid and that is now on top again, and a hidden info popup just moved
            // in by EnableHiddenPopups.
            if (!ActivePopups[ActivePopups.Count - 1].gameObject.activeSelf) {
                ActivePopups[ActivePopups.Count - 1].gameObject.SetActive(true);
            }
            // A non-blocking top popup leaves lower popups as they are, including any a previous
            // Blocking popup already deactivated.
            if (ActivePopups[ActivePopups.Count - 1].Blocking) {
                for (int i = 0; i < ActivePopups.Count - 1; i++) {
                    if (ActivePopups[i].gameObject.activeSelf) {
                        ActivePopups[i].gameObject.SetActive(false);
                    }
                }
            }
        } else {
            // With no popups left, the normal game UI is restored before this canvas deactivates
            // itself.
            if (!Can_Game_UI_Code.Instance.gameObject.activeSelf) {
                Can_Game_UI_Code.Instance.gameObject.SetActive(true);
            }
            if (Instance.gameObject.activeSelf) {
                Instance.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The canvas is activated before the popup is pushed so that Update runs and can show it.
    /// Pushing after Show makes this popup the new top of the stack.
    /// </summary>
    public static void CreatePopupIndustry(Nation nation) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupIndustry);
        go.GetComponent<PopupIndustry>().Show(nation);
        Instance.ActivePopups.Add(go.GetComponent<PopupIndustry>());
    }
    public static void CreatePopupProduction(Nation nation) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupProduction);
        go.GetComponent<PopupProduction>().Show(nation);
        Instance.ActivePopups.Add(go.GetComponent<PopupProduction>());
    }
    public static void CreatePopupMarket(Nation nation) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupMarket);
        go.GetComponent<PopupMarket>().Show(nation);
        Instance.ActivePopups.Add(go.GetComponent<PopupMarket>());
    }
    public static void CreatePopupResearch(Nation nation) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupResearch);
        go.GetComponent<PopupResearch>().Show(nation);
        Instance.ActivePopups.Add(go.GetComponent<PopupResearch>());
    }
    public static void CreatePopupDiplomacy(Nation preselected) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupDiplomacy);
        go.GetComponent<PopupDiplomacy>().Show(preselected);
        Instance.ActivePopups.Add(go.GetComponent<PopupDiplomacy>());
    }
    /// <summary>
    /// When showLater is true the canvas is left as it is. The popup is marked Hidden, still filled
    /// through Show, then deactivated and stored in HiddenPopups rather than the stack. The popup
    /// is returned in both cases so the caller can keep a reference to it.
    /// </summary>
    public static PopupInfo CreatePopupInfo(string title, string content, bool showLater, params Nation[] nations) {
        if (!showLater) {
            Instance.gameObject.SetActive(true);
        }
        var go = Create(Instance.PrefabPopupInfo);
        go.GetComponent<PopupGeneral>().Hidden = showLater;
        go.GetComponent<PopupInfo>().Show(title, content, nations);
        if (!showLater) {
            Instance.ActivePopups.Add(go.GetComponent<PopupInfo>());
        } else {
            Instance.HiddenPopups.Add(go.GetComponent<PopupInfo>());
            go.SetActive(false);
        }
        return go.GetComponent<PopupInfo>();
    }
    /// <summary>
    /// Collects the nations whose flags are shown: the contract members, plus the sender if it is
    /// not already a member. Example: members {A, B} with sender C gives [A, B, C]; sender A gives
    /// [A, B].
    /// </summary>
    public static void CreatePopupRequest(DiplomaticMessage request) {
        Instance.gameObject.SetActive(true);
        GameObject go = Create(Instance.PrefabPopupContractRequest);
        List<Nation> involved = new List<Nation>();
        involved.AddRange(request.RelatedContract.Members);
        if (!involved.Contains(request.Sender)) {
            involved.Add(request.Sender);
        }
        go.GetComponent<PopupContractRequest>().Show(request, involved.ToArray());
        Instance.ActivePopups.Add(go.GetComponent<PopupContractRequest>());
    }
    public static void CreatePopupEnhancements(Province province) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupEnhancements);
        go.GetComponent<PopupEnhancements>().Show(province);
        Instance.ActivePopups.Add(go.GetComponent<PopupEnhancements>());
    }
    public static void CreatePopupSplitCorps(Corps corps) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupSplitCorps);
        go.GetComponent<PopupSplitCorps>().Show(corps);
        Instance.ActivePopups.Add(go.GetComponent<PopupSplitCorps>());
    }
    public static void CreatePopupCreateOffer(Nation nation, MarketOffer offer = null) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupCreateOffer);
        go.GetComponent<PopupOfferCreate>().Show(nation, offer);
        Instance.ActivePopups.Add(go.GetComponent<PopupOfferCreate>());
    }
    public static void CreatePopupBuyOffer(Nation nation, MarketOffer offer) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupBuyOffer);
        go.GetComponent<PopupOfferBuy>().Show(nation, offer);
        Instance.ActivePopups.Add(go.GetComponent<PopupOfferBuy>());
    }
    public static void CreatePopupPeace(Nation target) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupPeace);
        go.GetComponent<PopupPeace>().Show(target);
        Instance.ActivePopups.Add(go.GetComponent<PopupPeace>());
    }
    public static PopupYesNo CreatePopupYesNo(string title, string content) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupYesNo);
        go.GetComponent<PopupYesNo>().Show(title, content);
        Instance.ActivePopups.Add(go.GetComponent<PopupYesNo>());
        return go.GetComponent<PopupYesNo>();

    }

    /// <summary>
    /// The main menu gets no Show call, and opening it deactivates the main camera.
    /// </summary>
    public static void CreatePopupMainmenu() {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupMainmenu);
        Instance.ActivePopups.Add(go.GetComponent<PopupMainmenu>());
        MainCamera.Instance.gameObject.SetActive(false);
        
    }
    /// <summary>
    /// New game takes its mode as the Scenarios flag, not through Show.
    /// </summary>
    public static void CreatePopupNewGame(bool scenario = false) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupNewGame);
        go.GetComponent<PopupNewGame>().Scenarios = scenario;
        Instance.ActivePopups.Add(go.GetComponent<PopupNewGame>());
    }
    /// <summary>
    /// The small variant uses its own prefab, which Create moves 70 units up. Calling Update
    /// directly and forcing a canvas rebuild makes the loading popup active and laid out in the
    /// same frame, not on the next one.
    /// </summary>
    public static void CreatePopupLoading(string msg = "", bool small = false) {
        Instance.gameObject.SetActive(true);
        GameObject go = null;
        if (!small) {
            go = Create(Instance.PrefabPopupLoading);
        } else {
            go = Create(Instance.PrefabPopupLoadingSmall);
        }
        go.GetComponent<PopupLoading>().Show(msg);
        Instance.ActivePopups.Add(go.GetComponent<PopupLoading>());
        Instance.Update();
        Canvas.ForceUpdateCanvases();
    }
    public static void CreatePopupStats(bool globalMode = true, bool quitAfterClosed = false) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupStats);
        go.GetComponent<PopupStats>().Show(globalMode, quitAfterClosed);
        Instance.ActivePopups.Add(go.GetComponent<PopupStats>());
    }
    public static void CreatePopupCommand() {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupCommand);
        go.GetComponent<PopupCommand>().Show();
        Instance.ActivePopups.Add(go.GetComponent<PopupCommand>());
    }
    public static void CreatePopupAdvice(HelpAdvice advice, string title) {
        Instance.gameObject.SetActive(true);
        var go = Create(Instance.PrefabPopupAdvice);
        go.GetComponent<PopupAdvice>().Show(advice, title);
        Instance.ActivePopups.Add(go.GetComponent<PopupAdvice>());
    }

    /// <summary>
    /// Does nothing when PopupLoading.Instance is null.
    /// </summary>
    public static void ClosePopupLoading() {
        if (PopupLoading.Instance != null) {
            PopupLoading.Instance.Close();
        }
    }


    /// <summary>
    /// Reads FullscreenPopup from the prefab before instantiating. When parenting, a normal popup
    /// keeps its world position and a fullscreen popup does not. Local scale and position are then
    /// reset, so every popup starts at the canvas centre at scale one.
    /// </summary>
    private static GameObject Create(GameObject prefab) {
        bool fullscreenPopup = prefab.GetComponent<PopupGeneral>().FullscreenPopup;
        var go = Instantiate(prefab);
        go.transform.SetParent(Instance.transform, !fullscreenPopup);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        if (prefab == Instance.PrefabPopupLoadingSmall) {
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 70f);
        }
        // Fullscreen popups are stretched, through anchors with zero offsets, over the full height
        // and from the left edge to 87% of the canvas width. The new game popup instead covers the
        // full width.
        if (fullscreenPopup) {
            var rt = go.GetComponent<RectTransform>();
            rt.pivot = new Vector2(0f, 0f);
            rt.anchorMin = new Vector2(0f, 0f);
            // Example: on a canvas 1000 units wide the popup spans x 0 to 870.
            rt.anchorMax = new Vector2(0.87f, 1f);
            if (prefab == Instance.PrefabPopupNewGame) rt.anchorMax = new Vector2(1f, 1f);
            rt.offsetMin = new Vector2(0f, 0f);
            rt.offsetMax = new Vector2(0f, 0f);
        }
        return go;
    }

    /// <summary>
    /// Counts only the stack, so popups still parked in HiddenPopups do not count as active.
    /// </summary>
    public static bool HasActivePopups() {
        return Instance.ActivePopups.Count > 0;
    }
    public static bool HasActiveFullscreenPopup() {
        foreach (var popup in Instance.ActivePopups) {
            if (popup.FullscreenPopup) return true;
        }
        return false;
    }

    /// <summary>
    /// Appends the parked popups in creation order, so the last one parked becomes the top. Only
    /// that one is activated by Update; the others stay inactive until each becomes the top entry.
    /// </summary>
    public static void EnableHiddenPopups() {
        Instance.gameObject.SetActive(true);
        foreach (var popup in Instance.HiddenPopups) {
            Instance.ActivePopups.Add(popup);
            popup.Hidden = false;
        }
        Instance.HiddenPopups.Clear();
    }

}
