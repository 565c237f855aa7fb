// The UI of the scene: UICamera, the canvases with their panels, Can_Popups_Code with its
// 20 popup prefabs and the list entries. Built the way the scripts walk it: templates inside their lists,
// wrapper panels where a parent is toggled, "Text"/"Label" children, ScrollRects with a verticalScrollbar.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scene
{
	static readonly Color UIGreen = Color.green, UIRed = Color.red, UIGrey = Color.grey, UIWhite = Color.white;

	static void BuildUI()
	{
		Live("UICamera", typeof(Camera), typeof(UICamera));

		// Popups: Can_Popups_Code.Awake deactivates the canvas until a popup opens.
		Can_Popups_Code popups = UICanvas("Can_Popups_Code", typeof(Can_Popups_Code)).GetComponent<Can_Popups_Code>();
		// Each popup prefab is built, filled and assigned before the next one.
		popups.PrefabPopupInfo = BuildPopupInfo();
		popups.PrefabPopupContractRequest = BuildPopupContractRequest();
		popups.PrefabPopupIndustry = BuildPopupIndustry();
		popups.PrefabPopupProduction = BuildPopupProduction();
		popups.PrefabPopupResearch = BuildPopupResearch();
		popups.PrefabPopupDiplomacy = BuildPopupDiplomacy();
		popups.PrefabPopupEnhancements = BuildPopupEnhancements();
		popups.PrefabPopupSplitCorps = BuildPopupSplitCorps();
		popups.PrefabPopupYesNo = BuildPopupYesNo();
		popups.PrefabPopupMarket = BuildPopupMarket();
		popups.PrefabPopupCreateOffer = BuildPopupOfferCreate();
		popups.PrefabPopupBuyOffer = BuildPopupOfferBuy();
		popups.PrefabPopupPeace = BuildPopupPeace();
		popups.PrefabPopupMainmenu = BuildPopupMainmenu();
		popups.PrefabPopupNewGame = BuildPopupNewGame();
		popups.PrefabPopupLoading = BuildPopupLoading("PrefabPopupLoading");
		popups.PrefabPopupLoadingSmall = BuildPopupLoading("PrefabPopupLoadingSmall");
		popups.PrefabPopupStats = BuildPopupStats();
		popups.PrefabPopupCommand = BuildPopupCommand();
		popups.PrefabPopupAdvice = BuildPopupAdvice();

		// Tooltips.
		GameObject tooltip = Prefab("PrefabTooltip", typeof(RectTransform), typeof(Image), typeof(Tooltip));
		// Fill gives the tooltip blank children for every UI field it reads.
		Fill(tooltip.GetComponent<Tooltip>());
		UICanvas("Can_Tooltips", typeof(Can_Tooltips)).GetComponent<Can_Tooltips>().PrefabTooltip = tooltip;

		// The game's panels: all wake with the scene (their Awake sets Instance); Loader.Start hides them.
		GameObject gameUI = UICanvas("Can_Game_UI_Code", typeof(Can_Game_UI_Code));
		BuildGameUI(gameUI);
	}

	// ----------------------------------------------------------------------------------------------------------
	// Helpers

	/// <summary>
	/// Fills the component's unset (null) public or [SerializeField] fields of the plain UI types (Text, Button,
	/// Image, Toggle, Slider, InputField, Scrollbar, ToggleGroup, LayoutElement, GameObject) with
	/// blank child objects named after the field: a Button gets an Image and a child "Text", a Toggle a child
	/// "Label". Fields named in <paramref name="unread"/> (read by nothing) stay unset.
	/// </summary>
	static T Fill<T>(T component, params string[] unread) where T : Component
	{
		// The walk goes up the class chain and stops at MonoBehaviour, so fields declared in base
		// classes such as PopupGeneral are filled too.
		for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Public fields are always candidates. Non-public fields are candidates only when
				// they carry [SerializeField].
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
				// Fields set before Fill keep their value. Unity's null check also treats
				// destroyed objects as unset. Fields of other types, such as lists and colours,
				// fall through every branch below untouched.
				if (Array.IndexOf(unread, f.Name) >= 0 || (f.GetValue(component) as UnityEngine.Object) != null) continue;
				Type ft = f.FieldType;
				if (ft == typeof(GameObject))
					f.SetValue(component, UIChild(component.gameObject, f.Name));
				else if (ft == typeof(Button))
					f.SetValue(component, UIButton(component.gameObject, f.Name));
				else if (ft == typeof(Toggle))
					f.SetValue(component, UIToggle(component.gameObject, f.Name, "", false));
				else if (ft == typeof(Text) || ft == typeof(Image) || ft == typeof(Slider) || ft == typeof(InputField) || ft == typeof(Scrollbar)
					|| ft == typeof(ToggleGroup) || ft == typeof(LayoutElement))
					f.SetValue(component, UIChild(component.gameObject, f.Name).AddComponent(ft));
			}
		return component;
	}

	/// <summary>A live canvas (scene object) of the screen's size.</summary>
	static GameObject UICanvas(string name, Type script)
	{
		GameObject go = Live(name, typeof(RectTransform), script);
		// Sizes are copied from the screen once, when the canvas is built.
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
		return go;
	}

	/// <summary>A UI child (RectTransform first) with the given components.</summary>
	static GameObject UIChild(GameObject parent, string name, params Type[] components)
	{
		// RectTransform is the only component passed to Child, so every later component lands on
		// an object that already has one.
		GameObject go = Child(parent, name, typeof(RectTransform));
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	static T UIAdd<T>(GameObject parent, string name) where T : Component
	{
		return UIChild(parent, name, typeof(T)).GetComponent<T>();
	}

	/// <summary>Nested children, one inside the other; returns the innermost.</summary>
	static GameObject UIChain(GameObject parent, params string[] names)
	{
		foreach (string name in names)
			parent = UIChild(parent, name);
		return parent;
	}

	static Text UIText(GameObject parent, string name, string text)
	{
		Text t = UIAdd<Text>(parent, name);
		t.text = text;
		return t;
	}

	/// <summary>A button with its caption in a child "Text", as Unity's default button.</summary>
	static Button UIButton(GameObject parent, string name, string caption = "")
	{
		GameObject go = UIChild(parent, name, typeof(Image), typeof(Button));
		UIText(go, "Text", caption);
		return go.GetComponent<Button>();
	}

	/// <summary>A button inside its own panel, for the scripts that toggle the button's parent.</summary>
	static Button UIWrapped(GameObject parent, string name, string caption = "")
	{
		// The wrapping panel is named after the button with "Panel" appended, for example
		// BuildButtonPanel.
		return UIButton(UIChild(parent, name + "Panel"), name, caption);
	}

	/// <summary>A toggle with its caption in a child "Label".</summary>
	static Toggle UIToggle(GameObject parent, string name, string label, bool on, ToggleGroup group = null)
	{
		Toggle toggle = UIAdd<Toggle>(parent, name);
		UIText(toggle.gameObject, "Label", label);
		// The group is set before isOn, so switching on one member of a group is handled by that
		// group.
		toggle.group = group;
		toggle.isOn = on;
		return toggle;
	}

	static Slider UISlider(GameObject parent, string name, float min, float max, float value, bool whole)
	{
		Slider slider = UIAdd<Slider>(parent, name);
		// The range and wholeNumbers are set before the value, because the slider clamps the value
		// to its current range. Set against the default 0..1, a value of 10 would become 1.
		slider.minValue = min;
		slider.maxValue = max;
		slider.wholeNumbers = whole;
		slider.value = value;
		return slider;
	}

	/// <summary>A ScrollRect with a vertical scrollbar over a list; returns the list (the ScrollRect's child 0).</summary>
	static GameObject UIScroll(GameObject parent, string name, string list)
	{
		// The list is created before the scrollbar, which makes it the ScrollRect's child 0.
		ScrollRect scroll = UIAdd<ScrollRect>(parent, name);
		GameObject content = UIChild(scroll.gameObject, list);
		scroll.verticalScrollbar = UIAdd<Scrollbar>(scroll.gameObject, "Scrollbar Vertical");
		return content;
	}

	/// <summary>A popup prefab; the fullscreen ones (the nation's menus) also hide the popups below them.</summary>
	static T UIPopup<T>(string name, bool fullscreen = false) where T : PopupGeneral
	{
		T popup = Prefab(name, typeof(RectTransform), typeof(Image), typeof(T)).GetComponent<T>();
		popup.FullscreenPopup = fullscreen;
		// Only fullscreen popups block.
		popup.Blocking = fullscreen;
		return popup;
	}

	/// <summary>Wires a Slider's or Toggle's onValueChanged to target.method(argument) as Unity's inspector does.</summary>
	static void UIListen(Component control, Component target, string method, Component argument = null)
	{
		// The listener is a component, so Instantiate copies it along with the control.
		InspectorListener l = control.gameObject.AddComponent<InspectorListener>();
		l.Target = target;
		l.Method = method;
		l.Argument = argument;
	}

	static ColorBlock UIColors()
	{
		// Only the four state colours are set. The other ColorBlock fields keep the struct
		// defaults.
		ColorBlock cb = new ColorBlock();
		cb.normalColor = UIWhite;
		cb.highlightedColor = UIWhite;
		cb.pressedColor = UIGrey;
		cb.disabledColor = UIGrey;
		return cb;
	}

	// ----------------------------------------------------------------------------------------------------------
	// Popups

	static GameObject BuildPopupInfo()
	{
		PopupInfo p = UIPopup<PopupInfo>("PrefabPopupInfo");
		// CreateIcons hides Icon's 4th ancestor when there are no nations.
		p.Icon = UIAdd<Image>(UIChain(p.gameObject, "Nations", "NationsScroll", "NationsViewport", "IconList"), "Icon");
		return Fill(p, "BtnOk").gameObject;
	}

	static GameObject BuildPopupContractRequest()
	{
		PopupContractRequest p = UIPopup<PopupContractRequest>("PrefabPopupContractRequest");
		p.Icon = UIAdd<Image>(UIChild(p.gameObject, "IconList"), "Icon");
		p.PanelAutoAccept = UIChild(p.gameObject, "PanelAutoAccept");
		p.ToggleAutoAccept = UIToggle(p.PanelAutoAccept, "ToggleAutoAccept", "Accept automatically", false);
		p.BtnDecline = UIButton(p.gameObject, "BtnDecline", "Decline");
		UIButton(p.gameObject, "BtnAccept", "Accept");
		// BtnAccept and IconList are children built above. Listing them keeps Fill from adding
		// second copies, while their fields stay unset.
		return Fill(p, "BtnAccept", "IconList").gameObject;
	}

	static GameObject BuildPopupIndustry()
	{
		PopupIndustry p = UIPopup<PopupIndustry>("PrefabPopupIndustry", true);
		p.LockBtnNormal = UIWhite;
		p.LockBtnPressed = UIGrey;
		p.WarnColor = UIRed;
		// The three shares (0..1) of the industry points: civil economy, supplies, production.
		p.IndustrySliders = new List<GameObject>();
		foreach (string name in new[] { "SliderCivilEco", "SliderSupplies", "SliderProduction" })
		{
			Slider s = UISlider(p.gameObject, name, 0f, 1f, 0f, false);
			// Each slider passes itself as the argument, so one handler serves all three.
			UIListen(s, p, "Sliders_ValueChanged", s);
			p.IndustrySliders.Add(s.gameObject);
		}
		p.WarnIconSupplies = UIAdd<Image>(UIChild(p.gameObject, "WarnSupplies"), "WarnIconSupplies");
		p.WarnIconProduction = UIAdd<Image>(UIChild(p.gameObject, "WarnProduction"), "WarnIconProduction");
		return Fill(p, "BtnNeededCivilEco").gameObject;
	}

	static GameObject BuildPopupProduction()
	{
		PopupProduction p = UIPopup<PopupProduction>("PrefabPopupProduction", true);
		p.GreenButton = UIGreen;
		p.RedButton = UIRed;
		p.GreyButton = UIGrey;
		p.PositiveText = UIWhite;
		p.NegativeText = UIRed;
		// Build and Build more: the panel of both toggles, and each button's own panel.
		GameObject buttons = UIChild(p.gameObject, "BuildButtons");
		p.BuildButton = UIWrapped(buttons, "BuildButton", "Build");
		// Both buttons share the BuildButtons panel, and each also has its own wrapper.
		p.BuildMoreButton = UIWrapped(buttons, "BuildMoreButton", "Build 4");
		p.BuildOptionList = UIScroll(p.gameObject, "BuildOptionScroll", "BuildOptionList");
		p.BuildingList = UIScroll(p.gameObject, "BuildingScroll", "BuildingList");
		// The template sits in the options list (Awake hides it); the "currently building" list is emptied on each update.
		BuildableEntry e = UIChild(p.BuildOptionList, "PrefabBuildableIcon", typeof(Image), typeof(Outline), typeof(BuildableEntry)).GetComponent<BuildableEntry>();
		e.OutlineColor = Color.black;
		Fill(e);
		p.PrefabBuildableIcon = e.gameObject;
		return Fill(p).gameObject;
	}

	static GameObject BuildPopupResearch()
	{
		PopupResearch p = UIPopup<PopupResearch>("PrefabPopupResearch", true);
		p.BtnResearchColor = UIGreen;
		p.BtnCancelColor = UIRed;
		p.BtnResearch = UIWrapped(p.gameObject, "BtnResearch", "Research");
		p.Grid = UIScroll(p.gameObject, "TechScroll", "Grid");
		// A prefab asset: Show instantiates one per technology into the grid (copies are active).
		GameObject tech = Prefab("PrefabTechGridElement", typeof(RectTransform), typeof(Image), typeof(Outline), typeof(TechGridElement));
		TechGridElement t = tech.GetComponent<TechGridElement>();
		// Content is created first, so it is child 0.
		GameObject content = UIChild(tech, "Content");    // child 0, hidden for placeholders
		t.Title = UIText(content, "Title", "");
		t.LevelText = UIText(content, "LevelText", "");
		t.Knob = UIAdd<Image>(content, "Knob");
		p.PrefabTechGridElement = tech;
		return Fill(p).gameObject;
	}

	static GameObject BuildPopupDiplomacy()
	{
		PopupDiplomacy p = UIPopup<PopupDiplomacy>("PrefabPopupDiplomacy", true);
		p.TxtColorRed = UIRed;
		p.TxtColorGreen = UIGreen;
		p.NationList = UIScroll(p.gameObject, "NationScroll", "NationList");
		p.ContractList = UIScroll(p.gameObject, "ContractScroll", "ContractList");

		// Nation list entry (asset).
		NationListEntry n = Prefab("PrefabNationListEntry", typeof(RectTransform), typeof(NationListEntry)).GetComponent<NationListEntry>();
		n.StandardColor = UIWhite;
		n.SelectionColor = UIGreen;
		p.PrefabNationListEntry = Fill(n).gameObject;

		// Contract list entry (asset): the first child of FlagGrid is the flag the others are copied from.
		GameObject c = Prefab("PrefabContractListEntry", typeof(RectTransform), typeof(Image), typeof(ContractListEntry));
		ContractListEntry ce = c.GetComponent<ContractListEntry>();
		ce.StandardColor = UIWhite;
		ce.SelectedColor = UIGreen;
		ce.PendingColor = UIGrey;
		ce.FlagGrid = UIChild(c, "FlagGrid", typeof(GridLayoutGroup));
		ce.FlagImage = UIAdd<Image>(ce.FlagGrid, "FlagImage");
		// The Image component of the entry is not assigned to the field named Image.
		p.PrefabContractListEntry = Fill(ce, "Image").gameObject;

		// The offer buttons, each in its own panel, in a scrolled list.
		p.ButtonList = UIScroll(p.gameObject, "ButtonScroll", "ButtonList");
		p.ContractButtons = new List<Button>();
		// Buttons are added to ContractButtons in the order of the calls below.
		Func<string, string, Button> offer = (name, caption) => { Button b = UIWrapped(p.ButtonList, name, caption); p.ContractButtons.Add(b); return b; };
		p.BtnContractWar = offer("BtnContractWar", "Declare war");
		p.BtnContractAlliance = offer("BtnContractAlliance", "Offer alliance");
		p.BtnInviteToAlliance = offer("BtnInviteToAlliance", "Invite to alliance");
		p.BtnContractTradeEmbargo = offer("BtnContractTradeEmbargo", "Trade embargo");
		p.BtnContractNonAggression = offer("BtnContractNonAggression", "Non-aggression pact");
		p.BtnContractWarning = offer("BtnContractWarning", "Warning");
		p.BtnContractGift = offer("BtnContractGift", "Gift");
		p.BtnContractPeace = offer("BtnContractPeace", "Peace");

		// The selected nation: the flag's grandparent is toggled.
		GameObject selected = UIChild(p.gameObject, "SelectedNation");
		// The flag's grandparent is SelectedNation, through FlagFrame.
		p.SelectedNationFlag = UIAdd<Image>(UIChild(selected, "FlagFrame"), "SelectedNationFlag");
		p.SelectedNationAggro = UIText(selected, "SelectedNationAggro", "");
		p.SelectedNationOurRelation = UIText(selected, "SelectedNationOurRelation", "");
		p.PanelSeparator = UIChild(selected, "PanelSeparator");
		p.PanelAutoAccept = UIChild(selected, "PanelAutoAccept");
		p.ToggleAutoAcceptNAP = UIToggle(p.PanelAutoAccept, "ToggleAutoAcceptNAP", "Accept non-aggression pacts", false);
		UIListen(p.ToggleAutoAcceptNAP, p, "ToggleAutoAcceptNAP_Changed");

		// Contract details: FlagPrefab is the grid's first child; the cancel button's panel is toggled.
		Panel_Contract_Details d = UIChild(p.gameObject, "Panel_Contract_Details", typeof(Panel_Contract_Details)).GetComponent<Panel_Contract_Details>();
		d.Panel_Gen = UIChild(d.gameObject, "Panel_Gen");
		d.Description = UIText(d.Panel_Gen, "Description", "");
		d.NationsGrid = UIAdd<GridLayoutGroup>(d.Panel_Gen, "NationsGrid");
		// FlagPrefab is the grid's first child, so copies of it follow it.
		d.FlagPrefab = UIChild(d.NationsGrid.gameObject, "FlagPrefab", typeof(Image));
		d.ButtonCancel = UIWrapped(d.gameObject, "ButtonCancel", "Cancel contract");
		return Fill(p).gameObject;
	}

	static GameObject BuildPopupEnhancements()
	{
		PopupEnhancements p = UIPopup<PopupEnhancements>("PrefabPopupEnhancements");
		EnhancementEntry e = Prefab("PrefabEnhancementEntry", typeof(RectTransform), typeof(Image), typeof(Outline), typeof(EnhancementEntry)).GetComponent<EnhancementEntry>();
		p.PrefabEnhancementEntry = Fill(e).gameObject;
		p.BtnBuild = UIButton(p.gameObject, "BtnBuild", "Build");
		return Fill(p).gameObject;
	}

	static GameObject BuildPopupSplitCorps()
	{
		PopupSplitCorps p = UIPopup<PopupSplitCorps>("PrefabPopupSplitCorps");
		p.ListCurrentCorps = UIChild(p.gameObject, "ListCurrentCorps");
		p.ListNewCorps = UIChild(p.gameObject, "ListNewCorps");
		DivisionListEntry e = UIChild(p.ListCurrentCorps, "PrefabDivisionEntry", typeof(Image), typeof(DivisionListEntry)).GetComponent<DivisionListEntry>();
		p.PrefabDivisionEntry = Fill(e).gameObject;
		return Fill(p).gameObject;
	}

	static GameObject BuildPopupYesNo()
	{
		PopupYesNo p = UIPopup<PopupYesNo>("PrefabPopupYesNo");
		Fill(p);
		// Fill runs first, so these two buttons are added afterwards and are not assigned to any
		// field.
		UIButton(p.gameObject, "BtnYes", "Yes");
		UIButton(p.gameObject, "BtnNo", "No");
		return p.gameObject;
	}

	static GameObject BuildPopupMarket()
	{
		PopupMarket p = UIPopup<PopupMarket>("PrefabPopupMarket", true);
		// The template is the Grid's first child (Awake hides it; the sort skips index 0).
		p.Grid = UIScroll(p.gameObject, "OfferScroll", "Grid");
		MarketEntry e = UIChild(p.Grid, "PrefabMarketEntry", typeof(Image), typeof(MarketEntry)).GetComponent<MarketEntry>();
		p.PrefabMarketEntry = Fill(e).gameObject;
		// Filters: whose offers (one of three) and which resources.
		ToggleGroup nations = UIAdd<ToggleGroup>(p.gameObject, "NationFilter");
		p.ToggleAll = UIToggle(nations.gameObject, "ToggleAll", "All", true, nations);
		p.ToggleAllied = UIToggle(nations.gameObject, "ToggleAllied", "Allied", false, nations);
		p.ToggleYours = UIToggle(nations.gameObject, "ToggleYours", "Yours", false, nations);
		GameObject resources = UIChild(p.gameObject, "ResourceFilter");
		p.ToggleMetal = UIToggle(resources, "ToggleMetal", "Metal", true);
		p.ToggleOil = UIToggle(resources, "ToggleOil", "Oil", true);
		p.ToggleMaterial = UIToggle(resources, "ToggleMaterial", "Material", true);
		p.ToggleMoney = UIToggle(resources, "ToggleMoney", "Money", true);
		foreach (Toggle t in new[] { p.ToggleAll, p.ToggleAllied, p.ToggleYours, p.ToggleMetal, p.ToggleOil, p.ToggleMaterial, p.ToggleMoney })
			UIListen(t, p, "Toggle_Changed");
		return Fill(p).gameObject;
	}

	static GameObject BuildPopupOfferCreate()
	{
		PopupOfferCreate p = UIPopup<PopupOfferCreate>("PrefabPopupCreateOffer");
		string[] resources = { "Metal", "Oil", "Material", "Money" };
		p.TogglesSell = UIAdd<ToggleGroup>(p.gameObject, "TogglesSell");
		p.TogglesPrice = UIAdd<ToggleGroup>(p.gameObject, "TogglesPrice");
		p.TogglesSellList = new List<Toggle>();
		p.TogglesPriceList = new List<Toggle>();
		for (int i = 0; i < resources.Length; i++)
		{
			p.TogglesSellList.Add(UIToggle(p.TogglesSell.gameObject, "Sell" + resources[i], resources[i], i == 0, p.TogglesSell));
			// Selling defaults to the first resource, Metal, and pricing defaults to the fourth,
			// Money.
			p.TogglesPriceList.Add(UIToggle(p.TogglesPrice.gameObject, "Price" + resources[i], resources[i], i == 3, p.TogglesPrice));
		}
		p.InputAmountToSell = UIAdd<InputField>(p.gameObject, "InputAmountToSell");
		p.InputAmountToSell.text = "0.00";
		// The caption is the child "Text" that UIButton gives every button.
		p.BtnCreateCaption = UIButton(p.gameObject, "BtnCreate").transform.Find("Text").GetComponent<Text>();
		p.ButtonDelete = UIButton(p.gameObject, "ButtonDelete", "Delete");
		return Fill(p).gameObject;
	}

	static GameObject BuildPopupOfferBuy()
	{
		PopupOfferBuy p = UIPopup<PopupOfferBuy>("PrefabPopupBuyOffer");
		Fill(p);
		UIButton(p.gameObject, "BtnBuy", "Buy");
		UIButton(p.gameObject, "BtnBuyAll", "Buy all");
		return p.gameObject;
	}

	static GameObject BuildPopupPeace()
	{
		PopupPeace p = UIPopup<PopupPeace>("PrefabPopupPeace");
		p.BtnSendConditions = UIButton(p.gameObject, "BtnSendConditions", "Peace with conditions");
		UIButton(p.gameObject, "BtnWhitePeace", "White peace");
		UIButton(p.gameObject, "BtnAnnex", "Annex");
		return Fill(p, "BtnWhitePeace", "BtnAnnex").gameObject;
	}

	static GameObject BuildPopupMainmenu()
	{
		PopupMainmenu p = UIPopup<PopupMainmenu>("PrefabPopupMainmenu");
		UIText(p.gameObject, "Title", "Main menu");
		UIButton(p.gameObject, "BtnNewGame", "New game");
		UIButton(p.gameObject, "BtnScenario", "Scenario");
		p.ContinuePanel = UIChild(p.gameObject, "ContinuePanel");
		UIButton(p.ContinuePanel, "BtnContinue", "Continue");
		UIButton(p.gameObject, "BtnExit", "Exit");
		return Fill(p, "BackgroundPanel").gameObject;
	}

	static GameObject BuildPopupNewGame()
	{
		PopupNewGame p = UIPopup<PopupNewGame>("PrefabPopupNewGame", true);
		// Random world: Slider1 = map side (map size^2 provinces), Slider2 = nations per province.
		p.GeneratePanel = UIChild(p.gameObject, "GeneratePanel");
		// With the defaults, a side of 10 gives 100 provinces, and 0.06 per province gives 6
		// nations. Slider1 takes whole numbers only.
		p.Slider1 = UISlider(p.GeneratePanel, "Slider1", 8f, 30f, 10f, true);
		p.TxtSlider1 = UIText(p.GeneratePanel, "TxtSlider1", "");
		p.Slider2 = UISlider(p.GeneratePanel, "Slider2", 0.04f, 0.25f, 0.06f, false);
		p.TxtSlider2 = UIText(p.GeneratePanel, "TxtSlider2", "");
		p.GenerateButtonPanel = UIChild(p.gameObject, "GenerateButtonPanel");
		UIButton(p.GenerateButtonPanel, "BtnGenerate", "Generate");
		// Scenarios: the inactive template inside the list.
		p.ScenarioPanel = UIChild(p.gameObject, "ScenarioPanel");
		GameObject scenario = UIChild(UIScroll(p.ScenarioPanel, "ScenarioScroll", "ScenarioList"), "PrefabScenarioEntry", typeof(Image), typeof(ScenarioEntry));
		ScenarioEntry se = scenario.GetComponent<ScenarioEntry>();
		se.UnselectedColor = UIWhite;
		se.SelectedColor = UIGreen;
		Fill(se);
		// The template is deactivated after Fill, so its children are already created under it.
		scenario.SetActive(false);
		p.PrefabScenarioEntry = scenario;
		// The preview of the map and the nation picked on it.
		p.RenderPanel = UIChild(p.gameObject, "RenderPanel");
		// The preview covers 60% of the screen's width and 80% of its height.
		p.RenderPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width * 0.6f, Screen.height * 0.8f);
		p.CamTexture = new RenderTexture();
		p.InfoPanelPick = UIChild(p.gameObject, "InfoPanelPick");
		UIText(p.InfoPanelPick, "Text", "Pick a nation on the map.");
		p.InfoPanelPicked = UIChild(p.gameObject, "InfoPanelPicked");
		p.InfoPanelPickedImage = UIAdd<Image>(p.InfoPanelPicked, "InfoPanelPickedImage");
		p.PlayButton = UIButton(p.gameObject, "PlayButton", "Play");
		UIButton(p.gameObject, "BtnBack", "Back");
		p.ToggleTutorial = UIToggle(p.gameObject, "ToggleTutorial", "Tutorial", true);
		return Fill(p).gameObject;
	}

	static GameObject BuildPopupLoading(string name)
	{
		return Fill(UIPopup<PopupLoading>(name)).gameObject;
	}

	static GameObject BuildPopupStats()
	{
		PopupStats p = UIPopup<PopupStats>("PrefabPopupStats");
		// The tabs are TabContainer's children (the last is selected first), each with a child "Light".
		p.TabContainer = UIChild(p.gameObject, "TabContainer");
		Func<string, string, Button> tab = (name, caption) => { Button b = UIButton(p.TabContainer, name, caption); UIChild(b.gameObject, "Light"); return b; };
		p.BtnMilitary = tab("BtnMilitary", "Military");
		p.BtnEco = tab("BtnEco", "Eco");
		p.BtnTech = tab("BtnTech", "Tech");
		p.BtnTerritory = tab("BtnTerritory", "Territory");
		p.BtnSummary = tab("BtnSummary", "Summary");
		// The entries go into the ScrollRect's child 0; the inactive template stands in the popup's column,
		// where Show puts the title row at index 1, above the list.
		p.ScrollRectObj = UIScroll(p.gameObject, "ScrollRectObj", "Entries").transform.parent.GetComponent<ScrollRect>();
		GameObject entry = UIChild(p.gameObject, "PrefabStatEntry", typeof(Image), typeof(StatisticEntry));
		entry.SetActive(false);
		StatisticEntry s = entry.GetComponent<StatisticEntry>();
		s.Flag = UIChild(entry, "Flag", typeof(Image), typeof(Outline)).GetComponent<Image>();
		s.PrefabColumn = UIChild(UIChild(entry, "Columns"), "PrefabColumn");
		UIText(s.PrefabColumn, "Text", "");
		Fill(s);
		p.PrefabStatEntry = entry;
		UIButton(p.gameObject, "BtnOk", "OK");
		return Fill(p).gameObject;
	}

	static GameObject BuildPopupCommand()
	{
		PopupCommand p = UIPopup<PopupCommand>("PrefabPopupCommand");
		p.InfoTxt = UIText(p.gameObject, "InfoTxt", "Strategic orders of your army.");
		// The current orders: the template inside the list (Awake hides it).
		p.PanelTable = UIChild(p.gameObject, "PanelTable");
		GameObject order = UIChild(UIScroll(p.PanelTable, "OrderScroll", "OrderList"), "PrefabOrderEntry", typeof(Image), typeof(OrderEntry));
		OrderEntry oe = Fill(order.GetComponent<OrderEntry>());
		// The listener targets the template's own OrderEntry, so each copy calls its own entry.
		UIListen(oe.TglActive, oe, "TglActive_Change");
		p.PrefabOrderEntry = order;
		// A new order: one button per order, each carrying its StrategicOrder.
		p.PanelCreation = UIChild(p.gameObject, "PanelCreation");
		foreach (Type t in new[] { typeof(OrderCentralizeTroops), typeof(OrderProtectBeaches), typeof(OrderProtectBorders), typeof(OrderProtectBordersTo) })
		{
			Button b = UIButton(p.PanelCreation, t.Name);
			// The button carries the order component, and its caption comes from that order's
			// GetName.
			b.transform.Find("Text").GetComponent<Text>().text = ((StrategicOrder)b.gameObject.AddComponent(t)).GetName();
		}
		// Its target nation: the template (child 0: the flag) inside the list.
		p.PanelNationSelect = UIChild(p.gameObject, "PanelNationSelect");
		p.ToggleShowNeighbours = UIToggle(p.PanelNationSelect, "ToggleShowNeighbours", "Only neighbours", false);
		UIListen(p.ToggleShowNeighbours, p, "ToggleShowNeighbours_Changed");
		GameObject nation = UIChild(UIScroll(p.PanelNationSelect, "NationScroll", "NationList"), "PrefabNationEntry", typeof(Image), typeof(NationSelectEntry));
		// The flag is the entry's child 0.
		UIChild(nation, "Flag", typeof(Image));
		p.PrefabNationEntry = nation;
		// Its troops.
		p.PanelArmytype = UIChild(p.gameObject, "PanelArmytype");
		ToggleGroup types = UIAdd<ToggleGroup>(p.PanelArmytype, "Armytypes");
		p.ToggleTypeAll = UIToggle(types.gameObject, "ToggleTypeAll", "All", true, types);
		p.ToggleTypeGuards = UIToggle(types.gameObject, "ToggleTypeGuards", "Border guards", false, types);
		p.ToggleTypeNoGuards = UIToggle(types.gameObject, "ToggleTypeNoGuards", "All except border guards", false, types);
		// The buttons whose panels are toggled.
		p.AddBtn = UIWrapped(p.gameObject, "AddBtn", "Add").gameObject;
		p.RemoveBtn = UIWrapped(p.gameObject, "RemoveBtn", "Remove").gameObject;
		p.BackBtn = UIWrapped(p.gameObject, "BackBtn", "Back").gameObject;
		// CloseBtn stays unset.
		return Fill(p, "CloseBtn").gameObject;
	}

	static GameObject BuildPopupAdvice()
	{
		PopupAdvice p = Fill(UIPopup<PopupAdvice>("PrefabPopupAdvice"));
		// Fill created ToggleHide through UIToggle, which is why a child "Label" exists.
		p.ToggleHide.transform.Find("Label").GetComponent<Text>().text = "Do not show again";
		UIListen(p.ToggleHide, p, "ToggleHide_Changed");
		UIButton(p.gameObject, "BtnOk", "OK");
		return p.gameObject;
	}

	// ----------------------------------------------------------------------------------------------------------
	// The game's panels (children of Can_Game_UI_Code)

	static void BuildGameUI(GameObject ui)
	{
		Can_Game_UI_Code game = ui.GetComponent<Can_Game_UI_Code>();

		// Top centre: the round.
		GameObject top = UIChild(ui, "Panel_TopCenter", typeof(Panel_TopCenter));
		game.PanelRound = UIChild(top, "PanelRound");
		game.Text_Round = UIText(game.PanelRound, "Text_Round", "");
		game.BtnTakeControl = UIButton(ui, "BtnTakeControl", "Take control");
		game.BtnTakeControl.gameObject.SetActive(false);    // shown only in Debug_Mode

		// The nation's resources and its menu button (whose panel is toggled).
		Panel_Nation_Code nation = UIChild(ui, "Panel_Nation_Code", typeof(Panel_Nation_Code)).GetComponent<Panel_Nation_Code>();
		nation.PositiveText = UIGreen;
		nation.NegativeText = UIRed;
		nation.MenuButton = UIWrapped(nation.gameObject, "MenuButton", "Menu");
		// ResourcesRowList stays unset.
		Fill(nation, "ResourcesRowList");

		// The control menu (Awake hides it) with the nation's menus.
		Panel_Controlmenu menu = UIChild(ui, "Panel_Controlmenu", typeof(Panel_Controlmenu)).GetComponent<Panel_Controlmenu>();
		menu.WarnColor = UIRed;
		foreach (string name in new[] { "Industry", "Production", "Research", "Diplomacy", "Trade", "Command", "Stats", "Surr", "Exit" })
			UIButton(menu.gameObject, "Btn" + name, name == "Surr" ? "Surrender" : name == "Exit" ? "Save & quit" : name);
		// These lookups depend on the "Btn" names created above.
		menu.WarnIconIndustry = UIAdd<Image>(menu.transform.Find("BtnIndustry").gameObject, "WarnIconIndustry");
		menu.WarnIconResearch = UIAdd<Image>(menu.transform.Find("BtnResearch").gameObject, "WarnIconResearch");

		// Map modes and the next round.
		Panel_Mapmode_Code modes = UIChild(ui, "Panel_Mapmode_Code", typeof(Panel_Mapmode_Code)).GetComponent<Panel_Mapmode_Code>();
		modes.PoliticMapButton = UIButton(modes.gameObject, "PoliticMapButton", "Political");
		modes.DiplomacyMapButton = UIButton(modes.gameObject, "DiplomacyMapButton", "Diplomacy");
		modes.ResourcesMapButton = UIButton(modes.gameObject, "ResourcesMapButton", "Resources");
		modes.TurnButton = UIButton(modes.gameObject, "TurnButton", "Next round");
		foreach (Button b in new[] { modes.PoliticMapButton, modes.DiplomacyMapButton, modes.ResourcesMapButton })
			b.colors = UIColors();

		// The side menu: province and corps tabs.
		Panel_Sidemenu_Code side = UIChild(ui, "Panel_Sidemenu_Code", typeof(Panel_Sidemenu_Code)).GetComponent<Panel_Sidemenu_Code>();
		side.TabButtonColorNormal = UIWhite;
		side.TabButtonColorBackground = UIGrey;
		side.BtnViewProvince = UIButton(side.gameObject, "BtnViewProvince", "Province");
		side.BtnViewCorps = UIButton(side.gameObject, "BtnViewCorps", "Corps");
		Fill(side);

		Panel_Province_Code province = UIChild(side.gameObject, "Panel_Province_Code", typeof(Panel_Province_Code)).GetComponent<Panel_Province_Code>();
		province.GreenText = UIGreen;
		province.RedText = UIRed;
		// A blank 1×1 sprite, pivoted at its centre.
		province.EmptyFlag = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
		province.BtnBuildStructure = UIWrapped(province.gameObject, "BtnBuildStructure", "Build");
		Fill(province);

		Panel_Corps_Code corps = UIChild(side.gameObject, "Panel_Corps_Code", typeof(Panel_Corps_Code)).GetComponent<Panel_Corps_Code>();
		corps.CorpsListUI = UIScroll(corps.gameObject, "CorpsScroll", "CorpsListUI");
		corps.BtnSplit = UIWrapped(corps.gameObject, "BtnSplit", "Split");
		corps.BtnUnite = UIWrapped(corps.gameObject, "BtnUnite", "Unite");
		corps.BtnSelectAll = UIWrapped(corps.gameObject, "BtnSelectAll", "Select all");
		corps.BtnSuspend = UIWrapped(corps.gameObject, "BtnSuspend", "Suspend");
		// The corps entry (asset): DivPanel's child 0 is the list of division names.
		GameObject ce = Prefab("PrefabCorpsListEntry", typeof(RectTransform), typeof(Image), typeof(LayoutElement), typeof(CorpsListEntry));
		CorpsListEntry c = ce.GetComponent<CorpsListEntry>();
		c.SelectedColor = UIGreen;
		c.UnselectedColor = UIWhite;
		c.MinHeight = 60f;
		c.DivPanel = UIAdd<LayoutElement>(ce, "DivPanel");
		c.DivisionList = UIChild(c.DivPanel.gameObject, "DivisionList", typeof(Image));
		// DivPanel is the LayoutElement set above. The entry's own LayoutElement field stays
		// unset.
		corps.PrefabCorpsListEntry = Fill(c, "LayoutElement").gameObject;

		// Requests: the inactive template inside the list; the flag's panel is toggled.
		Panel_Requests requests = UIChild(ui, "Panel_Requests", typeof(Panel_Requests)).GetComponent<Panel_Requests>();
		requests.Title = UIText(requests.gameObject, "Title", "Requests");
		GameObject request = UIChild(UIChild(requests.gameObject, "List"), "PrefabRequestEntry", typeof(Image), typeof(RequestEntry));
		RequestEntry re = request.GetComponent<RequestEntry>();
		re.Flag = UIAdd<Image>(UIChild(request, "FlagPanel"), "Flag");
		Fill(re);
		// The template is deactivated only after Fill has created its children.
		request.SetActive(false);
		requests.PrefabRequestEntry = request;

		// News: the item (asset) with its flag template two levels down (that panel is hidden without nations).
		Panel_News news = UIChild(ui, "Panel_News", typeof(Panel_News)).GetComponent<Panel_News>();
		news.Caption = UIText(news.gameObject, "Caption", "");
		NewsItem item = Prefab("PrefabNewsItem", typeof(RectTransform), typeof(Image), typeof(EventTrigger), typeof(NewsItem)).GetComponent<NewsItem>();
		item.FlagPrefab = UIChild(UIChain(item.gameObject, "Flags", "FlagList"), "FlagPrefab", typeof(Image));
		// The flag template stays inactive, and copies are made from it.
		item.FlagPrefab.SetActive(false);
		news.PrefabNewsItem = Fill(item).gameObject;

		// ICBMs.
		Panel_ICBMs icbms = UIChild(ui, "Panel_ICBMs", typeof(Panel_ICBMs)).GetComponent<Panel_ICBMs>();
		icbms.OpenBtn = UIButton(icbms.gameObject, "OpenBtn", "ICBMs");
		icbms.PanelButton = UIChild(icbms.gameObject, "PanelButton");
		UIButton(icbms.PanelButton, "BtnRed", "Launch");
		icbms.PanelCloseBtn = UIChild(icbms.gameObject, "PanelCloseBtn");
		UIButton(icbms.PanelCloseBtn, "BtnClose", "Close");
		Fill(icbms);
	}
}

/// <summary>
/// A listener as Unity's inspector stores it on a Slider or Toggle (target, method, argument): copied with the
/// object by Instantiate, references remapped, and registered with AddListener when the object wakes.
/// </summary>
public class InspectorListener : MonoBehaviour
{
	public Component Target;
	public string Method;
	public Component Argument;

	/// <summary>
	/// This runs only on woken objects, so prefabs register nothing, and each instantiated copy
	/// registers its own remapped references.
	/// </summary>
	void Awake()
	{
		// GetMethod finds public methods only, by name.
		MethodInfo m = Target.GetType().GetMethod(Method);
		Action call;
		// A Slider argument needs a handler taking a Slider. Every other case needs a
		// parameterless method.
		if (Argument is Slider)
		{
			Action<Slider> f = (Action<Slider>)m.CreateDelegate(typeof(Action<Slider>), Target);
			call = () => f((Slider)Argument);
		}
		else
			call = (Action)m.CreateDelegate(typeof(Action), Target);
		Slider slider = GetComponent<Slider>();
		if (slider != null)
			slider.onValueChanged.AddListener(v => call());
		Toggle toggle = GetComponent<Toggle>();
		if (toggle != null)
			toggle.onValueChanged.AddListener(on => call());
	}
}
