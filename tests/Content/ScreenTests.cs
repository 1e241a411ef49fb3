using System;
using System.Linq;
using CryingSuns.Exploration;
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.NewGame;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Content
{
	// The content's screens as a player uses them, in the command center's scene, on a run started from the main menu.
	[Collection("Engine")]
	public class ScreenTests : IDisposable
	{
		public void Dispose() => Scenes.Leave();

		[Fact]
		public void TheShopsScreenSellsAtItsConfiguredPriceAndItsButtonRefusesWithoutEnoughScrap()
		{
			Scenes.StartNewRun();
			PlayerState player = GameState.PlayerState;
			NavigationSystem system = GameState.CurrentRunState.CurrentSectorNavigationModel.Graph
				.First(_system => _system.PointsOfInterest.Any(_poi => _poi.hasShop));
			player.ChangeCurrentSystem(system);
			POI poi = system.PointsOfInterest.First(_poi => _poi.hasShop);
			player.ChangeCurrentPOI(poi);
			CommandCenterScene scene = CommandCenterScene.Build();

			scene.Shop.Init(poi.Shop, null);
			string title = Scenes.Find<TMPro.TextMeshProUGUI>(scene.ShopPreview, "Title").text;
			Assert.Equal(i18n.t("cs.navigation.poi.trader.type." + poi.Shop.Type), title);
			Assert.DoesNotContain("MT:", title);
			ShopItemUI fuel = scene.Shop.GetComponentsInChildren<ShopItemUI>().First(_item => _item.ShopItem.type == ShopItemType.Fuel);
			int price = GameConfig.Configuration.ShopConfiguration.FuelCost;
			Assert.Equal(price.ToString(), Scenes.Find<TMPro.TextMeshProUGUI>(fuel, "Price").text);
			player.SetScrap(price + price / 2);
			int fuelBefore = player.Fuel;
			Button button = fuel.GetComponent<Button>();
			Assert.True(button.interactable);

			Scenes.Events.Click(fuel.gameObject);
			Assert.Equal(price / 2, player.Scrap);
			Assert.Equal(fuelBefore + 1, player.Fuel);
			Assert.False(button.interactable);

			Scenes.Events.Click(fuel.gameObject);
			Assert.Equal(price / 2, player.Scrap);
			Assert.Equal(fuelBefore + 1, player.Fuel);
		}
	}
}
