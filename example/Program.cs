// The start: does the host's part, BepInEx's and then the game's, and prints what each job left.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VelviRen;

public static class Program
{
    /// <summary>
    /// Loading comes first so the plug-in is in place before any game object below wakes, and the
    /// tests read the printed enabled flag from this line.
    /// </summary>
    public static void Main()
    {
        Console.WriteLine("ToolsPlugin enabled: " + Load().enabled);
        StartGame();
    }

    // BepInEx's part: a GameObject gets the plug-in, whose Awake Unity calls.
    public static ToolsPlugin Load() { return new GameObject("BepInEx_Manager").AddComponent<ToolsPlugin>(); }

    // The game's part, in the game's order.
    public static void StartGame()
    {
        // The start scene's ObjectDB wakes first and is then superseded: _GameMain's ObjectDB
        // becomes ObjectDB.instance and copies the start scene's items, which is the copy the
        // tests check the plug-in's items against.
        ObjectDB startScene = new GameObject("StartScene").AddComponent<ObjectDB>();
        new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        new GameObject("_GameMain").AddComponent<ObjectDB>().CopyOtherDB(startScene);
        // The local player is set before its spawn, since the tests expect only that player's
        // spawn to add the smooth tools.
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer.OnSpawned();
        Print("ZNetScene after the local player's spawn", ZNetScene.instance.m_prefabs);
        Print("ObjectDB after CopyOtherDB", ObjectDB.instance.m_items);
        Hud hud = new GameObject("Hud").AddComponent<Hud>();
        foreach (string tool in new[] { "Hoe", "Hammer" })
        {
            // A tool missing from the scene gives a null prefab here, and the chained calls then
            // throw.
            foreach (GameObject piece in ZNetScene.instance.GetPrefab(tool).GetComponent<ItemDrop>().m_itemData.m_buildPieces.m_pieces)
            {
                hud.SetupPieceInfo(piece.GetComponent<Piece>());
                Console.WriteLine(tool + " hover: " + hud.m_pieceName + ": " + hud.m_pieceDescription.Replace("\n", " | "));
            }
        }
        foreach (GameObject item in ObjectDB.instance.m_items)
        {
            Console.WriteLine("Tooltip " + item.name + ": " + ItemDrop.ItemData.GetTooltip(item.GetComponent<ItemDrop>().m_itemData, 1, false, 0f).Replace("\n", " | "));
        }
    }

    private static void Print(string what, List<GameObject> prefabs)
    {
        // Names come in list order, and the count in brackets is what the disabled-start tests
        // check.
        Console.WriteLine(what + " (" + prefabs.Count + "): " + string.Join(", ", prefabs.Select(p => p.name)));
    }
}
