/*
 * Hooks the slot machine's roll in How to Fish so that when the local player's spin lands on a
 * skin they already own, the rolled entry is rewritten to a skin they have not unlocked. Awake
 * binds two config options and applies every Harmony patch in the assembly, and the static prefix
 * reaches this instance through a static reference set there. The search for a replacement goes
 * from the rolled skin's own rarity to any rarity, and from the rolled item to the other prize
 * items. Item ID 255 stands for the boat throughout, with its own skin preset and unlock list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace FreshWheelSkins
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("How to Fish.exe")]
    public sealed class FreshWheelSkinsPlugin : BaseUnityPlugin
    {
        private const string PluginGuid = "zenletro.howtofish.freshwheelskins";
        private const string PluginName = "Fresh Wheel Skins";
        private const string PluginVersion = "1.0.0";
        private const string Author = "Zenletro";

        /// <summary>
        /// Set in Awake so the static Harmony prefix can reach the instance config; while it is
        /// null the prefix does nothing.
        /// </summary>
        private static FreshWheelSkinsPlugin _instance;
        /// <summary>
        /// Read with GetValue(null), so it is a static field; if it cannot be resolved,
        /// ReplaceDuplicateReward returns early and the roll is left alone.
        /// </summary>
        private static readonly FieldInfo CurLocalSaveField = AccessTools.Field(typeof(SaveManager), "_curLocalSave");

        private ConfigEntry<bool> _keepRarity;
        private ConfigEntry<bool> _allowOtherPrizeItems;
        private Harmony _harmony;

        private void Awake()
        {
            _instance = this;
            _keepRarity = Config.Bind("Wheel", "KeepRarityFirst", true);
            _allowOtherPrizeItems = Config.Bind("Wheel", "UseOtherPrizeItemsWhenNeeded", true);

            // Patches are registered under the plugin GUID so UnpatchSelf in OnDestroy removes
            // only this plugin's patches.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(FreshWheelSkinsPlugin).Assembly);
            Logger.LogInfo($"{PluginName} {PluginVersion} loaded. Author: {Author}.");
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        [HarmonyPatch(typeof(SlotMachine), "Roll")]
        private static class SlotMachineRollPatch
        {
            /// <summary>
            /// Runs before Roll and edits the itemIDs and itemSkins arrays in place, so Roll goes
            /// on with the swapped entry; exceptions are caught and logged rather than thrown into
            /// Roll.
            /// </summary>
            private static void Prefix(Player roller, byte[] itemIDs, byte[] itemSkins, byte rolled)
            {
                try
                {
                    _instance?.ReplaceDuplicateReward(roller, itemIDs, itemSkins, rolled);
                }
                catch (Exception ex)
                {
                    _instance?.Logger.LogError($"Failed to replace duplicate wheel skin: {ex}");
                }
            }
        }

        private void ReplaceDuplicateReward(Player roller, byte[] itemIDs, byte[] itemSkins, byte rolled)
        {
            // Rejects a null argument or a rolled index outside either array before any indexing.
            if (roller == null || itemIDs == null || itemSkins == null ||
                rolled >= itemIDs.Length || rolled >= itemSkins.Length)
                return;

            // The lucky spinner is the client that should be granted the replacement skin.
            if (!roller.Owner.IsLocalClient)
                return;

            var save = CurLocalSaveField?.GetValue(null) as SaveManager.LocalSaveObject;
            if (save == null)
                return;

            byte targetItemId = itemIDs[rolled];
            byte targetSkinIndex = itemSkins[rolled];
            SkinPreset preset = GetPreset(targetItemId);
            // Goes on only when the rolled skin exists in the preset and is already unlocked; a
            // new skin is kept as rolled.
            if (preset == null || targetSkinIndex >= preset.Skins.Count || !IsOwned(save, targetItemId, targetSkinIndex))
                return;

            Rarity targetRarity = preset.Skins[targetSkinIndex].Rarity;

            Reward replacement;
            // With both options on, the order is: same item and same rarity, prize items and same
            // rarity, same item and any rarity, prize items and any rarity. With KeepRarityFirst
            // off, the first two steps are skipped; with the other option off, the prize-item
            // steps are skipped.
            if (!(_keepRarity.Value && TryFindUnowned(save, new[] { targetItemId }, targetRarity, out replacement)) &&
                !(_allowOtherPrizeItems.Value && _keepRarity.Value &&
                  TryFindUnowned(save, GetPrizeItemIds(), targetRarity, out replacement)))
            {
                if (!TryFindUnowned(save, new[] { targetItemId }, null, out replacement) &&
                    !(_allowOtherPrizeItems.Value && TryFindUnowned(save, GetPrizeItemIds(), null, out replacement)))
                {
                    Logger.LogInfo("Wheel rolled a duplicate skin, but there are no locked wheel skins left to swap in.");
                    return;
                }
            }

            // The arrays are changed only here, after a replacement has been found, so a failed
            // search leaves the roll untouched.
            itemIDs[rolled] = replacement.ItemId;
            itemSkins[rolled] = replacement.SkinIndex;
            Logger.LogInfo($"Replaced duplicate wheel skin {Describe(targetItemId, targetSkinIndex)} with {Describe(replacement.ItemId, replacement.SkinIndex)}.");
        }

        /// <summary>
        /// Gathers every unlocked-free skin of the given items, skipping Rarity.None, and filters
        /// by rarity only when one is given; picks one uniformly at random.
        /// </summary>
        private static bool TryFindUnowned(SaveManager.LocalSaveObject save, IEnumerable<byte> itemIds, Rarity? rarity, out Reward reward)
        {
            var candidates = new List<Reward>();
            foreach (byte itemId in itemIds)
            {
                SkinPreset preset = GetPreset(itemId);
                if (preset == null)
                    continue;

                // Stops at index 255 so the byte cast below never wraps.
                for (int i = 0; i < preset.Skins.Count && i <= byte.MaxValue; i++)
                {
                    ItemSkin skin = preset.Skins[i];
                    if (skin.Rarity == Rarity.None ||
                        (rarity.HasValue && skin.Rarity != rarity.Value))
                        continue;

                    byte skinIndex = (byte)i;
                    if (!IsOwned(save, itemId, skinIndex))
                        candidates.Add(new Reward(itemId, skinIndex));
                }
            }

            if (candidates.Count == 0)
            {
                reward = default;
                return false;
            }

            // The integer overload of Random.Range excludes the upper bound, so the index stays
            // within the list.
            reward = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            return true;
        }

        /// <summary>
        /// Lazy iterator: each call re-reads SlotMachine state, and the HashSet stops an item from
        /// being yielded twice.
        /// </summary>
        private static IEnumerable<byte> GetPrizeItemIds()
        {
            var ids = new HashSet<byte>();
            Item[] availableItems = SlotMachine.AvailableItems;
            if (availableItems != null)
            {
                foreach (Item item in availableItems)
                {
                    // Unity's bool conversion also skips destroyed items and items without a skin
                    // preset.
                    if (item && item.SkinPreset && ids.Add(item.ID))
                        yield return item.ID;
                }
            }

            if (!SlotMachine.ExcludeBoat)
                yield return 255;
        }

        private static SkinPreset GetPreset(byte itemId)
        {
            if (itemId == 255)
                return BoatManager.Boat ? BoatManager.Boat.SkinPreset : null;

            Item item = GameInfo.IDToItem(itemId);
            return item ? item.SkinPreset : null;
        }

        private static bool IsOwned(SaveManager.LocalSaveObject save, byte itemId, byte skinIndex)
        {
            if (itemId == 255)
                return save.UnlockedBoatSkins != null && save.UnlockedBoatSkins.Contains(skinIndex);

            if (save.UnlockedItemSkins == null)
                return false;

            // Only the first saved entry with a matching ID is checked; a later duplicate entry is
            // never looked at.
            foreach (SavedItemSkin savedSkin in save.UnlockedItemSkins)
            {
                if (savedSkin != null && savedSkin.ID == itemId)
                    return savedSkin.SkinsUnlocked != null && savedSkin.SkinsUnlocked.Contains(skinIndex);
            }

            return false;
        }

        /// <summary>
        /// Builds text for log messages only, such as "Boat/3", falling back to the numeric ID when
        /// no item is found.
        /// </summary>
        private static string Describe(byte itemId, byte skinIndex)
        {
            if (itemId == 255)
                return $"Boat/{skinIndex}";

            Item item = GameInfo.IDToItem(itemId);
            return $"{(item ? item.name : itemId.ToString())}/{skinIndex}";
        }

        /// <summary>
        /// Pairs an item ID with a skin index into that item's preset, as written back into the
        /// roll arrays.
        /// </summary>
        private readonly struct Reward
        {
            public Reward(byte itemId, byte skinIndex)
            {
                ItemId = itemId;
                SkinIndex = skinIndex;
            }

            public byte ItemId { get; }
            public byte SkinIndex { get; }
        }
    }
}
