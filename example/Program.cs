// Plays the game's and the mod loader's part around the plug-in, on the stand-ins in stubs/.
using System;
using System.Linq;
using FishNet.Connection;
using FreshWheelSkins;
using UnityEngine;

// The game: a Rod with a Common and a Rare skin, a Lure with a Common skin; the save owns Rod/0.
var rod = new Item { name = "Rod", ID = 1, SkinPreset = Preset(Rarity.Common, Rarity.Rare) };
var lure = new Item { name = "Lure", ID = 2, SkinPreset = Preset(Rarity.Common) };
GameInfo.Items.AddRange(new[] { rod, lure });
SlotMachine.AvailableItems = new[] { rod, lure };
var save = new SaveManager.LocalSaveObject();
save.UnlockedItemSkins.Add(new SavedItemSkin { ID = 1, SkinsUnlocked = { 0 } });
SaveManager.CurLocalSave = save;

// The loader: Awake reads BepInEx/config/zenletro.howtofish.freshwheelskins.cfg here.
var plugin = new GameObject("BepInEx_Manager").AddComponent<FreshWheelSkinsPlugin>();

byte[] itemIDs = { 1 }, itemSkins = { 0 };
Console.WriteLine("The local player rolls Rod/0, which the save already owns.");
new SlotMachine().Roll(new Player { Owner = new NetworkConnection { IsLocalClient = true } }, itemIDs, itemSkins, 0);
Console.WriteLine($"Granted: {GameInfo.IDToItem(itemIDs[0]).name}/{itemSkins[0]}");
foreach (SavedItemSkin owned in save.UnlockedItemSkins)
    Console.WriteLine($"Owned: {GameInfo.IDToItem(owned.ID).name} skins {string.Join(", ", owned.SkinsUnlocked)}");

UnityEngine.Object.Destroy(plugin);

static SkinPreset Preset(params Rarity[] rarities) =>
    new SkinPreset { Skins = rarities.Select(rarity => new ItemSkin { Rarity = rarity }).ToList() };
