using System;
using System.IO;
using System.Linq;
using FishNet.Connection;
using FreshWheelSkins;
using UnityEngine;
using Xunit;

// The game's state and the patch are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests : IDisposable
{
    private const string ConfigPath = "BepInEx/config/zenletro.howtofish.freshwheelskins.cfg";
    private readonly StringWriter _log = new StringWriter();
    private readonly SaveManager.LocalSaveObject _save = new SaveManager.LocalSaveObject();
    private FreshWheelSkinsPlugin _plugin;

    [Fact]
    public void LoadsAndSwapsDuplicateForUnownedSkinOfSameRarity()
    {
        World("CR,C");
        Load();
        Assert.Equal("2/0", Roll());
        Assert.Contains(_save.UnlockedItemSkins, saved => saved.ID == 2 && saved.SkinsUnlocked.Contains(0));
    }

    [Theory]
    [InlineData("KeepRarityFirst = false")]
    [InlineData("UseOtherPrizeItemsWhenNeeded = false")]
    public void SettingsSteerTheSearch(string setting)
    {
        World("CR,C");
        Load("# settings\n[Wheel]\n" + setting);
        Assert.Equal("1/1", Roll());
    }

    [Fact]
    public void UnloadRemovesThePatch()
    {
        World("CR,C");
        UnityEngine.Object.Destroy(Load());
        Assert.Equal("1/0", Roll());
    }

    [Theory]
    [InlineData("CC,C", null, true, "1/1")] // same rarity on the rolled item first
    [InlineData("CR,E", null, true, "1/1")] // any rarity on the rolled item before the other items
    [InlineData("C,E", null, true, "2/0")] // then any rarity on the other prize items
    [InlineData("C", "C", false, "255/0")] // the boat is a candidate
    [InlineData("C", "C", true, "1/0")] // unless the wheel excludes it; nothing left, so the roll stays
    [InlineData("CN,N", null, true, "1/0")] // a skin of Rarity.None is never offered
    public void SearchOrder(string items, string boat, bool excludeBoat, string granted)
    {
        World(items, boat, excludeBoat);
        Load();
        Assert.Equal(granted, Roll());
    }

    [Fact]
    public void LeavesRollAloneWhenNotOwnedNotLocalOrOutOfRange()
    {
        World("CN,C");
        Load();
        Assert.Equal("1/1", Roll(skin: 1));
        Assert.Equal("1/0", Roll(local: false));
        Assert.Throws<IndexOutOfRangeException>(() => Roll(rolled: 1));
        Assert.DoesNotContain("Failed", _log.ToString());
    }

    [Fact]
    public void ErrorInSwapIsLoggedAndRollGoesAhead()
    {
        World("C,C");
        GameInfo.Items[0].SkinPreset.Skins = null;
        Load();
        Assert.Equal("1/0", Roll());
        Assert.Contains("Failed to replace duplicate wheel skin", _log.ToString());
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(_plugin);
        File.Delete(ConfigPath);
    }

    // Items 1, 2, … get a skin for each letter (N None, C Common, R Rare, E Epic); the save owns
    // skin 0 of item 1, the rolled item, and the items after it are the other prize items.
    private void World(string items, string boat = null, bool excludeBoat = true)
    {
        GameInfo.Items.Clear();
        GameInfo.Items.AddRange(items.Split(',').Select((skins, i) => new Item { ID = (byte)(i + 1), SkinPreset = Preset(skins) }));
        SlotMachine.AvailableItems = GameInfo.Items.Skip(1).ToArray();
        BoatManager.Boat = boat == null ? null : new Boat { SkinPreset = Preset(boat) };
        SlotMachine.ExcludeBoat = excludeBoat;
        _save.UnlockedItemSkins.Add(new SavedItemSkin { ID = 1, SkinsUnlocked = { 0 } });
        SaveManager.CurLocalSave = _save;
    }

    private static SkinPreset Preset(string skins) =>
        new SkinPreset { Skins = skins.Select(letter => new ItemSkin { Rarity = (Rarity)"NCRE".IndexOf(letter) }).ToList() };

    private FreshWheelSkinsPlugin Load(string config = null)
    {
        Directory.CreateDirectory("BepInEx/config");
        if (config != null)
            File.WriteAllText(ConfigPath, config);
        Console.SetOut(_log);
        return _plugin = new GameObject("BepInEx_Manager").AddComponent<FreshWheelSkinsPlugin>();
    }

    // The roller rolls a one-slot wheel; returns the entry that Roll hands out.
    private string Roll(byte skin = 0, bool local = true, byte rolled = 0)
    {
        byte[] itemIDs = { 1 }, itemSkins = { skin };
        new SlotMachine().Roll(new Player { Owner = new NetworkConnection { IsLocalClient = local } }, itemIDs, itemSkins, rolled);
        return itemIDs[0] + "/" + itemSkins[0];
    }
}
