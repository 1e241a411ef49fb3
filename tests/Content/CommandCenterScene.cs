using CryingSuns.Exploration;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.NewGame;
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
			Set(mouse, "additionalText", Ui<TextMeshProUGUI>("Text", mouse.transform));
			Set(mouse, "costContainer", Ui<RectTransform>("Cost", mouse.transform).gameObject);

			CommandCenterView view = Ui<CommandCenterView>("CommandCenterView", root.transform);
			view.enabled = false;
			Set(view, "resourcesUI", BuildResources(root.transform));
			CommandCenterController controller = Ui<CommandCenterController>("CommandCenterController", root.transform);
			controller.enabled = false;
			Set(controller, "commandCenterView", view);
			scene.Outcome = BuildOutcome(root.transform, out scene.OutcomeContinue);
			Set(controller, "outcomeResultUI", scene.Outcome);
			scene.Shop = BuildShop(root.transform, out scene.ShopPreview);

			root.SetActive(true);
			return scene;
		}

		private static UIGroupManager BuildResources(Transform _parent)
		{
			UIGroupManager group = Ui<UIGroupManager>("ResourcesUI", _parent);
			ResourcesUI resources = group.gameObject.AddComponent<ResourcesUI>();
			foreach (string resource in new[] { "fuelUI", "scrapUI", "commandosUI" })
			{
				ResourceElementUI element = Ui<ResourceElementUI>(resource, group.transform);
				Set(element, "countText", Ui<TextMeshProUGUI>("Count", element.transform));
				Set(element, "background", Ui<Image>("Background", element.transform));
				Set(element, "icon", Ui<Image>("Icon", element.transform));
				Set(resources, resource, element);
			}
			Set(resources, "temporaryUIElementsHolder", Ui<RectTransform>("Feedbacks", group.transform));
			return group;
		}

		// The outcome screen: its panel's texts, its summary panels (resources and objects) and its continue button.
		private static OutcomeResultUI BuildOutcome(Transform _parent, out GenericButton _continue)
		{
			OutcomeResultUI outcome = Ui<OutcomeResultUI>("OutcomeResultUI", _parent);
			RectTransform panel = Ui<RectTransform>("Panel", outcome.transform);
			foreach (string text in new[] { "outcomePanelTitle", "outcomeHeaderTitle", "outcomeHeaderContentText" })
			{
				Set(outcome, text, Ui<TextMeshProUGUI>(text, panel));
			}
			Set(outcome, "panelBackgroundImage", Ui<Image>("Background", panel));
			RectTransform summary = Ui<RectTransform>("Summary", panel);
			Set(outcome, "outcomeSummaryPanel", summary);
			Set(outcome, "outcomeSummaryPanelBackground", Ui<Image>("SummaryBackground", panel).gameObject);
			OutcomeItemUI resourcePrefab = Resources.Load<OutcomeItemUI>("Prefabs/OutcomeResourceItem");
			OutcomeItemUI objectPrefab = Resources.Load<OutcomeItemUI>("Prefabs/OutcomeObjectItem");
			foreach (string kind in new[] { "positive", "warning", "negative" })
			{
				RectTransform holder = Ui<RectTransform>(kind + "OutcomesHolder", summary);
				Set(outcome, kind + "OutcomesHolder", holder);
				OutcomeSummaryPanelUI summaryPanel = Ui<OutcomeSummaryPanelUI>("Panel", holder);
				Set(summaryPanel, "resourcesItemsHolder", Ui<RectTransform>("Resources", summaryPanel.transform));
				Set(summaryPanel, "objectsItemsHolder", Ui<RectTransform>("Objects", summaryPanel.transform));
				Set(summaryPanel, "resourceItemPrefab", resourcePrefab);
				Set(summaryPanel, "objectItemPrefab", objectPrefab);
				Set(outcome, kind + "OutcomePanel", summaryPanel);
			}
			Set(outcome, "fightModifierListUI", Ui<FightModifierListUI>("FightModifiers", panel));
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
			Set(shop, "shopItemPrefab", Resources.Load<ShopItemUI>("Prefabs/ShopItem"));
			Set(shop, "repairHealShopItemPrefab", Resources.Load<ShopItemUI>("Prefabs/ShopItem"));
			Set(shop, "sellShopItemPrefab", Resources.Load<ShopItemUI>("Prefabs/ShopItem"));
			RectTransform container = Ui<RectTransform>("ShopContainer", shop.transform);
			Set(shop, "shopContainer", container);

			_preview = Ui<ShopPreviewUI>("Preview", container);
			Set(_preview, "shopTitle", Ui<TextMeshProUGUI>("Title", _preview.transform));
			Set(_preview, "shopDescription", Ui<TextMeshProUGUI>("Description", _preview.transform));
			foreach (string icon in new[] { "shopArmyIcon", "shopMercenaryIcon", "shopShipyardIcon", "suspiciousWarning" })
			{
				Set(_preview, icon, Ui<Image>(icon, _preview.transform).gameObject);
				Set(shop, icon, Ui<Image>(icon, container).gameObject);
			}
			Set(shop, "shopPreview", _preview);

			CanvasGroup buy = Ui<CanvasGroup>("BuyPanel", container);
			Set(shop, "buyElements", new[] { buy });
			CanvasGroup sell = Ui<CanvasGroup>("SellPanel", container);
			Set(shop, "sellElements", new[] { sell });
			Transform buyable = Ui<RectTransform>("Buyable", buy.transform);
			Set(shop, "buyableHolder", buyable);
			foreach (string holder in new[] { "ressourcesItemHolder", "squadronItemHolder", "weaponsItemHolder", "officerItemHolder",
				"healItemHolder", "auxSystemsItemHolder", "hullItemHolder" })
			{
				Set(shop, holder, Ui<RectTransform>(holder, buyable));
			}
			RectTransform repair = Ui<RectTransform>("repairItemHolder", buyable);
			Set(shop, "repairItemHolder", repair);
			Set(shop, "repairItemHolderList", Ui<RectTransform>("List", repair));
			Set(shop, "repairItemHolderEmpty", Ui<RectTransform>("Empty", repair).gameObject);
			Set(shop, "healItemHolderEmpty", Ui<RectTransform>("HealEmpty", buyable).gameObject);
			Set(shop, "repairCount", Ui<TextMeshProUGUI>("RepairCount", repair));
			Set(shop, "healCount", Ui<TextMeshProUGUI>("HealCount", buyable));
			foreach (string holder in new[] { "squadronSellItemHolder", "weaponsSellItemHolder", "officerSellItemHolder", "auxSystemsSellItemHolder" })
			{
				RectTransform sellHolder = Ui<RectTransform>(holder, sell.transform);
				Set(shop, holder, sellHolder);
				// Each sell list's title, with its overflow warning.
				Image title = Ui<Image>("Title", sellHolder);
				Ui<RectTransform>("Warning", title.transform);
				Set(shop, holder == "auxSystemsSellItemHolder" ? "auxSystemsSellItemHolderBackground" : holder + "TitleBackground", title);
			}

			Toggle buyToggle = Ui<Toggle>("BuyToggle", container);
			buyToggle.onValueChanged.AddListener(shop.OpenBuyingPanel);
			Set(shop, "buyButton", buyToggle);
			Toggle sellToggle = Ui<Toggle>("SellToggle", container);
			sellToggle.onValueChanged.AddListener(shop.OpenSellingPanel);
			Set(shop, "sellButton", sellToggle);
			CanvasGroup warning = Ui<CanvasGroup>("WarningMessage", container);
			Set(shop, "warningMessage", warning);
			Set(shop, "warningMessageText", Ui<TextMeshProUGUI>("Text", warning.transform));
			Set(shop, "closeShopButton", Ui<GenericButton>("CloseButton", container));
			RectTransform forceSell = Ui<RectTransform>("ForceSellPanel", container);
			Set(shop, "forceSellPanel", forceSell.gameObject);
			Set(shop, "forceSellPanelText", Ui<TextMeshProUGUI>("Text", forceSell));
			return shop;
		}
	}
}
