/*
 * Hooks item, tool and piece registration onto game startup so it runs when ZNetScene, ObjectDB
 * and the local player come up, and adds a label line to build hovers and item tooltips. Every
 * registration postfix passes its work as a delegate to ModSplit.Shell, along with this plugin's
 * GUID and log. Each one catches any exception and logs it as a warning, so the game's own method
 * is not broken. ToolsPlugin.Awake must run first: it sets the shared Log that every postfix uses,
 * checks the switches, then applies each patch class one at a time through HookReport.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using ZalneNexBalance;
using ZalneNexCultivator;
using ZalneNexTerrain;
using HarmonyLib;
using UnityEngine;

namespace VelviRen //v1.0.5
{
    // Registers the hoe tools, the Bronze hoe, the black metal cultivator, the map item and the water
    // pieces into ZNetScene/ObjectDB. The code itself lives in ZalneNexTweaks, which registers them
    // instead when this plugin cannot.
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_ToolsSmooth
    {
        /// <summary>
        /// Last makes this postfix run after the First and Low postfixes this plugin also adds to
        /// ZNetScene.Awake. So the smooth tools come after the water pieces and the hoe, cultivator
        /// and map scene entries.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(ZNetScene __instance)
        {
            // The ObjectDB argument is null here, unlike the hoe, cultivator and map postfixes on
            // ObjectDB. The exception is appended whole, so the warning includes its stack trace.
            try { ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, null, delegate { SmoothTool.Register(__instance, false); }); }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Smooth tools could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_ToolsSmooth
    {
        [HarmonyPriority(Priority.Last)]
        private static void Postfix()
        {
            try
            {
                // Awake passes no scene, so this reads ZNetScene.instance at call time and passes
                // whatever scene exists at that moment.
                ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, null,
                    delegate { SmoothTool.Register(ZNetScene.instance, false); });
            }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Smooth tools could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    [HarmonyPatch(typeof(Player), "OnSpawned")]
    internal static class Player_OnSpawned_ToolsSmooth
    {
        private static void Postfix(Player __instance)
        {
            // Only the local player's spawn triggers another attempt; spawns of any other Player
            // return at once.
            if (__instance != Player.m_localPlayer) { return; }
            try
            {
                ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, null,
                    delegate { SmoothTool.Register(ZNetScene.instance, false); });
            }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Smooth tools could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    // Bronze hoe - shell-gated exactly like the smooth tools above.
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_ToolsHoe
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ObjectDB __instance)
        {
            // The ObjectDB being awakened is passed both to Shell and to Apply, unlike the
            // ZNetScene postfixes, which give Shell null.
            try { ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, __instance, delegate { HoeTiers.Apply(__instance); }); }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Bronze hoe could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    /// <summary>
    /// Patching CopyOtherDB as well means Apply runs again on the same ObjectDB after that method
    /// finishes, not only after Awake.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB_ToolsHoe
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ObjectDB __instance)
        {
            try { ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, __instance, delegate { HoeTiers.Apply(__instance); }); }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Bronze hoe could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_ToolsHoe
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ZNetScene __instance)
        {
            try
            {
                ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, null, delegate
                {
                    // The scene side is registered first. Apply follows only if an ObjectDB
                    // already exists; otherwise the ObjectDB.Awake postfix above applies the hoe
                    // when it runs.
                    HoeTiers.RegisterScene(__instance);
                    if (ObjectDB.instance != null) { HoeTiers.Apply(ObjectDB.instance); }
                });
            }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Bronze hoe could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    // Steel + stone water pieces.
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_ToolsWater
    {
        /// <summary>
        /// First puts the water pieces ahead of this plugin's other ZNetScene.Awake postfixes,
        /// which use Low or Last.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static void Postfix(ZNetScene __instance)
        {
            // Unlike the other postfixes, this one logs only ex.Message, so its warning carries no
            // stack trace.
            try { ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, null, delegate { WaterPieces.Register(__instance); }); }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Water pieces could not be registered (ZalneNexTweaks will): " + ex.Message); }
        }
    }

    // Mod label line on the build hover and in item tooltips.
    [HarmonyPatch(typeof(Hud), "SetupPieceInfo")]
    internal static class Hud_SetupPieceInfo_ToolsLabel
    {
        /// <summary>
        /// Runs after Hud.SetupPieceInfo has built the hover, passing the hovered piece on to
        /// ModSplit.LabelPiece.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Hud __instance, Piece piece) { ModSplit.LabelPiece(ToolsPlugin.GUID, __instance, piece); }
    }

    [HarmonyPatch]
    internal static class ItemData_GetTooltip_ToolsLabel
    {
        /// <summary>
        /// If ModSplit.TooltipMethod returns null, Prepare returns false and Harmony skips this
        /// whole class, so no tooltip label is added.
        /// </summary>
        private static bool Prepare() { return ModSplit.TooltipMethod() != null; }
        private static MethodBase TargetMethod() { return ModSplit.TooltipMethod(); }

        [HarmonyPriority(Priority.Last)]
        private static void Postfix(ItemDrop.ItemData __0, bool __2, ref string __result)
        {
            ModSplit.LabelTooltip(ToolsPlugin.GUID, __0, __2, ref __result);
        }
    }

    // ------------------------------------------------------------------ plugin

    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency(TweaksGuid, TweaksMinVersion)]
    [BepInDependency("zalnenex.terrainsmooth", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Searica.Valheim.TerrainTools", BepInDependency.DependencyFlags.SoftDependency)]
    public class ToolsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// GUID names the Harmony instance and is the key for the kill switch, every Shell call and
        /// both label calls.
        /// </summary>
        public const string GUID = "zalnenex.tools";
        public const string NAME = "ZalneNex Tools";
        public const string VERSION = "1.0.5";
        /// <summary>
        /// This is the hard dependency: BepInEx will not load this plugin unless zalnenex.tweaks
        /// 2.0.8 or later is present. The two soft dependencies only make this load after those
        /// plugins when they are installed.
        /// </summary>
        internal const string TweaksGuid = "zalnenex.tweaks";
        internal const string TweaksMinVersion = "2.0.8";

        /// <summary>
        /// Set in Awake before any patch is applied, so no postfix can run while it is still null.
        /// </summary>
        internal static ManualLogSource Log;

        private void Awake()
        {
            // Assigned before the switch checks, so Log is set even when the plugin turns itself
            // off.
            Log = Logger;
            // Master kill switch first: when this plugin is switched off, none of its patches run.
            if (Kill.Off(GUID, Logger))
            {
                // Disabling the component and returning before the Harmony instance is created
                // means none of the patch classes below are ever applied.
                enabled = false;
                return;
            }
            // zalnenex.terrainsmooth switched off stands this whole plugin down with it.
            if (Kill.IsOff("zalnenex.terrainsmooth"))
            {
                // Another plugin's off switch has the same effect: nothing is patched and nothing
                // is registered.
                Logger.LogWarning("zalnenex.terrainsmooth is switched off in ZalneNexTweaks.disable.txt - ZalneNex Tools stands down with it (no tools registered).");
                enabled = false;
                return;
            }
            Harmony harmony = new Harmony(GUID);
            // Per-hook fault isolation.
            HookReport hooks = new HookReport(Logger, NAME);
            // Patch classes are applied by name, not by scanning the assembly. A new patch class
            // does nothing until it is listed here; all fifteen in this file are listed.
            Register(harmony, hooks, typeof(ZNetScene_Awake_ToolsSmooth));
            Register(harmony, hooks, typeof(ObjectDB_Awake_ToolsSmooth));
            Register(harmony, hooks, typeof(Player_OnSpawned_ToolsSmooth));
            Register(harmony, hooks, typeof(ObjectDB_Awake_ToolsHoe));
            Register(harmony, hooks, typeof(ObjectDB_CopyOtherDB_ToolsHoe));
            Register(harmony, hooks, typeof(ZNetScene_Awake_ToolsHoe));
            Register(harmony, hooks, typeof(ObjectDB_Awake_ToolsCult));
            Register(harmony, hooks, typeof(ObjectDB_CopyOtherDB_ToolsCult));
            Register(harmony, hooks, typeof(ZNetScene_Awake_ToolsCult));
            // The map item, registered like the Bronze hoe.
            Register(harmony, hooks, typeof(ObjectDB_Awake_ToolsMap));
            Register(harmony, hooks, typeof(ObjectDB_CopyOtherDB_ToolsMap));
            Register(harmony, hooks, typeof(ZNetScene_Awake_ToolsMap));
            // Steel + stone water pieces.
            Register(harmony, hooks, typeof(ZNetScene_Awake_ToolsWater));
            // The hover and tooltip label lines (code lives in ZalneNexTweaks).
            Register(harmony, hooks, typeof(Hud_SetupPieceInfo_ToolsLabel));
            Register(harmony, hooks, typeof(ItemData_GetTooltip_ToolsLabel));
            // Called after the last Register, so it covers every hook attempted above, whether or
            // not it failed.
            hooks.Summary();
            // ModSplit.WmatLoaded only picks which of two wordings describes the label line; it
            // changes nothing that gets patched.
            Logger.LogInfo("ZalneNex Tools " + VERSION + " loaded: registers the ZalneNex hoe tools and the Bronze hoe (code in ZalneNexTweaks; label line " + (ModSplit.WmatLoaded ? "from WhichModAddedThis" : "printed by this plugin") + ").");
        }

        /// <summary>
        /// Wrapping hooks.Patch means an exception from one class goes to hooks.Failed and Awake
        /// goes on to the next class.
        /// </summary>
        private static void Register(Harmony h, HookReport hooks, Type patch)
        {
            try { hooks.Patch(h, patch); }
            catch (Exception ex) { hooks.Failed(patch, ex); }
        }
    }

    // Black metal cultivator - shell-gated like the Bronze hoe.
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_ToolsCult
    {
        /// <summary>
        /// Low matches the hoe and map postfixes on ObjectDB.Awake, and all of them run ahead of
        /// any Last postfix there.
        /// </summary>
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ObjectDB __instance)
        {
            try { ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, __instance, delegate { BlackCultivator.Apply(__instance); }); }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Black metal cultivator could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB_ToolsCult
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ObjectDB __instance)
        {
            // As with the hoe, Apply runs again after CopyOtherDB on the same ObjectDB.
            try { ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, __instance, delegate { BlackCultivator.Apply(__instance); }); }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Black metal cultivator could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_ToolsCult
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ZNetScene __instance)
        {
            try
            {
                ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, null, delegate
                {
                    BlackCultivator.RegisterScene(__instance);
                    // The scene entry comes first. Apply runs here only if an ObjectDB already
                    // exists; otherwise ObjectDB_Awake_ToolsCult covers it.
                    if (ObjectDB.instance != null) { BlackCultivator.Apply(ObjectDB.instance); }
                });
            }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Black metal cultivator could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    // The map item - shell-gated exactly like the Bronze hoe above.
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_ToolsMap
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ObjectDB __instance)
        {
            // The map item's code is in the ZalneNexQoL namespace, but it goes through Shell and
            // the same warning pattern as the hoe.
            try { ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, __instance, delegate { ZalneNexQoL.MapItem.Apply(__instance); }); }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Map item could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB_ToolsMap
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ObjectDB __instance)
        {
            try { ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, __instance, delegate { ZalneNexQoL.MapItem.Apply(__instance); }); }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Map item could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_ToolsMap
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(ZNetScene __instance)
        {
            try
            {
                ModSplit.Shell(ToolsPlugin.GUID, ToolsPlugin.Log, null, delegate
                {
                    ZalneNexQoL.MapItem.RegisterScene(__instance);
                    // The scene entry comes first. Apply runs only if an ObjectDB is already up;
                    // otherwise ObjectDB_Awake_ToolsMap applies the map item later.
                    if (ObjectDB.instance != null) { ZalneNexQoL.MapItem.Apply(ObjectDB.instance); }
                });
            }
            catch (Exception ex) { ToolsPlugin.Log.LogWarning("Map item could not be registered (ZalneNexTweaks will): " + ex); }
        }
    }
}
