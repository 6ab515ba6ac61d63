// Plain stand-in for the game: only what the plug-in, the ZalneNexTweaks replacement and the start call.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// The vanilla prefabs that the replacement builds on, as the game's scenes hold them.
public static class Assets
{
    public static readonly List<GameObject> Vanilla = new List<GameObject>
    {
        NewItem("Hoe", "Levels and paves the ground.", Table(NewPiece("Path", "Paves the ground."))),
        NewItem("Cultivator", "Tills the soil.", Table(NewPiece("Cultivate", "Tills the soil for planting."))),
        NewItem("Hammer", "Builds and repairs.", Table(NewPiece("Workbench", "Crafts and repairs."))),
    };

    public static GameObject NewItem(string name, string description, PieceTable buildPieces)
    {
        GameObject prefab = new GameObject(name);
        ItemDrop.ItemData item = prefab.AddComponent<ItemDrop>().m_itemData;
        item.m_description = description;
        item.m_buildPieces = buildPieces;
        item.m_dropPrefab = prefab;
        return prefab;
    }

    public static GameObject NewPiece(string name, string description)
    {
        GameObject prefab = new GameObject(name);
        Piece piece = prefab.AddComponent<Piece>();
        piece.m_name = name;
        piece.m_description = description;
        return prefab;
    }

    private static PieceTable Table(params GameObject[] pieces) { return new PieceTable { m_pieces = new List<GameObject>(pieces) }; }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>(Assets.Vanilla);

    private void Awake() { instance = this; }

    public GameObject GetPrefab(string name) { return m_prefabs.Find(p => p.name == name); }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>(Assets.Vanilla);

    private void Awake() { instance = this; }

    /// <summary>
    /// This stub copies only the item list; the game's version also copies recipes and status
    /// effects.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other) { m_items = new List<GameObject>(other.m_items); }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    /// <summary>
    /// Empty in this stub, unlike the game's, which sets up the spawned player.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() { }
}

public class Hud : MonoBehaviour
{
    public string m_pieceName;
    public string m_pieceDescription;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupPieceInfo(Piece piece) { m_pieceName = piece.m_name; m_pieceDescription = piece.m_description; }
}

public class Piece : MonoBehaviour
{
    public string m_name;
    public string m_description;
}

public class PieceTable
{
    public List<GameObject> m_pieces;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public string m_description;
        public PieceTable m_buildPieces;
        public GameObject m_dropPrefab;

        /// <summary>
        /// This stub returns only the description and ignores the other arguments, unlike the game,
        /// which adds the item's stats.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1) { return item.m_description; }
    }
}
