using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StoreTests
{
    static readonly string Normandy = IAPList.BattleIdProductIdMap[IAPList.NORMANDY_PID];

    // The store singletons outlive Host.Reset: each test starts them afresh, saving under an emptied temp folder.
    static string Fresh()
    {
        // Nulling each static field that holds its own type makes the next Instance build a new
        // object.
        foreach (var t in new[] { typeof(LockableContentManager), typeof(PurchasableContentManager), typeof(FileManager), typeof(AndroidPurchaseSystem) })
            foreach (var f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (f.FieldType == t) f.SetValue(null, null);
        // The trailing separator is needed because file names are appended straight onto the save
        // path.
        var dir = Path.Combine(Path.GetTempPath(), "store-test") + Path.DirectorySeparatorChar;
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        FileManager.Instance.m_singleplayerSavePath = dir;
        return dir + "ApplicationData.wb";
    }

    [Fact]
    public void InitLockableContent_UnlocksCatalogueScenariosOfBothFactionsOnce()
    {
        Host.Reset(); Fresh();
        AndroidPurchaseSystem.Instance.InitializeAllScenarios();
        Assert.Equal(new[] { "WB002S01", "WB002S21", "WB002S22" }, LockableContentManager.Instance.ExcelIdUnlocked);
        Assert.Equal("S21", LockableContentManager.Instance.LastFreeScenario);
        // It reports unlocked even though it is absent from ExcelIdUnlocked.
        Assert.True(LockableContentManager.Instance.IsContentUnlocked("WB009S01"));
    }

    [Fact]
    public void MissingCatalogue_Throws()
    {
        Host.Reset();
        var root = Host.ResourcesRoot;
        // No catalogue exists under the temp folder; finally restores the real root for later
        // tests.
        Host.ResourcesRoot = Path.GetTempPath();
        try { Assert.Throws<KeyNotFoundException>(() => LockableContentManager.Instance.InitLockableContent()); }
        finally { Host.ResourcesRoot = root; Host.Reset(); }
    }

    [Fact]
    public void RecordedPurchase_IsSavedThenUnlocksItsBattle()
    {
        Host.Reset(); var file = Fresh();
        var store = AndroidPurchaseSystem.Instance;
        store.InitializeIAPSystem();
        GoogleIAB.RecordTestPurchase(Normandy);
        store.GetAllInfosFromGoogle();
        // The file holds exactly one line per recorded purchase.
        Assert.Equal(new[] { Normandy }, File.ReadAllLines(file));
        store.GetPurchasedContentFromFile();
        store.UnlockPurchasedContent();
        // The purchased id comes first, then its battle, WB002.
        Assert.Equal(new[] { Normandy, "WB002" }, LockableContentManager.Instance.ExcelIdUnlocked);
    }

    [Fact]
    public void UnlockPurchasedContent_RefreshesLoadedScenarioChoicePanel()
    {
        Host.Reset(); Fresh();
        LocalstringManager.Instance.SetLanguage(LocalstringManager.SupportedLanguage.US);
        LocalstringManager.Instance.initPortal();
        GUIManager.Instance.LoadPage(UniSWFPageId.ScenarioChoicePanel);
        var label = GUIManager.Instance.GetPage<ScenarioChoicePanel>(UniSWFPageId.ScenarioChoicePanel).Root
            .getChildByName<pumpkin.display.MovieClip>("WB002S21").getChildByName<pumpkin.text.TextField>("label");
        // Setting "Buy" first means "Play" can only come from the refresh.
        label.text = "Buy";
        AndroidPurchaseSystem.Instance.purchasedPIDs.Add(Normandy);
        AndroidPurchaseSystem.Instance.GetAllLocalPurchasableContent();
        AndroidPurchaseSystem.Instance.UnlockPurchasedContent();
        Assert.Equal("Play", label.text);
    }

    // The Portal's start starts the store: billing (unpaid), the catalogue's scenarios, then the purchases
    // saved in the file, which are unlocked (an unknown product id is skipped) and saved again.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PortalStart_StartsStore_UnlocksSavedPurchases(bool saved)
    {
        Host.Reset(); var file = Fresh();
        if (saved)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, new[] { "unknown.product", Normandy });
            // An old timestamp lets the last check tell whether the file was written again.
            File.SetLastWriteTimeUtc(file, new DateTime(2000, 1, 1));
        }
        new GameObject("Portal").AddComponent<Portal>();
        var console = Console.Out;
        var log = new StringWriter();
        // Console output is captured to check the billing log; finally restores it even when the
        // step throws.
        Console.SetOut(log);
        try { Host.Step(1f / 30f); } finally { Console.SetOut(console); }

        Assert.Empty(Host.Errors);
        Assert.Contains("GoogleIAB stand-in: billing started\nLog: InitIAP> owned in the store: 0 of 2 products", log.ToString());
        var catalogue = new[] { "WB002S01", "WB002S21", "WB002S22" };
        // Saved entries follow the catalogue in file order, then WB002.
        Assert.Equal(saved ? catalogue.Concat(new[] { "unknown.product", Normandy, "WB002" }) : catalogue, LockableContentManager.Instance.ExcelIdUnlocked);
        // With no saved file, none is written.
        Assert.Equal(saved, File.Exists(file) && File.GetLastWriteTimeUtc(file).Year > 2000);
    }
}
