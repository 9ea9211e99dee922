/*
 * Handles an item dropped onto a trade slot and hands it to the trade UI. The drop is ignored when
 * there is no TradeUIController instance or when the local trader is already ready. The item name
 * and sprite come from an ItemSlot on the dragged object or its parents, or else from an ItemName
 * with several sprite fallbacks. Only names found in TradeItemHelper.TradableItemKeys are passed
 * on, along with this slot's index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LeagueOfSea.Trade
{
    public class TradeSlotDropTarget : MonoBehaviour, IDropHandler
    {
        /// <summary>
        /// Passed unchanged to HandleItemDrop, so each slot must set its own value or it reports
        /// -1.
        /// </summary>
        public int SlotIndex = -1;

        public void OnDrop(PointerEventData eventData)
        {
            if (eventData == null || eventData.pointerDrag == null) return;

            if (TradeUIController.Instance == null)
            {
                return;
            }

            // A missing TradeManager does not block the drop; only a ready local side does.
            if (TradeManager.Instance != null && TradeManager.Instance.IsLocalReady)
            {
                return;
            }

            GameObject dragged = eventData.pointerDrag;

            string itemName = null;
            Sprite draggedSprite = null;

            // An ItemSlot with an empty name falls through to the ItemName path rather than
            // aborting.
            ItemSlot sourceSlot = dragged.GetComponent<ItemSlot>() ?? dragged.GetComponentInParent<ItemSlot>();
            if (sourceSlot != null && !string.IsNullOrEmpty(sourceSlot.itemName))
            {
                itemName = sourceSlot.itemName;

                Image slotImage = sourceSlot.GetComponent<Image>();
                if (slotImage != null)
                    draggedSprite = slotImage.sprite;
            }
            else
            {
                // The final lookup also searches inactive children.
                ItemName sourceItem = dragged.GetComponent<ItemName>()
                                   ?? dragged.GetComponentInParent<ItemName>()
                                   ?? dragged.GetComponentInChildren<ItemName>(true);

                if (sourceItem != null && !string.IsNullOrEmpty(sourceItem.Name))
                {
                    itemName = sourceItem.Name;

                    Image itemImage = sourceItem.GetComponent<Image>();
                    if (itemImage != null && itemImage.sprite != null)
                        draggedSprite = itemImage.sprite;
                }

                // The sprite fallbacks run in order, and each one runs only while no sprite has
                // been found yet.
                if (draggedSprite == null)
                {
                    ItemDragger dragger = dragged.GetComponent<ItemDragger>() ?? dragged.GetComponentInParent<ItemDragger>();
                    if (dragger != null)
                        draggedSprite = dragger.GetMySprite();
                }

                if (draggedSprite == null)
                {
                    Image directImage = dragged.GetComponent<Image>();
                    if (directImage != null)
                        draggedSprite = directImage.sprite;
                }
            }

            if (string.IsNullOrEmpty(itemName)) return;

            string tradableKey = null;
            // The first case-insensitive match wins, and the list's own spelling is what gets
            // passed on.
            for (int i = 0; i < TradeItemHelper.TradableItemKeys.Length; i++)
            {
                if (string.Equals(TradeItemHelper.TradableItemKeys[i], itemName, System.StringComparison.OrdinalIgnoreCase))
                {
                    tradableKey = TradeItemHelper.TradableItemKeys[i];
                    break;
                }
            }

            if (string.IsNullOrEmpty(tradableKey))
            {
                return;
            }

            // A found sprite is registered under the key, so later drops without a sprite can
            // reuse it.
            if (draggedSprite != null)
                TradeItemHelper.RegisterItemSprite(tradableKey, draggedSprite);
            else
                draggedSprite = TradeItemHelper.GetItemSprite(tradableKey);

            TradeUIController.Instance.HandleItemDrop(SlotIndex, tradableKey, draggedSprite);
        }
    }
}
