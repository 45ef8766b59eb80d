// The shop's scene data: coin packs sold through the store, the shop's tabs and its get-coins pack,
// the shopkeeper's comments, and the shop's dialogs with their buttons in them.
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		private static ItemSet NewCoinPacks()
		{
			Item_CoinPack small = NewItem<Item_CoinPack>("coins_small", 0);
			// Each pack's productId equals its item name. The packs cost 0 coins and give 1000 and
			// 5000.
			small.productId = "coins_small";
			small.coinCount = 1000;
			Item_CoinPack large = NewItem<Item_CoinPack>("coins_large", 0);
			large.productId = "coins_large";
			large.coinCount = 5000;
			return NewItemSet("coins", false, small, large);
		}

		private static void BuildShop(GUIScreenManager manager)
		{
			GUIScreen_HubShop shop = Screen<GUIScreen_HubShop>(manager);
			// itemSetNames must match the set names given in BuildData. Between them the three
			// tabs cover all seven sets.
			shop.tabs = new GUIScreen_HubShop.Tab[]
			{
				new GUIScreen_HubShop.Tab { iconName = "icon_tab_gear", itemSetNames = new string[] { "equipment", "costume", "avatar" } },
				new GUIScreen_HubShop.Tab { iconName = "icon_tab_boosters", itemSetNames = new string[] { "booster", "challenge_star" }, showOffers = true },
				new GUIScreen_HubShop.Tab { iconName = "icon_tab_coins", itemSetNames = new string[] { "coins", "collection" }, hasProducts = true, showOffers = true },
			};
			// Needs BuildData first. A missing item gives null here, and an item of another type
			// throws InvalidCastException.
			shop.getCoinsBuyCoinPack = (Item_CoinPack)FindData("coins", "coins_small");
			shop.commentBag = new CommentMessageBag { messages = new CommentMessage[] { new CommentMessage { term = "SHOP_COMMENT_1" }, new CommentMessage { term = "SHOP_COMMENT_2" } } };

			shop.itemPedestal = Add<GUIShopItemPedestal>("itemPedestal", shop.gameObject);
			Sound iceHit = ScriptableObject.CreateInstance<Sound>();
			iceHit.name = "ice_hit";
			// The pedestal gets a single Sound instance, named "ice_hit".
			shop.itemPedestal.iceHitSounds = new Sound[] { iceHit };

			// Each dialog's buttons and labels are children of its transition.
			shop.getCoinsTransition = Dialog(shop, "getCoinsTransition");
			shop.getCoinsBuyButton = Add<GUIButton>("getCoinsBuyButton", shop.getCoinsTransition.gameObject);
			shop.getCoinsEarnButton = Add<GUIButton>("getCoinsEarnButton", shop.getCoinsTransition.gameObject);
			shop.getCoinsCancelButton = Add<GUIButton>("getCoinsCancelButton", shop.getCoinsTransition.gameObject);
			shop.collectionBuyPartialConfirmTransition = Dialog(shop, "collectionBuyPartialConfirmTransition");
			shop.collectionBuyConfirmButton = Add<GUIButton>("collectionBuyConfirmButton", shop.collectionBuyPartialConfirmTransition.gameObject);
			shop.collectionBuyCancelButton = Add<GUIButton>("collectionBuyCancelButton", shop.collectionBuyPartialConfirmTransition.gameObject);
			shop.errorTransition = Dialog(shop, "errorTransition");
			shop.errorLabel = Add<UILabel>("errorLabel", shop.errorTransition.gameObject);
			shop.errorCloseButton = Add<GUIButton>("errorCloseButton", shop.errorTransition.gameObject);
		}

		// A panel the screen shows itself, hidden until then.
		private static GUITransition Dialog(GUIScreen screen, string name)
		{
			GUITransition transition = Add<GUITransition>(name, screen.gameObject);
			// Unlike HiddenTransition, this leaves the object active.
			transition.autoShow = false;
			return transition;
		}
	}
}
