using System.Collections.Generic;
using CryingSuns.Dialogs;
using CryingSuns.Exploration;
using CryingSuns.Fight;
using CryingSuns.Space;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static CryingSuns.Tests.NewGame.Scenes;

namespace CryingSuns.Tests.Content
{
	// The parts of the command center's scene that its content screens read, as the Unity scene holds them (Unity's part):
	// its canvas with the event system and the mouse feedback, the command center's controller and view (left unstarted:
	// nothing of these screens goes through their start), the resources' display, the outcome screen, the shop's screen.
	// The prefabs they instantiate come from the game's data.
	public class CommandCenterScene
	{
		public GameObject Root;
		public ShopUI Shop;
		public ShopPreviewUI ShopPreview;
		public OutcomeResultUI Outcome;
		public GenericButton OutcomeContinue;
		public DialogChoiceController Dialog;
		public TextMeshProUGUI DialogText;
		public RectTransform Choices;
		public CommandCenterView View;
		public CommandCenterController Controller;

		public static CommandCenterScene Build()
		{
			CommandCenterScene scene = new CommandCenterScene();
			GameObject root = scene.Root = new GameObject("CommandCenter");
			root.SetActive(false);
			root.AddComponent<RectTransform>();
			root.AddComponent<Canvas>();
			root.AddComponent<GraphicRaycaster>();
			Ui<EventSystem>("EventSystem", root.transform);

			MouseFeedback mouse = Ui<MouseFeedback>("MouseFeedback", root.transform);
			Engine.SetSerialized(mouse, "additionalText", Ui<TextMeshProUGUI>("Text", mouse.transform));
			Engine.SetSerialized(mouse, "costContainer", Ui<RectTransform>("Cost", mouse.transform).gameObject);

			CommandCenterView view = Ui<CommandCenterView>("CommandCenterView", root.transform);
			view.enabled = false;
			scene.View = view;
			Engine.SetSerialized(view, "resourcesUI", BuildResources(root.transform));
			// The glass between the command center and space, tinted under the outcome screen; its lights and its officers
			// (the 3D part, asleep here: no officer is shown).
			Engine.SetSerialized(view, "glassImage", Ui<RawImage>("Glass", root.transform));
			Engine.SetSerialized(view, "reflexionImage", Ui<RawImage>("Reflexion", root.transform));
			GameObject space = new GameObject("CommandCenter3D");
			space.SetActive(false);
			space.transform.SetParent(root.transform);
			Engine.SetSerialized(view, "lightsController", space.AddComponent<CommandCenterLightsController>());
			AllCharactersController officers = space.AddComponent<AllCharactersController>();
			CommandCenterController controller = Ui<CommandCenterController>("CommandCenterController", root.transform);
			controller.enabled = false;
			scene.Controller = controller;
			Engine.SetSerialized(controller, "commandCenterView", view);
			Engine.SetSerialized(controller, "allCharacterController", officers);
			scene.Outcome = BuildOutcome(root.transform, out scene.OutcomeContinue);
			Engine.SetSerialized(controller, "outcomeResultUI", scene.Outcome);
			scene.Shop = BuildShop(root.transform, out scene.ShopPreview);
			scene.Dialog = scene.BuildDialog(root.transform);
			Engine.SetSerialized(view, "dialogController", scene.Dialog);
			Engine.SetSerialized(controller, "dialogController", scene.Dialog);

			root.SetActive(true);
			return scene;
		}

		private static T Hidden<T>(string _name, Transform _parent) where T : Component
		{
			GameObject hidden = new GameObject(_name);
			hidden.SetActive(false);
			hidden.AddComponent<RectTransform>();
			hidden.transform.SetParent(_parent, false);
			return hidden.AddComponent<T>();
		}

		// The dialog's controller with the narrator's view (the speaker the events' dialogs name) and the choices' holder.
		private DialogChoiceController BuildDialog(Transform _parent)
		{
			RectTransform holder = Ui<RectTransform>("Dialogs", _parent);
			DialogView narrator = Ui<DialogView>("Narrator", holder);
			Engine.SetSerialized(narrator, "key", DialogController.DEFAULT_SPEAKER_KEY);
			DialogText = Ui<TextMeshProUGUI>("Text", narrator.transform);
			Choices = Ui<RectTransform>("Choices", holder);
			Choices.gameObject.AddComponent<VerticalLayoutGroup>();
			DialogChoiceController dialog = holder.gameObject.AddComponent<DialogChoiceController>();
			Engine.SetSerialized(dialog, "views", new List<DialogView>());
			Engine.SetSerialized(dialog, "defaultView", narrator);
			Engine.SetSerialized(dialog, "choiceViewsContainer", Choices);
			return dialog;
		}

		// What the command center does with a dialog's outcome (CommandCenterController.DisplayDialogOutcome): the outcome
		// screen shows it, and once the player acknowledges it the dialog goes on, unless it brought a fight.
		public void ShowDialogOutcomes()
		{
			Dialog.OnOutcomeGenerated += _outcome =>
			{
				UnityEngine.Events.UnityAction<OutcomeResult> acknowledged = null;
				acknowledged = _result =>
				{
					Outcome.OnOutcomeAcknowledged -= acknowledged;
					if (!_result.HasGeneratedFight)
					{
						Dialog.Continue();
					}
				};
				Outcome.OnOutcomeAcknowledged += acknowledged;
				Outcome.Init(_outcome, _outcome.HasGeneratedFight ? OutcomeContext.PrepareToFight : OutcomeContext.EventOutcome);
			};
		}

		private static UIGroupManager BuildResources(Transform _parent)
		{
			UIGroupManager group = Ui<UIGroupManager>("ResourcesUI", _parent);
			ResourcesUI resources = group.gameObject.AddComponent<ResourcesUI>();
			foreach (string resource in new[] { "fuelUI", "scrapUI", "commandosUI" })
			{
				ResourceElementUI element = Ui<ResourceElementUI>(resource, group.transform);
				Engine.SetSerialized(element, "countText", Ui<TextMeshProUGUI>("Count", element.transform));
				Engine.SetSerialized(element, "background", Ui<Image>("Background", element.transform));
				Engine.SetSerialized(element, "icon", Ui<Image>("Icon", element.transform));
				Engine.SetSerialized(resources, resource, element);
			}
			Engine.SetSerialized(resources, "temporaryUIElementsHolder", Ui<RectTransform>("Feedbacks", group.transform));
			return group;
		}

		// The outcome screen: its panel's texts, its summary panels (resources and objects) and its continue button.
		private static OutcomeResultUI BuildOutcome(Transform _parent, out GenericButton _continue)
		{
			OutcomeResultUI outcome = Ui<OutcomeResultUI>("OutcomeResultUI", _parent);
			// What the screen turns off when hidden is its backdrop: its panel is only faded, so that it is filled while hidden.
			Engine.SetSerialized(outcome, "optionalContentHolder", Ui<Image>("Backdrop", outcome.transform).gameObject);
			RectTransform panel = Ui<RectTransform>("Panel", outcome.transform);
			foreach (string text in new[] { "outcomePanelTitle", "outcomeHeaderTitle", "outcomeHeaderContentText" })
			{
				Engine.SetSerialized(outcome, text, Ui<TextMeshProUGUI>(text, panel));
			}
			Engine.SetSerialized(outcome, "panelBackgroundImage", Ui<Image>("Background", panel));
			RectTransform summary = Ui<RectTransform>("Summary", panel);
			Engine.SetSerialized(outcome, "outcomeSummaryPanel", summary);
			Engine.SetSerialized(outcome, "outcomeSummaryPanelBackground", Ui<Image>("SummaryBackground", panel).gameObject);
			OutcomeItemUI resourcePrefab = Resources.Load<OutcomeItemUI>("Prefabs/OutcomeResourceItem");
			OutcomeItemUI objectPrefab = Resources.Load<OutcomeItemUI>("Prefabs/OutcomeObjectItem");
			foreach (string kind in new[] { "positive", "warning", "negative" })
			{
				RectTransform holder = Ui<RectTransform>(kind + "OutcomesHolder", summary);
				Engine.SetSerialized(outcome, kind + "OutcomesHolder", holder);
				OutcomeSummaryPanelUI summaryPanel = Ui<OutcomeSummaryPanelUI>("Panel", holder);
				Engine.SetSerialized(summaryPanel, "resourcesItemsHolder", Ui<RectTransform>("Resources", summaryPanel.transform));
				Engine.SetSerialized(summaryPanel, "objectsItemsHolder", Ui<RectTransform>("Objects", summaryPanel.transform));
				Engine.SetSerialized(summaryPanel, "resourceItemPrefab", resourcePrefab);
				Engine.SetSerialized(summaryPanel, "objectItemPrefab", objectPrefab);
				Engine.SetSerialized(outcome, kind + "OutcomePanel", summaryPanel);
			}
			// the fight's modifiers, listed before a fight
			FightModifierListUI modifiers = Ui<FightModifierListUI>("FightModifiers", panel);
			Engine.SetSerialized(modifiers, "itemHolder", Ui<RectTransform>("Items", modifiers.transform));
			Engine.SetSerialized(modifiers, "fightModifierItemUIPrefab", Resources.Load<FightModifierItemUI>("Prefabs/FightModifierItem"));
			Engine.SetSerialized(outcome, "fightModifierListUI", modifiers);
			_continue = Ui<GenericButton>("ContinueButton", panel);
			_continue.gameObject.AddComponent<Image>();
			_continue.onClick.AddListener(outcome.OnContinueButtonClickedCb);
			return outcome;
		}

		// The shop's screen, hidden until a shop is entered: its preview (title, description, the shop kinds' icons), the
		// buy and sell panels with their item holders, the force-sell panel, and the buttons.
		private static ShopUI BuildShop(Transform _parent, out ShopPreviewUI _preview)
		{
			ShopUI shop = Ui<ShopUI>("ShopUI", _parent);
			shop.gameObject.AddComponent<UIGroupManager>();
			Engine.SetSerialized(shop, "shopItemPrefab", Resources.Load<ShopItemUI>("Prefabs/ShopItem"));
			Engine.SetSerialized(shop, "repairHealShopItemPrefab", Resources.Load<ShopItemUI>("Prefabs/ShopItem"));
			Engine.SetSerialized(shop, "sellShopItemPrefab", Resources.Load<ShopItemUI>("Prefabs/ShopItem"));
			RectTransform container = Ui<RectTransform>("ShopContainer", shop.transform);
			Engine.SetSerialized(shop, "shopContainer", container);

			_preview = Ui<ShopPreviewUI>("Preview", container);
			Engine.SetSerialized(_preview, "shopTitle", Ui<TextMeshProUGUI>("Title", _preview.transform));
			Engine.SetSerialized(_preview, "shopDescription", Ui<TextMeshProUGUI>("Description", _preview.transform));
			foreach (string icon in new[] { "shopArmyIcon", "shopMercenaryIcon", "shopShipyardIcon", "suspiciousWarning" })
			{
				Engine.SetSerialized(_preview, icon, Ui<Image>(icon, _preview.transform).gameObject);
				Engine.SetSerialized(shop, icon, Ui<Image>(icon, container).gameObject);
			}
			Engine.SetSerialized(shop, "shopPreview", _preview);

			CanvasGroup buy = Ui<CanvasGroup>("BuyPanel", container);
			Engine.SetSerialized(shop, "buyElements", new[] { buy });
			CanvasGroup sell = Ui<CanvasGroup>("SellPanel", container);
			Engine.SetSerialized(shop, "sellElements", new[] { sell });
			Transform buyable = Ui<RectTransform>("Buyable", buy.transform);
			Engine.SetSerialized(shop, "buyableHolder", buyable);
			foreach (string holder in new[] { "ressourcesItemHolder", "squadronItemHolder", "weaponsItemHolder", "officerItemHolder",
				"healItemHolder", "auxSystemsItemHolder", "hullItemHolder" })
			{
				Engine.SetSerialized(shop, holder, Ui<RectTransform>(holder, buyable));
			}
			RectTransform repair = Ui<RectTransform>("repairItemHolder", buyable);
			Engine.SetSerialized(shop, "repairItemHolder", repair);
			Engine.SetSerialized(shop, "repairItemHolderList", Ui<RectTransform>("List", repair));
			Engine.SetSerialized(shop, "repairItemHolderEmpty", Ui<RectTransform>("Empty", repair).gameObject);
			Engine.SetSerialized(shop, "healItemHolderEmpty", Ui<RectTransform>("HealEmpty", buyable).gameObject);
			Engine.SetSerialized(shop, "repairCount", Ui<TextMeshProUGUI>("RepairCount", repair));
			Engine.SetSerialized(shop, "healCount", Ui<TextMeshProUGUI>("HealCount", buyable));
			foreach (string holder in new[] { "squadronSellItemHolder", "weaponsSellItemHolder", "officerSellItemHolder", "auxSystemsSellItemHolder" })
			{
				RectTransform sellHolder = Ui<RectTransform>(holder, sell.transform);
				Engine.SetSerialized(shop, holder, sellHolder);
				// Each sell list's title, with its overflow warning.
				Image title = Ui<Image>("Title", sellHolder);
				Ui<RectTransform>("Warning", title.transform);
				Engine.SetSerialized(shop, holder == "auxSystemsSellItemHolder" ? "auxSystemsSellItemHolderBackground" : holder + "TitleBackground", title);
			}

			Toggle buyToggle = Ui<Toggle>("BuyToggle", container);
			buyToggle.onValueChanged.AddListener(shop.OpenBuyingPanel);
			Engine.SetSerialized(shop, "buyButton", buyToggle);
			Toggle sellToggle = Ui<Toggle>("SellToggle", container);
			sellToggle.onValueChanged.AddListener(shop.OpenSellingPanel);
			Engine.SetSerialized(shop, "sellButton", sellToggle);
			CanvasGroup warning = Ui<CanvasGroup>("WarningMessage", container);
			Engine.SetSerialized(shop, "warningMessage", warning);
			Engine.SetSerialized(shop, "warningMessageText", Ui<TextMeshProUGUI>("Text", warning.transform));
			Engine.SetSerialized(shop, "closeShopButton", Ui<GenericButton>("CloseButton", container));
			// The panel describing the hovered item: the units' info panels (hidden) and the resources' plain one.
			UIGroupManager info = Ui<UIGroupManager>("ItemInfo", shop.transform);
			Engine.SetSerialized(shop, "itemInfo", info);
			Engine.SetSerialized(shop, "officerInfoUI", Hidden<OfficerInfoUI>("OfficerInfo", info.transform));
			Engine.SetSerialized(shop, "squadronInfoUI", Hidden<SquadronInfoUI>("SquadronInfo", info.transform));
			Engine.SetSerialized(shop, "weaponInfoUI", Hidden<WeaponInfoUI>("WeaponInfo", info.transform));
			Engine.SetSerialized(shop, "auxiliarySystemInfoUI", Hidden<AuxiliarySystemInfoUI>("AuxiliarySystemInfo", info.transform));
			RectTransform defaultInfo = Ui<RectTransform>("DefaultInfo", info.transform);
			Engine.SetSerialized(shop, "defaultInfoUI", defaultInfo.gameObject);
			Engine.SetSerialized(shop, "defaultInfoUITitle", Ui<TextMeshProUGUI>("Title", defaultInfo));
			Engine.SetSerialized(shop, "defaultInfoUIDescription", Ui<TextMeshProUGUI>("Description", defaultInfo));
			RectTransform forceSell = Ui<RectTransform>("ForceSellPanel", container);
			Engine.SetSerialized(shop, "forceSellPanel", forceSell.gameObject);
			Engine.SetSerialized(shop, "forceSellPanelText", Ui<TextMeshProUGUI>("Text", forceSell));
			return shop;
		}
	}
}
