// Stand-in for the host game's own types: items and their skins, the player's save and the prize
// wheel that hands out a rolled skin.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FishNet.Object;

public enum Rarity
{
    None,
    Common,
    Rare,
    Epic,
}

public class ItemSkin
{
    public Rarity Rarity;
}

public class SkinPreset : UnityEngine.Object
{
    public List<ItemSkin> Skins;
}

public class Item : UnityEngine.Object
{
    public byte ID;
    public SkinPreset SkinPreset;
}

public class Boat : UnityEngine.Object
{
    public SkinPreset SkinPreset;
}

public static class BoatManager
{
    public static Boat Boat;
}

public static class GameInfo
{
    // The items that the game registered.
    public static readonly List<Item> Items = new List<Item>();

    public static Item IDToItem(byte id) => Items.Find(item => item.ID == id);
}

public class SavedItemSkin
{
    public byte ID;
    public List<byte> SkinsUnlocked = new List<byte>();
}

public class SaveManager
{
    private static LocalSaveObject _curLocalSave;

    public static LocalSaveObject CurLocalSave
    {
        get => _curLocalSave;
        set => _curLocalSave = value;
    }

    public class LocalSaveObject
    {
        public List<byte> UnlockedBoatSkins = new List<byte>();
        public List<SavedItemSkin> UnlockedItemSkins = new List<SavedItemSkin>();
    }
}

public class Player : NetworkBehaviour
{
}

public class SlotMachine : NetworkBehaviour
{
    public static Item[] AvailableItems;
    public static bool ExcludeBoat;

    // Hands out the entry at rolled: the local roller gets that skin unlocked in the current save.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Roll(Player roller, byte[] itemIDs, byte[] itemSkins, byte rolled)
    {
        byte id = itemIDs[rolled], skin = itemSkins[rolled];
        if (!roller.Owner.IsLocalClient)
            return;
        SaveManager.LocalSaveObject save = SaveManager.CurLocalSave;
        if (id == 255)
        {
            save.UnlockedBoatSkins.Add(skin);
            return;
        }
        SavedItemSkin saved = save.UnlockedItemSkins.Find(s => s.ID == id);
        if (saved == null)
            save.UnlockedItemSkins.Add(saved = new SavedItemSkin { ID = id });
        saved.SkinsUnlocked.Add(skin);
    }
}
