using HarmonyLib;
using MrovLib.ContentType;
using UnityEngine;

namespace GarneBex
{
    // MrovLib's BuyableUnlockable reads its price only from the terminal node's itemCost,
    // so some unlockables end up priced at 0. Take the highest price found on any related node.
    internal static class StorePriceFix
    {
        /// <summary>
        /// Runs after the constructor has set the price, so a nonzero price there is kept as is.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(BuyableUnlockable), MethodType.Constructor, new[] { typeof(Terminal), typeof(RelatedNodes) })]
        private static void FixPrice(BuyableUnlockable __instance)
        {
            if (__instance.Price > 0) return;

            // Every source is combined with Max, so a later node with cost 0 never lowers a price
            // already found.
            int price = 0;

            var nodes = __instance.Nodes;
            if (nodes != null)
            {
                if (nodes.Node != null) price = Mathf.Max(price, nodes.Node.itemCost);
                if (nodes.NodeConfirm != null) price = Mathf.Max(price, nodes.NodeConfirm.itemCost);
            }

            var unlockable = __instance.Unlockable;
            if (unlockable?.shopSelectionNode != null)
                price = Mathf.Max(price, unlockable.shopSelectionNode.itemCost);

            // Still nothing: look for any keyword noun whose result buys the same ship unlockable.
            if (price <= 0)
            {
                // Only reached when no related node gave a price; a search through every keyword
                // noun for the same unlockable.
                var terminal = Object.FindObjectOfType<Terminal>();
                // A negative id means no ship unlockable to match, so the keyword search is
                // skipped.
                int shipId = nodes?.Node != null ? nodes.Node.shipUnlockableID : -1;
                if (terminal != null && shipId >= 0)
                {
                    foreach (var kw in terminal.terminalNodes.allKeywords)
                    {
                        if (kw?.compatibleNouns == null) continue;
                        foreach (var noun in kw.compatibleNouns)
                        {
                            if (noun?.result != null && noun.result.shipUnlockableID == shipId)
                                price = Mathf.Max(price, noun.result.itemCost);
                        }
                    }
                }
            }

            if (price > 0)
            {
                // Price is written by reflection on BuyableThing, and only when a positive price
                // was found; a price of 0 stays 0.
                AccessTools.Property(typeof(BuyableThing), nameof(BuyableThing.Price)).SetValue(__instance, price);
                Plugin.Log.LogInfo($"Fixed store price for '{__instance.Name}': ${price}");
            }
        }
    }
}
