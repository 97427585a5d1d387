/*
 * Builds the GameUI root as a Make.Root sized to the screen and centred on it, and lets Make.Add
 * create the panels from GameUI's serialized fields. It stretches every CanvasGroup present at
 * that point over its parent, then adds UITransitions with its camera and root. Each panel helper
 * fills the panel's component, moves the parts Make made flat under their owners, and hides
 * whatever starts hidden. It wires controls to methods by name through Make.On and Make.Button,
 * passing indices or names as the static argument. The bottom navigation, status bar and card
 * slots come from the helpers in Parts.
 */
using System;
using LORVIVIOLib;
using LORVIVIOLib.UI.Tooltip;
using SkywardRay.FileBrowser;
using TMPro;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.Example
{
	// The scene's canvas GameUI: a screen-sized RectTransform whose world units are screen pixels, its
	// panels (named after GameUI's fields, as UITransitions expects) and their controls wired as in the inspector.
	public static class Ui
	{
		/// <summary>
		/// Width of one galaxy cell in the planet selection's list; the list's content is this
		/// width times the number of galaxies.
		/// </summary>
		public const float CELL_WIDTH = 1000f;

		public static GameObject Build()
		{
			GameObject root = Make.Root("GameUI");
			RectTransform rect = root.AddComponent<RectTransform>();
			// On a 1920 × 1080 screen the root is 1920 by 1080 and centred at (960, 540), so world
			// point (x, y) falls on pixel (x, y).
			rect.sizeDelta = new Vector2(Screen.width, Screen.height);
			rect.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);

			// CurrentPanel given 0 stays unset. Every other makeable serialized field of GameUI
			// becomes a child named after its field.
			GameUI ui = Make.Add<GameUI>(root, "CurrentPanel", 0);
			ui.TakeOverWidgetSmoothTime = 0.25f;
			ui.UICamera = Make.Go(root.transform, "UICamera", typeof(Camera)).GetComponent<Camera>();
			// Backs the camera off by half the screen height over tan 30°, the distance at which
			// the default 60° vertical field of view spans the full height. For 1080 pixels that
			// is 540 / 0.577 ≈ 935.3, so z ≈ -935.3.
			ui.UICamera.transform.localPosition = new Vector3(0f, 0f, -Screen.height * 0.5f / Mathf.Tan(30f * Mathf.Deg2Rad));
			// Only the CanvasGroups Make has created so far are stretched over their parents;
			// those the helpers add later keep their own size.
			foreach (CanvasGroup panel in root.GetComponentsInChildren<CanvasGroup>(true))
			{
				panel.rectTransform().anchorMin = Vector2.zero;
				panel.rectTransform().anchorMax = Vector2.one;
				panel.rectTransform().sizeDelta = Vector2.zero;
			}

			// Added once the panels exist; the panel helpers below assign its headers and moving
			// elements.
			UITransitions transitions = root.AddComponent<UITransitions>();
			transitions.UICamera = ui.UICamera;
			transitions.UIRoot = Make.Go(root.transform, "UIRoot");

			MainMenu(ui.MainMenuPanel.transform, transitions);
			Settings(ui.SettingsPanel.transform, transitions);
			PlanetSelection(ui.PlanetSelectionPanel.transform, transitions);
			Playing(ui.PlayingPanel.transform);
			Won(ui.LevelSuceededPanel.transform, transitions);
			Lost(ui.LevelFailedPanel.transform, transitions);
			LevelEdit(ui.LevelEditPanel.transform);
			// The pause panel's component is added directly, so only its bottom navigation is
			// built.
			Nav(ui.PausePanel.gameObject.AddComponent<PausePanel>().transform, "Resume", "GiveUp");
			Shop(ui.ShopPanel.transform, transitions);
			ShopPaid(ui.ShopPaidPanel.transform);
			Dialog(ui.DialogPanel.transform);
			// The Intro and DeveloperTransmission components are filled by Make.Add inline and
			// used at once as the target of their only button.
			Make.Button(ui.IntroPanel.transform, "Next", Make.Add<IntroPanel>(ui.IntroPanel.gameObject), "OnNextButton");
			Make.Button(ui.DeveloperTransmissionPanel.transform, "Ok", Make.Add<DeveloperTransmissionPanel>(ui.DeveloperTransmissionPanel.gameObject), "OnOkButton");
			// The signal bars are a separate root, handed to PanelImport as its prefab rather than
			// placed under the panel.
			ui.DeveloperTransmissionPanel.gameObject.AddComponent<PanelImport>().Prefab = SignalBars();
			return root;
		}

		#region Panels

		private static void MainMenu(Transform _panel, UITransitions _transitions)
		{
			_panel.gameObject.AddComponent<MainMenuPanel>();
			_transitions.MainMenuPanelHeader = Moving(_panel, "MainMenuPanelHeader");
			Nav(_panel, "Start", "Settings", "Quit", "Editor");
		}

		private static void Settings(Transform _panel, UITransitions _transitions)
		{
			SettingsPanel settings = Make.Add<SettingsPanel>(_panel.gameObject);
			_transitions.SettingsHeader = Moving(_panel, "SettingsHeader");
			_transitions.SettingsPanel = Moving(_panel, "Settings");
			// The debug panel gathers the three labels and the four cheat and reset buttons.
			Transform debug = settings.DebugPanel.transform;
			Make.Move(debug, settings.CurrencyLabel, settings.StarsLabel, settings.GearLabel);
			Make.Button(debug, "CheatStars", settings, "CheatStars");
			Make.Button(debug, "CheatCurrency", settings, "CheatCurrency");
			Make.Button(debug, "CheatGear", settings, "CheatGear");
			Make.Button(debug, "ResetSaveGame", settings, "ResetSaveGame");
			// Call drops the control's value and invokes the handler with only the static
			// argument, none here. So a handler that takes a parameter receives null.
			Make.On(settings.LeftHandedToggle, settings, "OnChangeLeftHanded");
			Make.On(settings.BestQualityToggle, settings, "OnChangeBestQuality");
			Make.On(settings.MusicVolumeSlider, settings, "OnChangeMusicVolumeSlider");
			Make.On(settings.SfxVolumeSlider, settings, "OnChangeSfxVolumeSlider");
			Nav(_panel, "Back");
		}

		private static void PlanetSelection(Transform _panel, UITransitions _transitions)
		{
			// The counts also size the arrays of the nested GearCardToolTip, giving ten cards with
			// their counts, icons and frames.
			PlanetSelectionPanel selection = Make.Add<PlanetSelectionPanel>(_panel.gameObject, "Cards", 10, "CardCount", 10, "CardIcon", 10, "CardFrame", 10);
			Transform galaxies = selection.GalaxySelection.transform;
			galaxies.rectTransform().anchoredPosition = new Vector2(0f, 800f);
			// The galaxy selection sits 800 units above its anchor, and its object is the scroll
			// list that UITransitions moves.
			_transitions.PlanetSelectionScrollList = galaxies.gameObject.AddComponent<ElementMoveTransition>().gameObject;
			Make.Move(galaxies, selection.GalaxyScrollRect, selection.SystemArrowLeft, selection.SystemArrowRight);

			ScrollRect scroll = selection.GalaxyScrollRect;
			scroll.vertical = false;
			scroll.rectTransform().sizeDelta = new Vector2(CELL_WIDTH, 400f);
			// Scrolling is horizontal only, and the content is a grid of 1000 × 400 cells. Three
			// galaxies give 3000 × 400, and ScrollRectSnap is pointed at that content.
			scroll.content = Make.Go(scroll.transform, "List", typeof(GridLayoutGroup)).GetComponent<RectTransform>();
			scroll.content.GetComponent<GridLayoutGroup>().cellSize = new Vector2(CELL_WIDTH, 400f);
			scroll.content.sizeDelta = new Vector2(CELL_WIDTH * Galaxies(), 400f);
			scroll.gameObject.AddComponent<ScrollRectSnap>().List = scroll.content;

			Make.On(Make.Control<Button>(selection.SystemArrowLeft), selection, "OnScrollLeft");
			Make.On(Make.Control<Button>(selection.SystemArrowRight), selection, "OnScrollRight");
			Make.On(Make.Control<Button>(selection.ShopBar), selection, "OnOpenShop");
			_transitions.ShopBar = selection.ShopBar.gameObject.AddComponent<ElementMoveTransition>().gameObject;
			_transitions.CurrencyCounter = Moving(_panel, "CurrencyCounter");
			Make.Move(_transitions.CurrencyCounter.transform, selection.StarsLabel, selection.CurrencyLabel);

			UIToolTip toolTip = selection.ToolTip;
			Make.Move(toolTip.Panel, toolTip.Text);
			toolTip.Panel.gameObject.SetActive(false);

			// the gear's cards, shown over the gear selection, the shop's rewards and the lose panel
			GearCardToolTip cards = selection.GearCardToolTip;
			// Moving to the panel's parent, the GameUI root, takes the card tool tip out of the
			// planet selection panel. Its CanvasGroup is added after Build's stretching pass, so
			// it keeps its own size.
			cards.transform.SetParent(_panel.parent, false);
			cards.gameObject.AddComponent<CanvasGroup>();
			for (int i = 0; i < cards.Cards.Length; i++)
			{
				Make.Move(cards.Cards[i].transform, cards.CardCount[i], cards.CardIcon[i], cards.CardFrame[i]);
				// Each card becomes a toggle that passes its index to OnChangeSelection; the whole
				// tool tip then starts hidden.
				Make.On(Make.Control<Toggle>(cards.Cards[i].transform), cards, "OnChangeSelection", i.ToString());
			}
			cards.gameObject.SetActive(false);
			Nav(_panel, "Button0", "Button1");
		}

		private static void Playing(Transform _panel)
		{
			// The counts also size the lists of both nested GearPlayingPanels, which the loop
			// below walks.
			PlayingPanel playing = Make.Add<PlayingPanel>(_panel.gameObject, "CardInfoPanels", 3, "AiCards", 3, "PlayCardHandlerList", 3, "CoolDownOverlayList", 3);
			StatusBar(_panel);
			Make.Button(_panel, "Pause", playing, "TogglePause");
			// The cast holds because the panel was made under the RectTransform root and so got a
			// RectTransform.
			_panel.gameObject.AddComponent<TiltUI>().UIRoot = (RectTransform)_panel;
			Make.Move(playing.LeftHanded.transform, playing.GearPanelLeftHanded);
			Make.Move(playing.RightHanded.transform, playing.GearPanelRightHanded);
			foreach (GearPlayingPanel gear in new[] { playing.GearPanelLeftHanded, playing.GearPanelRightHanded })
			{
				for (int i = 0; i < gear.PlayCardHandlerList.Length; i++)
				{
					// Each hand card gets its handlers and CanvasGroup. Its cooldown overlay is
					// moved into it, given an Image and hidden.
					Card(gear.PlayCardHandlerList[i].gameObject);
					Make.Move(gear.PlayCardHandlerList[i].transform, gear.CoolDownOverlayList[i]);
					gear.CoolDownOverlayList[i].gameObject.AddComponent<Image>();
					gear.CoolDownOverlayList[i].gameObject.SetActive(false);
				}
			}
			CardSlots(playing.CardsList);
			foreach (DragHandler card in playing.AiCards)
			{
				Card(card.gameObject);
				card.gameObject.SetActive(false);
			}
			foreach (InfoBar info in playing.CardInfoPanels)
			{
				info.gameObject.AddComponent<CanvasGroup>();
				// Each info bar gets a three-second active time and starts hidden.
				info.ActiveTime = 3f;
				info.gameObject.SetActive(false);
			}
		}

		private static void Won(Transform _panel, UITransitions _transitions)
		{
			Make.Add<WinPanel>(_panel.gameObject, "Stars", 5);
			_transitions.LevelSucceedHeader = Moving(_panel, "LevelSucceedHeader");
			Nav(_panel, "Next");
		}

		private static void Lost(Transform _panel, UITransitions _transitions)
		{
			// The lose panel and the shop give their rewarded-ads component the same zone id.
			_panel.gameObject.AddComponent<RewardedAds>().ZoneId = "rewardedVideo";
			LosePanel lose = Make.Add<LosePanel>(_panel.gameObject, "Stars", 5);
			lose.GearObject.name = "gear";
			// The gear's frame, icon and colour go under the renamed gear object, and the price
			// goes under the recover button.
			Make.Move(lose.GearObject.transform, lose.GearRarityFrame, lose.GearIcon, lose.GearRarityColor);
			Make.Move(lose.RecoverGearButton.transform, lose.RecoverGearPrice);
			Make.On(lose.ShowAd, lose, "OnReclaimGear");
			Make.On(lose.RecoverGearButton, lose, "RecoverGearWithRetron");
			_transitions.LevelFailedHeader = Moving(_panel, "LevelFailedHeader");
			Nav(_panel, "GearSelection", "Retry");
		}

		private static void LevelEdit(Transform _panel)
		{
			LevelEditor editor = Make.Add<LevelEditor>(_panel.gameObject, "ContainerRenderers", 4, "NodeRenderers", 4, "BaseValueSliders", 5);
			StatusBar(_panel);
			Make.Go(_panel, "FileBrowser", typeof(SkywardFileBrowser));

			// the nodes dragged onto the terrain: a neutral city (player 0), the players' cities and a barrier
			for (int i = 0; i <= 5; i++)
			{
				// Six nodes: i = 0 to 4 give Player0 to Player4 and i = 5 gives Barrier. x = -400
				// + 160·i runs from -400 to 400 at height 800, and each node has a collider child
				// of radius 1.5.
				GameObject node = Make.Go(editor.Nodes.transform, i < 5 ? "Player" + i : "Barrier", typeof(Image), typeof(CanvasGroup), typeof(DragHandler));
				node.GetComponent<RectTransform>().anchoredPosition = new Vector2(-400f + i * 160f, 800f);
				Make.Go(node.transform, "Collider", typeof(SphereCollider)).GetComponent<SphereCollider>().radius = 1.5f;
			}
			// The Barrier node is found by the name the loop gave it. The preview's
			// barrier_test_script references the preview's own object.
			GameObject preview = Make.Add<BarrierAnimationController>(Make.Go(editor.Nodes.transform.Find("Barrier"), "Preview")).gameObject;
			preview.AddComponent<barrier_test_script>().barrierReference = preview;

			CardSlots(editor.Cards);
			Make.Move(editor.Cards.transform, editor.BoosterScrollLeft, editor.BoosterScrollRight);
			Make.On(editor.BoosterScrollLeft, editor, "OnBoosterScrollLeft");
			Make.On(editor.BoosterScrollRight, editor, "OnBoosterScrollRight");
			Make.Move(editor.NameInput.transform, editor.InputField, editor.ChangeNameButton, editor.LevelNameLabel);
			Make.Go(editor.ChangeNameButton.transform, "Label", typeof(TextMeshProUGUI));
			// The name input starts hidden; its end-edit event goes to OnNameChanged.
			editor.InputField.gameObject.SetActive(false);
			Make.On(editor.InputField, editor, "OnNameChanged");
			Make.On(editor.ChangeNameButton, editor, "OnChangeName");

			// the node values as factors of the standard node's (4: 100%)
			string[] sliders = { "SliderProduction", "SliderAttack", "SliderSpeed", "SliderStorage", "SliderDefense" };
			for (int i = 0; i < sliders.Length; i++)
			{
				Slider slider = editor.BaseValueSliders[i];
				slider.name = sliders[i];
				// Range 0 to 8 starting at 4, so 8 reads as 200% and 2 as 50%. Each slider passes
				// its own name as the argument, telling OnSliderValueChange which value changed.
				slider.maxValue = 8f;
				slider.value = 4f;
				Make.Go(slider.transform, "Label", typeof(TextMeshProUGUI));
				Make.On(slider, editor, "OnSliderValueChange", sliders[i]);
			}
			Make.Move(editor.BaseDataEdit.transform, editor.BaseValueSliders);
			Make.Move(editor.ChangeTimeSlider.transform, editor.ChangeTimeSliderText);
			Make.Move(editor.StartTimeSlider.transform, editor.StartTimeSliderText);
			Make.Move(editor.ValueSlider.transform, editor.ValueSliderText);
			Make.On(editor.ChangeTimeSlider, editor, "OnSliderValueChange", "SliderChangeTime");
			Make.On(editor.StartTimeSlider, editor, "OnSliderValueChange", "SliderChangeTime");
			Make.On(editor.ValueSlider, editor, "OnSliderValueChange", "SliderVirusCount");

			// All four toggles are set off before any listener is attached to them here.
			editor.DynamicBarrierButton.isOn = editor.ConquerNeutralsButton.isOn = editor.TutorialButton.isOn = editor.TestWithBoosterButton.isOn = false;
			Make.On(editor.DynamicBarrierButton, editor, "OnDynamicBarrier");
			Make.On(editor.ConquerNeutralsButton, editor, "OnConquerNeutralNodes");
			Make.On(editor.TutorialButton, editor, "OnTutorialLevel");
			Make.On(editor.TestWithBoosterButton, editor, "OnTestWithBooster");

			foreach (string method in new[] { "OnDeleteNode", "OnOpenFileRequester", "OnSaveFileRequester", "OnTestLevel", "OnBackToMainMenu",
				"OnChangeTerrain", "OnChangeTerrainRotation", "OnChangeTerrainColor", "OnCardSelectorSelection", "OnBaseDataEdit" })
			{
				// Each button is named after the method it calls.
				Make.Button(_panel, method, editor, method);
			}
		}

		private static void Shop(Transform _panel, UITransitions _transitions)
		{
			_panel.gameObject.AddComponent<RewardedAds>().ZoneId = "rewardedVideo";
			ShopPanel shop = Make.Add<ShopPanel>(_panel.gameObject, "BuyButtons", 3, "Prices", 3, "RetronProgressBars", 4);
			shop.Root.AddComponent<CanvasGroup>();
			_transitions.ShopPanel = shop.Root.AddComponent<ElementMoveTransition>().gameObject;
			shop.WaitingPanel.AddComponent<CanvasGroup>();
			shop.WaitingPanel.SetActive(false);
			// The first buy button passes no argument; the other two pass "1" and "2".
			Make.On(shop.BuyButtons[0], shop, "OnBuyGearWithSoftCurrency");
			Make.On(shop.BuyButtons[1], shop, "OnBuyGearWithHardCurrency", "1");
			Make.On(shop.BuyButtons[2], shop, "OnBuyGearWithHardCurrency", "2");
			Make.On(shop.ShowAd, shop, "OnBuyGearViaAds");
			Nav(_panel, "Back");
		}

		private static void ShopPaid(Transform _panel)
		{
			ShopPanelPaid shop = Make.Add<ShopPanelPaid>(_panel.gameObject, "BuyButtons", 3, "Prices", 3);
			shop.Root.AddComponent<CanvasGroup>();
			for (int i = 0; i < shop.BuyButtons.Length; i++)
			{
				// Each paid buy button passes its index, "0" to "2", to the same handler.
				Make.On(shop.BuyButtons[i], shop, "OnBuyGearWithSoftCurrency", i.ToString());
			}
			Nav(_panel, "Back");
		}

		private static void Dialog(Transform _panel)
		{
			// Both text boxes get their field and name label moved in and start hidden, as do the
			// four commanders.
			DialogPanel dialog = Make.Add<DialogPanel>(_panel.gameObject, "Commanders", 4);
			Make.Move(dialog.TextBoxLeft.transform, dialog.TextFieldLeft, dialog.CommanderNameLeft);
			Make.Move(dialog.TextBoxRight.transform, dialog.TextFieldRight, dialog.CommanderNameRight);
			foreach (GameObject go in new[] { dialog.TextBoxLeft, dialog.TextBoxRight })
			{
				go.AddComponent<CanvasGroup>();
				go.SetActive(false);
			}
			foreach (GameObject commander in dialog.Commanders)
			{
				commander.SetActive(false);
			}
		}

		#endregion

		#region Parts

		private static void StatusBar(Transform _panel)
		{
			// The six text columns go under the complex text, which then goes under StatusBarPanel
			// with the other parts.
			StatusBar bar = Make.Add<StatusBar>(_panel.gameObject, "StatusBarTextColumn", 6);
			bar.StatusBarPanel.gameObject.AddComponent<CanvasGroup>();
			Make.Move(bar.StatusBarComplexText.transform, bar.StatusBarTextColumn);
			Make.Move(bar.BoosterDisplay.transform, bar.BoosterFill, bar.BoosterIcon);
			Make.Move(bar.DebuffDisplay.transform, bar.DebuffFill, bar.DebuffIcon);
			Make.Move(bar.StatusBarPanel, bar.StatusBarIcon, bar.StatusBarHeader, bar.StatusBarText, bar.StatusBarComplexText, bar.DebuffText, bar.BoosterText,
				bar.BoosterDisplay, bar.DebuffDisplay);
		}

		// a card the player drags (a gear card in the hand, or an AI's card shown while used)
		private static void Card(GameObject _card)
		{
			// Make.Add reuses a PlayCardHandler or DragHandler already on the card, as on the
			// hand's and AI's cards, and adds one otherwise. Either way its serialized fields are
			// filled.
			Make.Add<PlayCardHandler>(_card);
			Make.Add<DragHandler>(_card);
			_card.AddComponent<CanvasGroup>();
		}

		// the slots of a list of the editor's cards, laid out as the hand
		private static void CardSlots(GameObject _list)
		{
			// Four slots, Card0 to Card3, each made into a card.
			for (int i = 0; i < 4; i++)
			{
				Card(Make.Go(_list.transform, "Card" + i));
			}
		}

		// the bottom bar whose buttons a panel binds to its actions, in order
		private static void Nav(Transform _panel, params string[] _buttons)
		{
			GameObject go = Make.Go(_panel, "BottomNavigation", typeof(ElementMoveTransition), typeof(CanvasGroup));
			go.tag = "bottomNavigation";
			BottomNavigation navigation = go.AddComponent<BottomNavigation>();
			// One entry per name, with button i at index i and its Image as visual i.
			navigation.ActiveButtons = new Button[_buttons.Length];
			navigation.ButtonVisuals = new Image[_buttons.Length];
			for (int i = 0; i < _buttons.Length; i++)
			{
				GameObject button = Make.Go(go.transform, _buttons[i], typeof(Image), typeof(Button));
				navigation.ActiveButtons[i] = button.GetComponent<Button>();
				navigation.ButtonVisuals[i] = button.GetComponent<Image>();
			}
		}

		// the developer transmission's animated signal, imported into its panel
		private static GameObject SignalBars()
		{
			// A root of its own, given a RectTransform so its three bars become RectTransforms.
			GameObject bars = Make.Root("SignalBars");
			bars.AddComponent<RectTransform>();
			for (int i = 0; i < 3; i++)
			{
				Make.Go(bars.transform, "Bar" + i, typeof(Image), typeof(AnimateBar));
			}
			return bars;
		}

		private static GameObject Moving(Transform _parent, string _name)
		{
			return Make.Go(_parent, _name, typeof(ElementMoveTransition));
		}

		private static int Galaxies()
		{
			// Starts at 1 so the content is never narrower than one cell. Only lines with at least
			// four ';' fields count: fourth fields 1, 3 and 2 give 3, while an empty last line is
			// skipped.
			int galaxies = 1;
			foreach (string line in Resources.Load<TextAsset>("Data/SystemData").text.Split('\n'))
			{
				string[] fields = line.Split(';');
				if (fields.Length > 3)
				{
					galaxies = Math.Max(galaxies, int.Parse(fields[3].Trim()));
				}
			}
			return galaxies;
		}

		#endregion
	}
}
