using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using VelviRen;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using ZalneNexBalance;

/// <summary>
/// Sorting by method name runs Job1 to Job9 in order and WhichModAddedThisLoadedMeansNoLabel last;
/// that test leaves a dynamic assembly in the process for good, which turns the labels off for
/// anything after it.
/// </summary>
public class ByName : ITestCaseOrderer
{
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase { return testCases.OrderBy(t => t.TestMethod.Method.Name); }
}

// Harmony's patches and a loaded assembly stay for the whole process: the plug-in is loaded once, as the
// host does, after the two starts that the disable file switches off, and the tests run in name order.
[TestCaseOrderer("ByName", "tests")]
public class Jobs
{
    private const string Items = "Black metal cultivator, Bronze hoe, Cultivator, Hammer, Hoe, Map";
    private static readonly string Killed, StoodDown, Loaded;

    static Jobs()
    {
        // Each start rewrites the disable file: naming zalnenex.tools or zalnenex.terrainsmooth
        // leaves the plug-in off, and the empty file, written last, leaves it loaded for every
        // later test.
        Killed = Start("zalnenex.tools");
        StoodDown = Start("zalnenex.terrainsmooth");
        Loaded = Start("");
    }

    [Fact]
    public void Job1_LoadPatchesEachHookClassAndReportsTheFailedOnes()
    {
        Assert.Contains("[Info   :ZalneNex Tools] ZalneNex Tools: 15 hook classes patched, 0 skipped, 0 failed.", Loaded);
        Assert.Contains("ZalneNex Tools 1.0.5 loaded", Loaded);
        // A fresh HookReport counts only the three registrations below, so the summary reads one
        // of each: NoTarget names a method that does not exist and fails, NotPrepared's Prepare
        // returns false and is skipped, and Working patches Target.
        HookReport hooks = new HookReport(new ManualLogSource("Test"), "Test");
        MethodInfo register = typeof(ToolsPlugin).GetMethod("Register", BindingFlags.NonPublic | BindingFlags.Static);
        string log = Capture(() =>
        {
            foreach (Type patch in new[] { typeof(NoTarget), typeof(NotPrepared), typeof(Working) }) { register.Invoke(null, new object[] { new Harmony("test"), hooks, patch }); }
            hooks.Summary();
        });
        Assert.Contains("Hook NoTarget failed", log);
        Assert.Contains("Test: 1 hook classes patched, 1 skipped, 1 failed.", log);
    }

    [Fact]
    public void Job2_KillSwitchPatchesAndRegistersNothing()
    {
        Assert.Contains("zalnenex.tools is switched off in ZalneNexTweaks.disable.txt.", Killed);
        AssertOff(Killed);
    }

    [Fact]
    public void Job3_TerrainSmoothSwitchedOffStandsDown()
    {
        Assert.Contains("[Warning:ZalneNex Tools] zalnenex.terrainsmooth is switched off", StoodDown);
        AssertOff(StoodDown);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void Job4_GameStartRegistersEachOnceInEitherOrder(bool sceneFirst)
    {
        // Clearing both instances makes the assertions read only the objects made here, and the
        // lists must come out the same whichever of ZNetScene and ObjectDB wakes first.
        ZNetScene.instance = null;
        ObjectDB.instance = null;
        if (sceneFirst) { new GameObject("_ZNetScene").AddComponent<ZNetScene>(); }
        ObjectDB db = new GameObject("_GameMain").AddComponent<ObjectDB>();
        if (!sceneFirst) { new GameObject("_ZNetScene").AddComponent<ZNetScene>(); }
        Assert.Equal("Black metal cultivator, Bronze hoe, Cultivator, Hammer, Hoe, Map, Smooth ground, Smooth ground (wide), Steel water, Stone water", Sorted(ZNetScene.instance.m_prefabs));
        Assert.Equal(Items, Sorted(db.m_items));
    }

    [Fact]
    public void Job5_CopyOtherDBKeepsTheItems()
    {
        new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        ObjectDB db = new GameObject("_GameMain").AddComponent<ObjectDB>();
        // The copy source is a bare ObjectDB whose list holds only the three vanilla prefabs from
        // its field initializer, so the plug-in's items are present after the copy only if it adds
        // them back.
        db.CopyOtherDB(new ObjectDB());
        Assert.Equal(Items, Sorted(db.m_items));
    }

    [Fact]
    public void Job6_OnlyTheLocalPlayersSpawnRegistersTheSmoothTools()
    {
        // Set by hand, so the list starts with just the three vanilla prefabs and every addition
        // comes from the spawns below; the remote player's spawn must add nothing.
        ZNetScene.instance = new ZNetScene();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        new GameObject("Remote").AddComponent<Player>().OnSpawned();
        Assert.Equal("Cultivator, Hammer, Hoe", Sorted(ZNetScene.instance.m_prefabs));
        Player.m_localPlayer.OnSpawned();
        Assert.Equal("Cultivator, Hammer, Hoe, Smooth ground, Smooth ground (wide)", Sorted(ZNetScene.instance.m_prefabs));
    }

    [Fact]
    public void Job7_HoverLabelsThisPluginsPiecesOnly()
    {
        Program.StartGame();
        // The vanilla Path keeps its plain text; only the plug-in's two smooth pieces get the mod
        // line.
        Assert.Equal(new[] { "Paves the ground.", "Smooths the ground.\nMod: ZalneNex Tools", "Smooths a wide area of ground.\nMod: ZalneNex Tools" }, HoeHovers());
    }

    [Fact]
    public void Job8_TooltipLabelsThisPluginsItemsOnly()
    {
        Program.StartGame();
        Assert.Equal("A hoe of bronze.\nMod: ZalneNex Tools", Tooltip("Bronze hoe"));
        Assert.Equal("Levels and paves the ground.", Tooltip("Hoe"));
    }

    [Fact]
    public void Job9_AFailingRegistrationLeavesTheOthers()
    {
        // Taking Cultivator out of the shared vanilla list makes the Black metal cultivator's
        // registration throw; finally puts it back at index 1, between Hoe and Hammer, so later
        // tests see the list unchanged.
        GameObject cultivator = Assets.Vanilla.Find(p => p.name == "Cultivator");
        Assets.Vanilla.Remove(cultivator);
        try
        {
            string log = Capture(() => new GameObject("_ZNetScene").AddComponent<ZNetScene>());
            Assert.Contains("[Warning:ZalneNex Tools] Black metal cultivator could not be registered (ZalneNexTweaks will): System.InvalidOperationException: the game has no Cultivator prefab", log);
            Assert.Equal("Bronze hoe, Hammer, Hoe, Map, Smooth ground, Smooth ground (wide), Steel water, Stone water", Sorted(ZNetScene.instance.m_prefabs));
        }
        finally { Assets.Vanilla.Insert(1, cultivator); }
    }

    [Fact]
    public void WhichModAddedThisLoadedMeansNoLabel()
    {
        Program.StartGame();
        // An assembly of this name now shows as loaded and the plug-in adds no mod line; built
        // with Run access it cannot be unloaded, which is why this test sorts last.
        AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("WhichModAddedThis"), AssemblyBuilderAccess.Run);
        Assert.Equal(new[] { "Paves the ground.", "Smooths the ground.", "Smooths a wide area of ground." }, HoeHovers());
        Assert.Equal("A hoe of bronze.", Tooltip("Bronze hoe"));
    }

    [HarmonyPatch(typeof(Hud), "NoSuchMethod")]
    private static class NoTarget
    {
        private static void Postfix() { }
    }

    [HarmonyPatch(typeof(Hud), "SetupPieceInfo")]
    private static class NotPrepared
    {
        private static bool Prepare() { return false; }
        private static void Postfix() { }
    }

    [HarmonyPatch(typeof(Jobs), nameof(Target))]
    private static class Working
    {
        private static void Postfix() { }
    }

    private static void Target() { }

    private static string Start(string disabled)
    {
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "ZalneNexTweaks.disable.txt"), disabled);
        return Capture(Program.Main);
    }

    // Disabled, nothing patched, nothing but the vanilla prefabs when the game starts.
    private static void AssertOff(string start)
    {
        Assert.Contains("ToolsPlugin enabled: False", start);
        Assert.DoesNotContain("hook classes", start);
        Assert.Contains("ZNetScene after the local player's spawn (3)", start);
        Assert.Contains("ObjectDB after CopyOtherDB (3)", start);
    }

    private static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // Console.Out is restored even when the action throws, so later output does not end up in
        // this writer.
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>
    /// Ordinal order keeps the expected strings independent of culture, and a name that is a prefix
    /// sorts first, as Smooth ground before Smooth ground (wide).
    /// </summary>
    private static string Sorted(List<GameObject> prefabs) { return string.Join(", ", prefabs.Select(p => p.name).OrderBy(n => n, StringComparer.Ordinal)); }

    private static IEnumerable<string> HoeHovers()
    {
        Hud hud = new GameObject("Hud").AddComponent<Hud>();
        // The one Hud is reused, so each piece's description is read straight after its own
        // SetupPieceInfo.
        return ZNetScene.instance.GetPrefab("Hoe").GetComponent<ItemDrop>().m_itemData.m_buildPieces.m_pieces.Select(p => { hud.SetupPieceInfo(p.GetComponent<Piece>()); return hud.m_pieceDescription; }).ToList();
    }

    private static string Tooltip(string item) { return ItemDrop.ItemData.GetTooltip(ZNetScene.instance.GetPrefab(item).GetComponent<ItemDrop>().m_itemData, 1, false, 0f); }
}
