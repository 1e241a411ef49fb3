/*
 * Checks the shop's prices, buying and reselling, first on the shop's model through
 * ShopItem.TryBuy and Sell, then through the whole command center scene with clicks. VisitAShop
 * places the player at a shop in the run's sector, optionally forcing the system's alert level,
 * and each test reads its expected prices from GameConfig's ShopConfiguration. Dispose destroys
 * the current command center scene's root if there is one and leaves both CommandCenterScene and
 * Scenes, so every test begins from a new run.
 */
using System;
using System.Linq;
using CryingSuns.Exploration;
using CryingSuns.Fight;
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.NewGame;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using CryingSuns.UITools;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Content
{
	/// <summary>
	/// Shares the "Engine" collection, so these tests never run alongside the other engine tests.
	/// </summary>
	[Collection("Engine")]
	public class ShopTests : IDisposable
	{
		// The command center's scene goes with the run.
		public void Dispose()
		{
			if (CommandCenterScene.Current != null)
			{
				UnityEngine.Object.DestroyImmediate(CommandCenterScene.Current.Root);
			}
			// CommandCenterScene.Leave runs even when no scene was current, before Scenes.Leave.
			CommandCenterScene.Leave();
			Scenes.Leave();
		}

		// The player goes to the sector's first shop that holds an item of that type.
		private static Shop VisitAShop(NavigationAlertLevel _alert = NavigationAlertLevel.Neutral, ShopItemType _holding = ShopItemType.Fuel)
		{
			// The same predicate picks the system and then the point, so the point found is the
			// one that made the system match.
			Func<POI, bool> holds = _poi => _poi.hasShop && _poi.Shop.ShopItems.Any(_item => _item.type == _holding);
			NavigationSystem system = GameState.CurrentRunState.CurrentSectorNavigationModel.Graph
				.First(_system => _system.PointsOfInterest.Any(holds));
			// The alert level is forced before the player arrives; the suspicious-shop test relies
			// on it for the raised prices.
			system.ForceAlertLevel(_alert);
			GameState.PlayerState.ChangeCurrentSystem(system);
			POI poi = system.PointsOfInterest.First(holds);
			GameState.PlayerState.ChangeCurrentPOI(poi);
			return poi.Shop;
		}

		[Fact]
		public void TheShopSellsAndBuysAtItsConfiguredPricesAndRefusesWithoutEnoughScrap()
		{
			Scenes.StartNewRun();
			PlayerState player = GameState.PlayerState;
			ShopConfiguration prices = GameConfig.Configuration.ShopConfiguration;
			Shop shop = VisitAShop();
			ShopItem fuel = shop.ShopItems.First(_item => _item.type == ShopItemType.Fuel);
			// With a fuel cost of 10, scrap is 15: TryBuy succeeds once and leaves 5, so the
			// second TryBuy fails.
			player.SetScrap(prices.FuelCost + prices.FuelCost / 2);
			int fuelBefore = player.Fuel, stock = fuel.stock;

			// The fuel's button is labelled with the resource's name.
			Assert.Equal(i18n.t("cs.resources.fuel.name"), fuel.ShopButtonLabel);
			Assert.Equal(prices.FuelCost, fuel.Price);
			Assert.True(fuel.TryBuy());
			Assert.Equal(prices.FuelCost / 2, player.Scrap);
			Assert.Equal(fuelBefore + 1, player.Fuel);
			Assert.False(fuel.TryBuy());
			// Stock drops by exactly one, so the refused second purchase took nothing from it.
			Assert.Equal(stock - 1, fuel.stock);
			Assert.Equal(fuelBefore + 1, player.Fuel);

			// The reselling list is refreshed first so ResalableShopItems holds the player's
			// current officers.
			shop.RefreshResellingList();
			ShopItem officer = shop.ResalableShopItems.OfType<ShopItem>().First(_item => _item.type == ShopItemType.Officer);
			int officers = player.Battleship.Officers.Count, scrap = player.Scrap;
			officer.Sell();
			Assert.Equal(officers - 1, player.Battleship.Officers.Count);
			// Resale gives floor(officer price × ResaleFactor); for example, a price of 30 and a
			// factor of 0.5 add 15 scrap.
			Assert.Equal(scrap + Mathf.FloorToInt(prices.GetOfficerPrice((OfficerDefinition)officer.Definition) * prices.ResaleFactor), player.Scrap);
		}

		[Fact]
		public void AShopOfASuspiciousSystemSellsDearerAndBuysCheaper()
		{
			Scenes.StartNewRun();
			ShopConfiguration prices = GameConfig.Configuration.ShopConfiguration;
			Shop shop = VisitAShop(NavigationAlertLevel.Suspicious);
			shop.RefreshResellingList();
			ShopItem officer = shop.ResalableShopItems.OfType<ShopItem>().First(_item => _item.type == ShopItemType.Officer);

			// The buy price is floor(FuelCost × ExpensiveShopBuyFactor); for example, a cost of 10
			// and a factor of 1.5 give 15.
			Assert.Equal(Mathf.FloorToInt(prices.FuelCost * prices.ExpensiveShopBuyFactor), shop.ShopItems.First(_item => _item.type == ShopItemType.Fuel).Price);
			// The resale price is likewise the base resale price scaled by
			// ExpensiveShopResaleFactor and floored.
			Assert.Equal(Mathf.FloorToInt(prices.GetResalableItemPrice(officer) * prices.ExpensiveShopResaleFactor), officer.ResalePrice);
		}

		// A player past chapter 1 (the star map's button free) at a shop, over the command center's whole scene: the star map's button
		// leads to the shop's point in the system view, whose shop panel's button opens the shop's screen; its close button closes it.
		[Fact]
		public void AShopsScreenOpensSellsASquadronDrawnThroughItsFilterAndAnotherHealsAWoundedOfficerAtTheirPricesAndCloses()
		{
			CommandCenterScene scene = CommandCenterScene.StartRun(2, 3);
			PlayerState player = GameState.PlayerState;
			ShopConfiguration prices = GameConfig.Configuration.ShopConfiguration;
			UIGroupManager screen = scene.Shop.GetComponent<UIGroupManager>();
			// The shop panel's button is found once and reused for both visits.
			GenericButton open = Scenes.Find<GenericButton>(scene.SystemView, "ShopButton");
			VisitAShop(_holding: ShopItemType.Squadron);
			// Opening the star map and playing the event leaves the system view at the shop's
			// point, where the panel's button works.
			Assert.True(Scenes.Events.Click(scene.StarMapToggle.gameObject));
			Assert.True(scene.PlayEvent());
			Assert.True(Scenes.Events.Click(open.gameObject));
			Assert.True(Scenes.RunUntil(() => screen.State == UIGroupManagerState.shown));
			ShopItemUI squadron = scene.Shop.GetComponentsInChildren<ShopItemUI>().First(_item => _item.ShopItem.type == ShopItemType.Squadron);
			SquadronDefinition drawn = (SquadronDefinition)squadron.ShopItem.Definition;
			Assert.Contains(drawn, GameConfig.GetDatabase<SquadronDatabase>(DatabaseType.Squadrons));
			// Scrap equal to the drawn squadron's price means a successful purchase leaves exactly
			// 0.
			player.SetScrap(prices.GetSquadronPrice(drawn));
			int squadrons = player.Battleship.Squadrons.Count;

			Scenes.Events.Click(squadron.gameObject);
			Assert.Equal(0, player.Scrap);
			Assert.Equal(squadrons + 1, player.Battleship.Squadrons.Count);
			// The newly added squadron is the last in the list and must match the one the shop
			// drew.
			Assert.Equal(drawn.Id, player.Battleship.Squadrons.Last().GetDefinition().Id);
			Assert.True(Scenes.Events.Click(Scenes.Find<GenericButton>(scene.Shop, "CloseButton").gameObject));
			Assert.True(Scenes.RunUntil(() => screen.State == UIGroupManagerState.hidden));

			// An officer hurt in a fight is healed at the shop that offers it, one button for each hurt officer.
			OfficerState hurt = player.Battleship.Officers[0];
			// Exactly one officer is hurt, so Single below finds one heal button; it throws if
			// there are none or several.
			hurt.Hurt();
			VisitAShop(_holding: ShopItemType.OfficerHeal);
			Assert.True(Scenes.Events.Click(open.gameObject));
			Assert.True(Scenes.RunUntil(() => screen.State == UIGroupManagerState.shown));
			ShopItemUI heal = Scenes.Find<RectTransform>(scene.Shop, "healItemHolder").GetComponentsInChildren<ShopItemUI>().Single();
			// One scrap above the heal cost leaves exactly 1 after healing.
			player.SetScrap(prices.OfficerHealCost + 1);

			Scenes.Events.Click(heal.gameObject);
			Assert.False(hurt.Damaged);
			Assert.Equal(1, player.Scrap);
		}
	}
}
