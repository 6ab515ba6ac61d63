// Small working replacement for ZalneNexTweaks (zalnenex.tweaks), the plug-in that ZalneNex Tools depends on
// and which can't be had: only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ZalneNexBalance
{
    // The kill switch: BepInEx/config/ZalneNexTweaks.disable.txt lists the switched-off plug-ins, one guid a line.
    public static class Kill
    {
        public static bool IsOff(string guid)
        {
            string file = Path.Combine(Paths.ConfigPath, "ZalneNexTweaks.disable.txt");
            return File.Exists(file) && File.ReadAllLines(file).Any(line => line.Trim() == guid);
        }

        public static bool Off(string guid, ManualLogSource log)
        {
            if (!IsOff(guid)) { return false; }
            log.LogInfo(guid + " is switched off in ZalneNexTweaks.disable.txt.");
            return true;
        }
    }

    // Patches one hook class at a time and counts what became of each.
    public class HookReport
    {
        private readonly ManualLogSource log;
        private readonly string name;
        private int patched, skipped, failed;

        public HookReport(ManualLogSource log, string name) { this.log = log; this.name = name; }

        public void Patch(Harmony harmony, Type patchClass)
        {
            // Harmony patches nothing where the class's Prepare says no.
            if (harmony.CreateClassProcessor(patchClass).Patch().Count == 0) { skipped++; } else { patched++; }
        }

        public void Failed(Type patchClass, Exception ex)
        {
            failed++;
            log.LogWarning("Hook " + patchClass.Name + " failed: " + ex.Message);
        }

        public void Summary() { log.LogInfo(name + ": " + patched + " hook classes patched, " + skipped + " skipped, " + failed + " failed."); }
    }

    public static class ModSplit
    {
        // Which plug-in registered each prefab.
        private static readonly Dictionary<GameObject, string> owners = new Dictionary<GameObject, string>();

        public static bool WmatLoaded { get { return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "WhichModAddedThis"); } }

        // Runs the action for guid and records what it added to ZNetScene and the database as guid's.
        public static void Shell(string guid, ManualLogSource log, ObjectDB db, Action action)
        {
            List<GameObject>[] lists = new[] { ZNetScene.instance?.m_prefabs, (db ?? ObjectDB.instance)?.m_items }.Where(l => l != null).ToArray();
            List<GameObject>[] before = lists.Select(l => l.ToList()).ToArray();
            action();
            List<GameObject> added = lists.SelectMany((l, i) => l.Except(before[i])).Distinct().ToList();
            added.ForEach(prefab => owners[prefab] = guid);
            if (added.Count > 0) { log.LogInfo("Registered " + string.Join(", ", added.Select(p => p.name)) + "."); }
        }

        public static void LabelPiece(string guid, Hud hud, Piece piece)
        {
            if (Labels(guid, piece.gameObject)) { hud.m_pieceDescription += Label(guid); }
        }

        public static void LabelTooltip(string guid, ItemDrop.ItemData item, bool crafting, ref string tooltip)
        {
            if (Labels(guid, item.m_dropPrefab)) { tooltip += Label(guid); }
        }

        public static MethodBase TooltipMethod()
        {
            return AccessTools.Method(typeof(ItemDrop.ItemData), "GetTooltip", new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int) });
        }

        private static bool Labels(string guid, GameObject prefab)
        {
            return prefab != null && owners.TryGetValue(prefab, out string owner) && owner == guid && !WmatLoaded;
        }

        private static string Label(string guid) { return "\nMod: " + Chainloader.PluginInfos[guid].Metadata.Name; }
    }

    public static class HoeTiers
    {
        public static void RegisterScene(ZNetScene scene) { Prefabs.RegisterItem(scene, "Bronze hoe", "A hoe of bronze.", "Hoe"); }
        public static void Apply(ObjectDB db) { Prefabs.Apply(db, "Bronze hoe"); }
    }

    // What the registrations share.
    internal static class Prefabs
    {
        // The piece table of the vanilla tool that the new prefabs build on.
        internal static PieceTable BuildPieces(ZNetScene scene, string tool)
        {
            GameObject prefab = scene.GetPrefab(tool) ?? throw new InvalidOperationException("the game has no " + tool + " prefab");
            return prefab.GetComponent<ItemDrop>().m_itemData.m_buildPieces;
        }

        internal static GameObject AddOnce(List<GameObject> list, GameObject prefab)
        {
            GameObject had = list.Find(p => p.name == prefab.name);
            if (had != null) { return had; }
            list.Add(prefab);
            return prefab;
        }

        // The item's prefab, on the vanilla one whose piece table it builds from (on none where baseName is null).
        internal static void RegisterItem(ZNetScene scene, string name, string description, string baseName)
        {
            if (scene.GetPrefab(name) != null) { return; }
            PieceTable pieces = baseName == null ? null : BuildPieces(scene, baseName);
            scene.m_prefabs.Add(Assets.NewItem(name, description, pieces));
        }

        internal static void Apply(ObjectDB db, string name)
        {
            GameObject prefab = ZNetScene.instance?.GetPrefab(name);
            if (prefab != null && !db.m_items.Contains(prefab)) { db.m_items.Add(prefab); }
        }

        // Pieces go into the scene and into the piece table of the vanilla tool that builds them.
        internal static void RegisterPieces(ZNetScene scene, string tool, params GameObject[] pieces)
        {
            List<GameObject> table = BuildPieces(scene, tool).m_pieces;
            foreach (GameObject piece in pieces) { AddOnce(table, AddOnce(scene.m_prefabs, piece)); }
        }
    }
}

namespace ZalneNexCultivator
{
    public static class BlackCultivator
    {
        public static void RegisterScene(ZNetScene scene) { ZalneNexBalance.Prefabs.RegisterItem(scene, "Black metal cultivator", "A cultivator of black metal.", "Cultivator"); }
        public static void Apply(ObjectDB db) { ZalneNexBalance.Prefabs.Apply(db, "Black metal cultivator"); }
    }
}

namespace ZalneNexTerrain
{
    public static class SmoothTool
    {
        public static void Register(ZNetScene scene, bool flag)
        {
            if (scene == null) { return; }
            ZalneNexBalance.Prefabs.RegisterPieces(scene, "Hoe", Assets.NewPiece("Smooth ground", "Smooths the ground."), Assets.NewPiece("Smooth ground (wide)", "Smooths a wide area of ground."));
        }
    }

    public static class WaterPieces
    {
        public static void Register(ZNetScene scene)
        {
            ZalneNexBalance.Prefabs.RegisterPieces(scene, "Hammer", Assets.NewPiece("Steel water", "A steel water trough."), Assets.NewPiece("Stone water", "A stone water basin."));
        }
    }
}

namespace ZalneNexQoL
{
    public static class MapItem
    {
        public static void RegisterScene(ZNetScene scene) { ZalneNexBalance.Prefabs.RegisterItem(scene, "Map", "A map of the explored world.", null); }
        public static void Apply(ObjectDB db) { ZalneNexBalance.Prefabs.Apply(db, "Map"); }
    }
}
