/*
 * Builds the pirate-ticket entries at runtime by cloning an existing slot in the item menu and in
 * the market list, then renaming, re-skinning and rewiring the copy. Each setup method first looks
 * for a child already named "PirateTicket" and clones only when none exists, so calling it again
 * updates the entry in place instead of adding another. SetupItemMenuPirateTicket stores the count
 * label in PirateTicketCountTMP and adds the slot's ItemName to SlotButtons, both shared with the
 * rest of the class. GridSetter rescales grid spacing and padding from two saved camera-size
 * indexes, and UITradeItem checks the player, target and distance before handing a trade
 * invitation to the trade manager.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;
using TMPro;
using UnityEngine.UI;
using Cinemachine;
using Pathfinding;

public partial class CanvasController : MonoBehaviour {
    /// <summary>
    /// Scales the grid layout spacing from the saved camera size settings and t2 [0, 1].
    /// Modifies the layout group padding and spacing to match the scale.
    /// </summary>
    private void GridSetter(float t2)
    {
        // Both indexes come from PlayerPrefs with a default of 0, so a missing setting takes the 0
        // branches. Only the values 0 to 5 are matched; any other value leaves the spacing and
        // padding it governs as they were.
        var PlayerCameraSize_X = PlayerPrefs.GetInt("CameraWidth", 0);
        var PlayerCameraSize_Y = PlayerPrefs.GetInt("CameraHeight", 0);

        // Mathf.Lerp clamps t2 to [0, 1], and xscale_A is the ratio to the t2 = 0 value. At t2 = 0
        // it is 1; at t2 = 0.5 Xscale is 37.76 and xscale_A is about 1.491; at t2 = 1 it is about
        // 1.983.
        var Xscale = Mathf.Lerp(25.32f, 50.2f, t2);
        var xscale_A = Xscale / 25.32f;
        // Same ratio for the vertical axis: at t2 = 0.5 Yscale is 27.52 and yscale_A is about
        // 1.492; at t2 = 1 it is about 1.985.
        var Yscale = Mathf.Lerp(18.44f, 36.6f, t2);
        var yscale_A = Yscale / 18.44f;
        
        // Only the y spacing of the vertical grid changes and its x is carried over. The height
        // index 5 has no branch here, so it keeps the previous vertical spacing. Example: height
        // index 2 at t2 = 0 gives 13.7.
        if (PlayerCameraSize_Y == 0)
        {
            GridLayoutGroupVertical.spacing = new Vector2(GridLayoutGroupVertical.spacing.x, 18.5f * yscale_A);
        }
        else if (PlayerCameraSize_Y == 1)
        {
            GridLayoutGroupVertical.spacing = new Vector2(GridLayoutGroupVertical.spacing.x, 15.4f * yscale_A);
        }
        else if (PlayerCameraSize_Y == 2)
        {
            GridLayoutGroupVertical.spacing = new Vector2(GridLayoutGroupVertical.spacing.x, 13.7f * yscale_A);
        }
        else if (PlayerCameraSize_Y == 3)
        {
            GridLayoutGroupVertical.spacing = new Vector2(GridLayoutGroupVertical.spacing.x, 12.0f * yscale_A);
        }
        else if (PlayerCameraSize_Y == 4)
        {
            GridLayoutGroupVertical.spacing = new Vector2(GridLayoutGroupVertical.spacing.x, 10.2f * yscale_A);
        }

        // For every width/height pair from 0 to 5 the combination block below sets spacing.x
        // again, so the values set here remain only when the height index is outside 0 to 5.
        if (PlayerCameraSize_X == 0)
        {
            GridLayoutGroup.spacing = new Vector2(25.32f * xscale_A, GridLayoutGroup.spacing.y);
        }
        else if (PlayerCameraSize_X == 1)
        {
            GridLayoutGroup.spacing = new Vector2(21.32f * xscale_A, GridLayoutGroup.spacing.y);
        }
        else if (PlayerCameraSize_X == 2)
        {
            GridLayoutGroup.spacing = new Vector2(19f * xscale_A, GridLayoutGroup.spacing.y);
        }
        else if (PlayerCameraSize_X == 3)
        {
            GridLayoutGroup.spacing = new Vector2(16.8f * xscale_A, GridLayoutGroup.spacing.y);
        }
        else if (PlayerCameraSize_X == 4)
        {
            GridLayoutGroup.spacing = new Vector2(14.6f * xscale_A, GridLayoutGroup.spacing.y);
        }

        // Apply combinations
        if (PlayerCameraSize_Y == 0 && PlayerCameraSize_X == 0)
        {
            // In each branch below, padding.left is a fixed pixel offset with no scaling, and only
            // the spacing is multiplied by xscale_A.
            GridLayoutGroup.padding.left = 15;
            GridLayoutGroup.spacing = new Vector2(25.32f * xscale_A, GridLayoutGroup.spacing.y);
        }
        else if (PlayerCameraSize_Y == 0)
        {
            // With height index 0, every width index from 1 to 5 uses 25.9 scaled spacing, and
            // only the left padding grows with the width index. Example: width 3 at t2 = 0 gives
            // padding 115 and spacing 25.9.
            if (PlayerCameraSize_X == 1) { GridLayoutGroup.padding.left = 62; GridLayoutGroup.spacing = new Vector2(25.9f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 2) { GridLayoutGroup.padding.left = 88; GridLayoutGroup.spacing = new Vector2(25.9f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 3) { GridLayoutGroup.padding.left = 115; GridLayoutGroup.spacing = new Vector2(25.9f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 4) { GridLayoutGroup.padding.left = 139; GridLayoutGroup.spacing = new Vector2(25.9f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 5) { GridLayoutGroup.padding.left = 169; GridLayoutGroup.spacing = new Vector2(25.9f * xscale_A, GridLayoutGroup.spacing.y); }
        }
        else if (PlayerCameraSize_X == 0)
        {
            // With width index 0, the padding stays at 16 and the spacing shrinks as the height
            // index rises, from 21.21 for index 1 to 12.3 for index 5, before scaling.
            if (PlayerCameraSize_Y == 1) { GridLayoutGroup.padding.left = 16; GridLayoutGroup.spacing = new Vector2(21.21f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_Y == 2) { GridLayoutGroup.padding.left = 16; GridLayoutGroup.spacing = new Vector2(19f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_Y == 3) { GridLayoutGroup.padding.left = 16; GridLayoutGroup.spacing = new Vector2(16.7f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_Y == 4) { GridLayoutGroup.padding.left = 16; GridLayoutGroup.spacing = new Vector2(14.5f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_Y == 5) { GridLayoutGroup.padding.left = 16; GridLayoutGroup.spacing = new Vector2(12.3f * xscale_A, GridLayoutGroup.spacing.y); }
        }
        else
        {
            // When both indexes are 1 to 5, the padding depends only on the width index (64, 91,
            // 115, 139, 165) and the base spacing mainly on the height index. Example: width 2,
            // height 3 at t2 = 1 gives padding 91 and spacing 16.8 × 1.983 ≈ 33.3.
            if (PlayerCameraSize_X == 1 && PlayerCameraSize_Y == 1) { GridLayoutGroup.padding.left = 64; GridLayoutGroup.spacing = new Vector2(21.32f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 1 && PlayerCameraSize_Y == 2) { GridLayoutGroup.padding.left = 64; GridLayoutGroup.spacing = new Vector2(19f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 1 && PlayerCameraSize_Y == 3) { GridLayoutGroup.padding.left = 64; GridLayoutGroup.spacing = new Vector2(16.82f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 1 && PlayerCameraSize_Y == 4) { GridLayoutGroup.padding.left = 64; GridLayoutGroup.spacing = new Vector2(14.5f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 1 && PlayerCameraSize_Y == 5) { GridLayoutGroup.padding.left = 64; GridLayoutGroup.spacing = new Vector2(12.4f * xscale_A, GridLayoutGroup.spacing.y); }
            
            else if (PlayerCameraSize_X == 2 && PlayerCameraSize_Y == 1) { GridLayoutGroup.padding.left = 91; GridLayoutGroup.spacing = new Vector2(21.31f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 2 && PlayerCameraSize_Y == 2) { GridLayoutGroup.padding.left = 91; GridLayoutGroup.spacing = new Vector2(19f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 2 && PlayerCameraSize_Y == 3) { GridLayoutGroup.padding.left = 91; GridLayoutGroup.spacing = new Vector2(16.8f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 2 && PlayerCameraSize_Y == 4) { GridLayoutGroup.padding.left = 91; GridLayoutGroup.spacing = new Vector2(14.6f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 2 && PlayerCameraSize_Y == 5) { GridLayoutGroup.padding.left = 91; GridLayoutGroup.spacing = new Vector2(12.4f * xscale_A, GridLayoutGroup.spacing.y); }
            
            else if (PlayerCameraSize_X == 3 && PlayerCameraSize_Y == 1) { GridLayoutGroup.padding.left = 115; GridLayoutGroup.spacing = new Vector2(21.33f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 3 && PlayerCameraSize_Y == 2) { GridLayoutGroup.padding.left = 115; GridLayoutGroup.spacing = new Vector2(19.1f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 3 && PlayerCameraSize_Y == 3) { GridLayoutGroup.padding.left = 115; GridLayoutGroup.spacing = new Vector2(16.9f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 3 && PlayerCameraSize_Y == 4) { GridLayoutGroup.padding.left = 115; GridLayoutGroup.spacing = new Vector2(14.6f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 3 && PlayerCameraSize_Y == 5) { GridLayoutGroup.padding.left = 115; GridLayoutGroup.spacing = new Vector2(12.4f * xscale_A, GridLayoutGroup.spacing.y); }
            
            else if (PlayerCameraSize_X == 4 && PlayerCameraSize_Y == 1) { GridLayoutGroup.padding.left = 139; GridLayoutGroup.spacing = new Vector2(21.29f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 4 && PlayerCameraSize_Y == 2) { GridLayoutGroup.padding.left = 139; GridLayoutGroup.spacing = new Vector2(19.1f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 4 && PlayerCameraSize_Y == 3) { GridLayoutGroup.padding.left = 139; GridLayoutGroup.spacing = new Vector2(16.9f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 4 && PlayerCameraSize_Y == 4) { GridLayoutGroup.padding.left = 139; GridLayoutGroup.spacing = new Vector2(14.6f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 4 && PlayerCameraSize_Y == 5) { GridLayoutGroup.padding.left = 139; GridLayoutGroup.spacing = new Vector2(12.4f * xscale_A, GridLayoutGroup.spacing.y); }
            
            else if (PlayerCameraSize_X == 5 && PlayerCameraSize_Y == 1) { GridLayoutGroup.padding.left = 165; GridLayoutGroup.spacing = new Vector2(21.29f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 5 && PlayerCameraSize_Y == 2) { GridLayoutGroup.padding.left = 165; GridLayoutGroup.spacing = new Vector2(19.1f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 5 && PlayerCameraSize_Y == 3) { GridLayoutGroup.padding.left = 165; GridLayoutGroup.spacing = new Vector2(16.9f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 5 && PlayerCameraSize_Y == 4) { GridLayoutGroup.padding.left = 165; GridLayoutGroup.spacing = new Vector2(14.6f * xscale_A, GridLayoutGroup.spacing.y); }
            else if (PlayerCameraSize_X == 5 && PlayerCameraSize_Y == 5) { GridLayoutGroup.padding.left = 165; GridLayoutGroup.spacing = new Vector2(12.4f * xscale_A, GridLayoutGroup.spacing.y); }
        }
    }

    /// <summary>
    /// Configures TMP element text limits for dynamic sizing and wrapping settings.
    /// </summary>
    private void ConfigureCountTMP(TextMeshProUGUI tmp)
    {
        // A null label is ignored, so callers can pass the result of a lookup that found nothing.
        if (tmp == null) return;
        // Auto-sizing picks a font size between 3.5 and 6 that fits the label's rect, and no-wrap
        // keeps the count on a single line.
        tmp.enableAutoSizing = true;
        tmp.fontSizeMin = 3.5f;
        tmp.fontSizeMax = 6f;
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
    }

    /// <summary>
    /// Handles tapping on the pirate ticket button in the item menu; closes the item menus unless locked and enters the pirate map.
    /// </summary>
    public void UIPirateTicket()
    {
        if (!ItemMenuLocked) // Checks if the item menu is not locked.
        {
            if (ItemMenuGO != null) // Ensure the menu exists before deactivating.
            {
                ItemMenuGO.SetActive(false); // Closes the item selection menu.
            }
            // The flag is cleared even when the menu GameObject reference is missing, so the input
            // state does not stay open.
            IsItemMenuOpen = false; // Toggles input tracking boolean to closed.
            if (ItemMenuGOAndroid != null) // Checks mobile menu reference exists before closing.
            {
                ItemMenuGOAndroid.SetActive(false); // Closes mobile item selection menu.
            }
            IsItemMenuOpenAndroid = false; // Toggles mobile input tracking boolean to closed.
        }
        EnterPirateMap("PrivateKeyForFunction"); // Enters the pirate map.
    }

    /// <summary>
    /// Removes localization components from UI item title and description labels to prevent translation resets.
    /// </summary>
    private static void StripLocalizationComponents(GameObject go)
    {
        if (go == null) return;
        // A component matches when its class name contains "Localize" (case-sensitive), so any
        // such behaviour on the object is removed, not just one known type.
        foreach (var c in go.GetComponents<MonoBehaviour>())
        {
            if (c != null && c.GetType().Name.Contains("Localize"))
            {
                c.enabled = false;
                // DestroyImmediate removes the component at once, so it is already gone when the
                // caller writes its own text right after this call.
                UnityEngine.Object.DestroyImmediate(c);
            }
        }
    }

    /// <summary>
    /// Sets up the Pirate Ticket button in the item selection menu dynamically.
    /// </summary>
    public void SetupItemMenuPirateTicket()
    {
        // Returns without doing anything when the menu or its "Layout" child is missing.
        if (ItemMenuGO == null) return;
        var layout = ItemMenuGO.transform.Find("Layout");
        if (layout == null) return;
        
        // The sprite is loaded from Resources first, with the arena's loader as a second attempt.
        // If both fail, sprite stays null and the slot keeps the template's image at the image
        // step below.
        var sprite = Resources.Load<Sprite>("PirateMode/UI/PirateTicket");
        if (sprite == null) sprite = PirateMapArena.LoadSpriteSafe("PirateMode/UI/PirateTicket", "PirateTicket");
        
        // 1. Container creation
        var existingContainer = layout.Find("PirateTicket");
        // Reusing an existing slot is what stops the size and position changes in the creation
        // branch from piling up when this method runs again.
        GameObject containerGO = existingContainer != null ? existingContainer.gameObject : null;
        
        if (containerGO == null)
        {
            // The template is looked up as "SpeedStone", then "Gunpowder"; without either no slot
            // is created and the method ends.
            Transform template = layout.Find("SpeedStone");
            if (template == null) template = layout.Find("Gunpowder");
            if (template == null) return;
            
            // The clone is parented to Layout and carries the template's children, which the steps
            // below look up by name.
            containerGO = UnityEngine.Object.Instantiate(template.gameObject, layout);
            containerGO.name = "PirateTicket";

            // Place the new slot below the template slot
            var newRt = containerGO.GetComponent<RectTransform>();
            var srcRt = template.GetComponent<RectTransform>();
            if (newRt != null && srcRt != null)
            {
                // The new slot sits 17.9766 units below the template's anchored y; a template at y
                // = 0 gives a slot at y = -17.9766.
                newRt.anchoredPosition = new Vector2(srcRt.anchoredPosition.x, srcRt.anchoredPosition.y - 17.9766f);
            }

            // Grow the layout and the menu to fit the new slot
            var layoutRt = layout.GetComponent<RectTransform>();
            if (layoutRt != null)
            {
                // The layout and the menu each grow by 18 units in height. The menu and the
                // buttons below are then raised by 9, half of that growth.
                layoutRt.sizeDelta = new Vector2(layoutRt.sizeDelta.x, layoutRt.sizeDelta.y + 18f);
            }

            var menuRt = ItemMenuGO.GetComponent<RectTransform>();
            if (menuRt != null)
            {
                menuRt.sizeDelta = new Vector2(menuRt.sizeDelta.x, menuRt.sizeDelta.y + 18f);
                menuRt.anchoredPosition = new Vector2(menuRt.anchoredPosition.x, menuRt.anchoredPosition.y + 9f);
            }

            // Each listed button is looked up as a direct child of the menu and gets the same +9
            // shift; names that are not found are skipped.
            string[] buttonsToMove = new string[] { "CloseLock", "Move", "Reset" };
            foreach (var name in buttonsToMove)
            {
                var btn = ItemMenuGO.transform.Find(name);
                if (btn != null)
                {
                    var btnRt = btn.GetComponent<RectTransform>();
                    if (btnRt != null)
                    {
                        btnRt.anchoredPosition = new Vector2(btnRt.anchoredPosition.x, btnRt.anchoredPosition.y + 9f);
                    }
                }
            }
        }
        
        // 2. Inner item setup
        Transform innerStone = containerGO.transform.Find("PirateTicket");
        if (innerStone == null) innerStone = containerGO.transform.Find("SpeedStone");
        if (innerStone == null && containerGO.transform.childCount > 1) innerStone = containerGO.transform.GetChild(1);

        if (innerStone != null)
        {
            // Renaming the inner element lets a later call find it under "PirateTicket" on the
            // first lookup.
            innerStone.gameObject.name = "PirateTicket";
            var img = innerStone.GetComponent<Image>();
            if (img != null && sprite != null)
            {
                img.sprite = sprite;
                img.color = Color.white;
            }
            var info = innerStone.GetComponent<ItemName>();
            if (info != null)
            {
                info.Name = "PirateTicket";
                info.HasTimerItem = false;
                // The Contains check keeps repeated calls from adding the same entry twice; a null
                // list is left alone.
                if (SlotButtons != null && !SlotButtons.Contains(info))
                {
                    SlotButtons.Add(info);
                }
            }
            var btn = innerStone.GetComponent<Button>();
            if (btn != null)
            {
                // Replacing the whole event drops every listener copied from the template, so a
                // click runs only UIPirateTicket.
                btn.onClick = new Button.ButtonClickedEvent();
                btn.onClick.AddListener(UIPirateTicket);
            }

            var innerImage = innerStone.Find("Image");
            if (innerImage != null)
            {
                var imgImg = innerImage.GetComponent<Image>();
                // The nested image is cleared and hidden, so only the ticket sprite on the slot
                // itself shows.
                if (imgImg != null) imgImg.sprite = null;
                innerImage.gameObject.SetActive(false);
            }

            var timeTrans = innerStone.Find("Time");
            if (timeTrans != null)
            {
                var timeTmp = timeTrans.GetComponent<TextMeshProUGUI>();
                // The timer label is emptied because HasTimerItem was set to false above.
                if (timeTmp != null) timeTmp.text = "";
            }

            var countTrans = innerStone.Find("HarpoonCount");
            if (countTrans != null)
            {
                // Stored in the shared field that the sync at the end of this method writes to. If
                // "HarpoonCount" is absent, the field keeps whatever value it held before.
                PirateTicketCountTMP = countTrans.GetComponent<TextMeshProUGUI>();
                ConfigureCountTMP(PirateTicketCountTMP);
            }
        }

        // 3. Name
        var nameTrans = containerGO.transform.Find("HarpoonName");
        if (nameTrans != null)
        {
            // The localization components are removed first, so they cannot overwrite the text
            // written next.
            StripLocalizationComponents(nameTrans.gameObject);
            var nameTmp = nameTrans.GetComponent<TextMeshProUGUI>();
            if (nameTmp != null)
            {
                nameTmp.text = LeagueOfSea.Trade.TradeLocalizer.Get("item.PirateTicket");
            }
        }

        // Force sync TMP counter text
        if (PirateTicketCountTMP != null && DatabaseController != null)
        {
            // Writes the current ticket count from the database into the label.
            PirateTicketCountTMP.text = DatabaseController.PirateTicket.ToString();
        }
    }

    /// <summary>
    /// Sets up the Pirate Ticket details in the Market/Shop UI list.
    /// </summary>
    public void SetupMarketPirateTicket()
    {
        if (MarketGO == null) return;

        // The search includes inactive children and takes the first VerticalLayoutGroup named
        // "Content"; without one the method ends.
        Transform contentTrans = null;
        foreach (var v in MarketGO.GetComponentsInChildren<VerticalLayoutGroup>(true))
        {
            if (v.gameObject.name == "Content")
            {
                contentTrans = v.transform;
                break;
            }
        }
        if (contentTrans == null) return;

        // The pearl price comes from the config instance, or 1000 when there is none.
        int ticketPrice = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.TicketPricePearl : 1000;

        var sprite = Resources.Load<Sprite>("PirateMode/UI/PirateTicket");
        if (sprite == null) sprite = PirateMapArena.LoadSpriteSafe("PirateMode/UI/PirateTicket", "PirateTicket");

        var existingTrans = contentTrans.Find("PirateTicket");
        GameObject itemGO = existingTrans != null ? existingTrans.gameObject : null;

        // The template is "SpeedStone", then "Rocket", then the first child of Content; an empty
        // Content list ends the method.
        if (itemGO == null)
        {
            Transform template = contentTrans.Find("SpeedStone");
            if (template == null) template = contentTrans.Find("Rocket");
            if (template == null && contentTrans.childCount > 0) template = contentTrans.GetChild(0);
            if (template == null) return;

            itemGO = UnityEngine.Object.Instantiate(template.gameObject, contentTrans);
            itemGO.name = "PirateTicket";
        }

        // Inactive children are included, so an ItemInfo on a hidden child is still found.
        var itemInfo = itemGO.GetComponentInChildren<ItemInfo>(true);
        if (itemInfo != null)
        {
            itemInfo.Name = "PirateTicket";
            itemInfo.UIName = LeagueOfSea.Trade.TradeLocalizer.Get("market.pirate_ticket_title");
            // Gold is set to 0 and Pearl to the price, so the entry is priced only in pearls.
            itemInfo.Gold = 0;
            itemInfo.Pearl = ticketPrice;
            itemInfo.LocalizeReferenceOBJ = null;

            if (itemInfo.PaymentAmountINP != null)
            {
                // Existing input text is kept; only a null or empty value is set to "". The
                // placeholder shows "0" whether it is a TextMeshPro label or a legacy Text.
                if (string.IsNullOrEmpty(itemInfo.PaymentAmountINP.text)) itemInfo.PaymentAmountINP.text = "";
                var ph = itemInfo.PaymentAmountINP.placeholder as TextMeshProUGUI;
                if (ph != null) ph.text = "0";
                else
                {
                    var tph = itemInfo.PaymentAmountINP.placeholder as Text;
                    if (tph != null) tph.text = "0";
                }
            }
        }

        var iconTrans = itemGO.transform.Find("ItemImage");
        if (iconTrans != null && sprite != null)
        {
            var iconImg = iconTrans.GetComponent<Image>();
            if (iconImg != null)
            {
                iconImg.sprite = sprite;
                iconImg.color = Color.white;
            }
        }

        var nameTrans = itemGO.transform.Find("ItemName");
        if (nameTrans != null)
        {
            StripLocalizationComponents(nameTrans.gameObject);
            var tmpName = nameTrans.GetComponent<TextMeshProUGUI>();
            if (tmpName != null)
            {
                tmpName.text = LeagueOfSea.Trade.TradeLocalizer.Get("market.pirate_ticket_title");
            }
        }

        // Child index 3 is treated as the description only when its name starts with "Text";
        // otherwise it is left alone. This relies on the template's child order.
        if (itemGO.transform.childCount > 3)
        {
            var descTrans = itemGO.transform.GetChild(3);
            if (descTrans != null && descTrans.name.StartsWith("Text"))
            {
                StripLocalizationComponents(descTrans.gameObject);
                var tmpDesc = descTrans.GetComponent<TextMeshProUGUI>();
                if (tmpDesc != null)
                {
                    tmpDesc.text = LeagueOfSea.Trade.TradeLocalizer.Get("market.pirate_ticket_desc");
                }
            }
        }

        // Child index 10 is taken as the price label without a name check. The price is formatted
        // with grouping and commas are replaced with dots, so 1000 becomes "1.000" under a culture
        // that groups with commas.
        if (itemGO.transform.childCount > 10)
        {
            var priceTrans = itemGO.transform.GetChild(10);
            if (priceTrans != null)
            {
                StripLocalizationComponents(priceTrans.gameObject);
                var tmpPrice = priceTrans.GetComponent<TextMeshProUGUI>();
                if (tmpPrice != null)
                {
                    tmpPrice.text = ticketPrice.ToString("N0").Replace(',', '.');
                }
            }
        }

        var buyTrans = itemGO.transform.Find("BuyButton");
        // "BuyButton" is preferred; otherwise the first Button anywhere under the item, including
        // inactive ones, is used.
        Button btn = buyTrans != null ? buyTrans.GetComponent<Button>() : itemGO.GetComponentInChildren<Button>(true);
        // Without a network controller, the button keeps the listeners it was cloned with.
        if (btn != null && CanvasControllerNetwork != null)
        {
            btn.onClick = new Button.ButtonClickedEvent();
            // The lambda captures the ItemInfo's GameObject when there is one, so MarketBuy
            // receives the object that carries the ticket's name and price.
            GameObject buyTarget = itemInfo != null ? itemInfo.gameObject : itemGO;
            btn.onClick.AddListener(() =>
            {
                CanvasControllerNetwork.MarketBuy(buyTarget);
            });
        }
    }
    /// <summary>
    /// Sends a trade invitation to the targeted player after checking the trade item count, the target and the distance.
    /// </summary>
    public void UITradeItem()
    {
        // When the controller has no database reference, the client database is resolved through
        // the trade helper from PPlayerC.
        DatabaseController dbCtrl = DatabaseController != null
            ? DatabaseController
            : LeagueOfSea.Trade.TradeItemHelper.GetClientDatabase(PPlayerC);
        // A missing database and a count of zero or less both end with the same no-ticket message.
        if (dbCtrl == null || dbCtrl.TradeItem <= 0)
        {
            KillInfoTextWriter(LeagueOfSea.Trade.TradeLocalizer.Get("trade.no_ticket"));
            return;
        }

        GameObject target = null;
        if (PAttackSystemC != null)
        {
            // The current Target takes priority; NewTarget is used only when Target is null.
            target = PAttackSystemC.Target != null ? PAttackSystemC.Target : PAttackSystemC.NewTarget;
        }

        // Only objects tagged "Enemy" can receive a trade invitation.
        if (target == null || target.tag != "Enemy")
        {
            KillInfoTextWriter(LeagueOfSea.Trade.TradeLocalizer.Get("trade.select_target"));
            return;
        }

        Player targetPlayer = target.GetComponent<Player>();
        // A target with no Player component or with zero or negative HP gets the same
        // select-target message as a missing target.
        if (targetPlayer == null || targetPlayer.Hp <= 0)
        {
            KillInfoTextWriter(LeagueOfSea.Trade.TradeLocalizer.Get("trade.select_target"));
            return;
        }

        // Compares against the Player field of this controller, so the local ship cannot invite
        // itself.
        if (targetPlayer.gameObject == Player)
        {
            KillInfoTextWriter(LeagueOfSea.Trade.TradeLocalizer.Get("trade.self_target"));
            return;
        }

        // Vector2.Distance ignores z. Example: positions (0, 0) and (0.06, 0.06) are about 0.0849
        // apart, which is over 0.08, so the request is refused as too far.
        float dist = Vector2.Distance(Player.transform.position, target.transform.position);
        if (dist > 0.08f)
        {
            KillInfoTextWriter(LeagueOfSea.Trade.TradeLocalizer.Get("trade.too_far"));
            return;
        }

        // Reached only after every check passes; each failed check writes one message and returns
        // before this call.
        LeagueOfSea.Trade.TradeManager.Instance.SendTradeInvitation(targetPlayer);
    }
}
