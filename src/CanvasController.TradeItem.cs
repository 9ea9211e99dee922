/*
 * Adds a "TradeItem" entry to two existing UI panels by cloning a sibling entry from the scene
 * hierarchy and rewriting its sprite, texts and button handler. SetupItemMenuTradeItem works on
 * the item menu: it grows the layout and shifts nearby controls to make room for the new row.
 * SetupMarketTradeItem works on the market list: it prices the entry in pearls and sends purchases
 * to the network controller. Both methods first look for an existing child named "TradeItem", so a
 * repeated call reconfigures that child instead of cloning again, though resizing only happens
 * when a new row is made. Small serializable data classes follow.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Networking;
using UnityEngine.UI;

public partial class CanvasController : MonoBehaviour {
    /// <summary>
    /// Static, so the flag is shared by every CanvasController instance.
    /// </summary>
    public static bool VisualEffectsEnabled = true;

	/// <summary>
	/// Quietly returns without changes if the menu or its "Layout" child is missing, or if no
	/// template row can be found.
	/// </summary>
	public void SetupItemMenuTradeItem() {
		if (ItemMenuGO == null) return;

		Transform layout = ItemMenuGO.transform.Find("Layout");
		if (layout == null) return;

		// Resources.Load is tried first; LoadSpriteSafe is the fallback when that returns null.
		Sprite tradeSprite = Resources.Load<Sprite>("UI/TradeItem");
		if (tradeSprite == null)
			tradeSprite = PirateMapArena.LoadSpriteSafe("UI/TradeItem", "TradeItem");

		Transform existing = layout.Find("TradeItem");
		GameObject tradeRow = existing != null ? existing.gameObject : null;

		// Resizing and shifting run only on creation, so calling this again does not keep growing
		// the menu.
		if (tradeRow == null) {
			Transform template = layout.Find("PirateTicket");
			if (template == null) template = layout.Find("SpeedStone");
			if (template == null) template = layout.Find("Gunpowder");
			if (template == null) return;

			tradeRow = Instantiate(template.gameObject, layout);
			tradeRow.name = "TradeItem";

			RectTransform rowRect = tradeRow.GetComponent<RectTransform>();
			RectTransform templateRect = template.GetComponent<RectTransform>();
			if (rowRect != null && templateRect != null)
				rowRect.anchoredPosition = new Vector2(templateRect.anchoredPosition.x, templateRect.anchoredPosition.y - 17.9766f);

			RectTransform layoutRect = layout.GetComponent<RectTransform>();
			if (layoutRect != null)
				layoutRect.sizeDelta = new Vector2(layoutRect.sizeDelta.x, layoutRect.sizeDelta.y + 18f);

			RectTransform menuRect = ItemMenuGO.GetComponent<RectTransform>();
			if (menuRect != null) {
				menuRect.sizeDelta = new Vector2(menuRect.sizeDelta.x, menuRect.sizeDelta.y + 18f);
				// Moves the menu up by half of the 18 units of height it just gained.
				menuRect.anchoredPosition = new Vector2(menuRect.anchoredPosition.x, menuRect.anchoredPosition.y + 9f);
			}

			// These controls move up by the same 9 units as the menu.
			foreach (string childName in new string[] { "CloseLock", "Move", "Reset" }) {
				Transform child = ItemMenuGO.transform.Find(childName);
				if (child == null) continue;
				RectTransform childRect = child.GetComponent<RectTransform>();
				if (childRect != null)
					childRect.anchoredPosition = new Vector2(childRect.anchoredPosition.x, childRect.anchoredPosition.y + 9f);
			}
		}

		// A clone's slot keeps the template's name, so the template names are tried next and the
		// second child is the last fallback.
		Transform slot = tradeRow.transform.Find("TradeItem");
		if (slot == null) slot = tradeRow.transform.Find("PirateTicket");
		if (slot == null) slot = tradeRow.transform.Find("SpeedStone");
		if (slot == null && tradeRow.transform.childCount > 1) slot = tradeRow.transform.GetChild(1);

		if (slot != null) {
			slot.gameObject.name = "TradeItem";

			Image slotImage = slot.GetComponent<Image>();
			if (slotImage != null && tradeSprite != null) {
				slotImage.sprite = tradeSprite;
				slotImage.color = Color.white;
			}

			ItemName itemName = slot.GetComponent<ItemName>();
			if (itemName != null) {
				itemName.Name = "TradeItem";
				itemName.HasTimerItem = false;
				// The Contains check keeps repeated setup calls from adding the slot twice.
				if (SlotButtons != null && !SlotButtons.Contains(itemName))
					SlotButtons.Add(itemName);
			}

			Button slotButton = slot.GetComponent<Button>();
			if (slotButton != null) {
				// A fresh event drops every listener copied from the template, so only UITradeItem
				// runs on click.
				slotButton.onClick = new Button.ButtonClickedEvent();
				slotButton.onClick.AddListener(UITradeItem);
			}

			Transform iconChild = slot.Find("Image");
			if (iconChild != null) {
				Image icon = iconChild.GetComponent<Image>();
				if (icon != null) icon.sprite = null;
				// The slot's inner image is cleared and hidden, leaving the slot's own sprite
				// visible.
				iconChild.gameObject.SetActive(false);
			}

			Transform timeChild = slot.Find("Time");
			if (timeChild != null) {
				TextMeshProUGUI timeTMP = timeChild.GetComponent<TextMeshProUGUI>();
				if (timeTMP != null) timeTMP.text = "";
			}

			Transform countChild = slot.Find("HarpoonCount");
			if (countChild != null) {
				// Kept in a field so the count can be updated later; if "HarpoonCount" is missing,
				// the field keeps its previous value.
				TradeItemCountTMP = countChild.GetComponent<TextMeshProUGUI>();
				ConfigureCountTMP(TradeItemCountTMP);
			}
		}

		Transform nameChild = tradeRow.transform.Find("HarpoonName");
		if (nameChild != null) {
			// Localization components are removed before the text is written directly from
			// TradeLocalizer.
			StripLocalizationComponents(nameChild.gameObject);
			TextMeshProUGUI nameTMP = nameChild.GetComponent<TextMeshProUGUI>();
			if (nameTMP != null)
				nameTMP.text = LeagueOfSea.Trade.TradeLocalizer.Get("item.TradeItem", System.Array.Empty<object>());
		}

		if (TradeItemCountTMP != null && DatabaseController != null)
			TradeItemCountTMP.text = DatabaseController.TradeItem.ToString();
	}

	public void SetupMarketTradeItem() {
		if (MarketGO == null) return;

		Transform content = null;
		// Passing true includes inactive objects; the first layout group named "Content" wins.
		foreach (VerticalLayoutGroup group in MarketGO.GetComponentsInChildren<VerticalLayoutGroup>(true)) {
			if (group.gameObject.name == "Content") {
				content = group.transform;
				break;
			}
		}
		if (content == null) return;

		int pearlPrice = 10000;

		Sprite tradeSprite = Resources.Load<Sprite>("UI/TradeItem");
		if (tradeSprite == null)
			tradeSprite = PirateMapArena.LoadSpriteSafe("UI/TradeItem", "TradeItem");

		Transform existing = content.Find("TradeItem");
		GameObject entry = existing != null ? existing.gameObject : null;

		if (entry == null) {
			Transform template = content.Find("PirateTicket");
			if (template == null) template = content.Find("SpeedStone");
			if (template == null) template = content.Find("Rocket");
			// If no named template is found, the first entry in the list is cloned.
			if (template == null && content.childCount > 0) template = content.GetChild(0);
			if (template == null) return;

			entry = Instantiate(template.gameObject, content);
			entry.name = "TradeItem";
		}

		ItemInfo info = entry.GetComponentInChildren<ItemInfo>(true);
		if (info != null) {
			info.Name = "TradeItem";
			info.UIName = LeagueOfSea.Trade.TradeLocalizer.Get("item.TradeItem", System.Array.Empty<object>());
			// The entry costs only pearls, with no gold price.
			info.Gold = 0;
			info.Pearl = pearlPrice;
			info.LocalizeReferenceOBJ = null;
			if (info.PaymentAmountINP != null)
				info.PaymentAmountINP.text = "";
		}

		Transform imageChild = entry.transform.Find("ItemImage");
		if (imageChild != null && tradeSprite != null) {
			Image itemImage = imageChild.GetComponent<Image>();
			if (itemImage != null) {
				itemImage.sprite = tradeSprite;
				itemImage.color = Color.white;
			}
		}

		Transform nameChild = entry.transform.Find("ItemName");
		if (nameChild != null) {
			StripLocalizationComponents(nameChild.gameObject);
			TextMeshProUGUI nameTMP = nameChild.GetComponent<TextMeshProUGUI>();
			if (nameTMP != null)
				nameTMP.text = LeagueOfSea.Trade.TradeLocalizer.Get("item.TradeItem", System.Array.Empty<object>());
		}

		// Children are picked by index here, so this relies on the template keeping its child
		// order; index 3 is only changed if its name starts with "Text".
		if (entry.transform.childCount > 3) {
			Transform descChild = entry.transform.GetChild(3);
			if (descChild != null && descChild.name.StartsWith("Text")) {
				StripLocalizationComponents(descChild.gameObject);
				TextMeshProUGUI descTMP = descChild.GetComponent<TextMeshProUGUI>();
				if (descTMP != null)
					descTMP.text = LeagueOfSea.Trade.TradeLocalizer.Get("market.trade_item_desc", System.Array.Empty<object>());
			}
		}

		if (entry.transform.childCount > 10) {
			Transform priceChild = entry.transform.GetChild(10);
			if (priceChild != null) {
				StripLocalizationComponents(priceChild.gameObject);
				TextMeshProUGUI priceTMP = priceChild.GetComponent<TextMeshProUGUI>();
				if (priceTMP != null)
					priceTMP.text = pearlPrice.ToString("N0").Replace(',', '.');
			}
		}

		Transform buyChild = entry.transform.Find("BuyButton");
		// If there is no "BuyButton" child, the first Button in the entry is used, including
		// inactive ones.
		Button buyButton = buyChild != null ? buyChild.GetComponent<Button>() : entry.GetComponentInChildren<Button>(true);
		if (buyButton != null && CanvasControllerNetwork != null) {
			buyButton.onClick = new Button.ButtonClickedEvent();
			// The ItemInfo's object is preferred as the purchase target; the whole entry is the
			// fallback. The lambda captures this reference.
			GameObject buyTarget = info != null ? info.gameObject : entry;
			buyButton.onClick.AddListener(() => CanvasControllerNetwork.MarketBuy(buyTarget));
		}
	}
}

[System.Serializable]
public class ItemSprites {
    public string key;
    public Sprite value;
}

[System.Serializable]
public class LogEntry {
    public string content;
    public string date;
}

[System.Serializable]
public class LogRoot {
    public List<LogEntry> Log;
}
