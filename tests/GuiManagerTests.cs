using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameRules.Entity;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;
using Xunit;

// GUIManager jobs through the engine and uniSWF stand-ins, 30 frames a second.
public class GuiManagerTests
{
    /// <summary>
    /// The names of the direct children, in display order.
    /// </summary>
    static string[] Names(DisplayObjectContainer c) { return Enumerable.Range(0, c.numChildren).Select(i => c.getChildAt(i).name).ToArray(); }

    // A clean engine with the manager up, its persistent pages loaded and the US system strings.
    static GUIManager Gui()
    {
        Host.Reset();
        // Switching to FR and back to US empties the string table, so the start reloads it in US.
        LocalstringManager.Instance.SetLanguage(LocalstringManager.SupportedLanguage.FR);
        LocalstringManager.Instance.SetLanguage(LocalstringManager.SupportedLanguage.US);
        Battle.Current = null;
        var gui = GUIManager.Instance;
        // 30 steps is one second at 30 frames a second, enough to load the persistent pages.
        Flow.Steps(30);
        return gui;
    }

    static WBMovieClipOptimized Clip(string name) { return new WBMovieClipOptimized("swf/Test.swf:" + name); }

    [Fact]
    public void PortalStartLoadsPortalAndCommonPagesInDepthOrderWithPortalSound()
    {
        Host.Reset();
        Battle.Current = null;
        new GameObject("Portal").AddComponent<Portal>();
        Flow.Steps(5);
        var gui = GUIManager.Instance;
        // After five frames the portal pages are still loading.
        Assert.False(gui.ScenePagesLoaded);
        Flow.Steps(150);

        Assert.Empty(Host.Errors);
        Assert.True(gui.ScenePagesLoaded);
        Assert.Equal(new[] { "BattleChoicePanel", "ModeChoicePanel", "ScenarioChoicePanel", "PortalMulti_ChoicePanel", "PortalMulti_NewGamePanel",
            "PortalMulti_JoinGamePanel", "PortalMulti_MyGamePanel", "ProfileCreation", "PortalOptionsMenu", "PortalLoadPanel",
            "PortalAccountManagementPanel", "PortalCreditsPanel", "PortalExternalLinks", "CodeActivationPanel", "HeadBarPanel",
            "UserPrefPanel", "SettingsPanel", "PopupAchatPanel", "PopUpPanel", "FadePanel" }, Names(gui.GetStage()));
        // 45 for the persistent pages plus 2 for each of the 20 portal pages, 85 in all.
        Assert.Equal(45 + 20 * 2, TransitionManager.Instance.LoadingScreenInstance.Progress);
        Assert.Equal("WB000", gui.m_soundGUIManager.Directory);
        Assert.Equal(0.65f, gui.m_ambientSound.MaxMusicVolume);
        Assert.Equal("WB000/Sound/ambient/Portal_MainTheme", gui.m_ambientSound.CurrentMusic);
        // Every scenario of the panel's battle is unlocked, so each shows play.
        var scenarios = gui.GetPage<ScenarioChoicePanel>(UniSWFPageId.ScenarioChoicePanel).Root;
        Assert.Equal(new[] { "WB002S01", "WB002S21", "WB002S22" }, Names(scenarios));
        var label = scenarios.getChildByName<MovieClip>("WB002S22").getChildByName<TextField>("label");
        Assert.All(Names(scenarios), n => Assert.Equal("Play", scenarios.getChildByName<MovieClip>(n).getChildByName<TextField>("label").text));
        label.text = "";
        // The refresh rewrites the label from the unlock state, even after it was cleared.
        AndroidPurchaseSystem.Instance.RefreshBuyAndPlayButtons();
        Assert.Equal("Play", label.text);

        // A pool created while the portal is up is dropped with its pages.
        gui.CreateMovieClipPool<WBMovieClip>("swf/Portal.swf:Flag", 1);
        gui.UnloadScenePages(UIPages.Portal);
        Flow.Steps(1);
        // The persistent pages are on the other stage, so unloading the portal empties this one.
        Assert.Equal(0, gui.GetStage().numChildren);
        Assert.Null(gui.GetPage(UniSWFPageId.BattleChoicePanel));
        Assert.Null(gui.GetFadePanel());
        Assert.Throws<KeyNotFoundException>(() => gui.GetMovieClipPooled<WBMovieClip>("swf/Portal.swf:Flag"));
    }

    // Asked at once, the portal pages join the persistent ones' queue; asked again by the portal's
    // start, none is left to queue.
    [Fact]
    public void ScenePagesAskedWhileThePersistentPagesLoadJoinTheirQueue()
    {
        Host.Reset();
        new GameObject("Portal").AddComponent<Portal>();
        var gui = GUIManager.Instance;
        gui.LoadScenePages(UIPages.Portal, string.Empty);
        Flow.Steps(150);
        Assert.Empty(Host.Errors);
        Assert.True(gui.ScenePagesLoaded);
        Assert.NotNull(gui.GetPage(UniSWFPageId.SharedAssetsLibrary).Root);
        Assert.NotNull(gui.GetPage(UniSWFPageId.HeadBarPanel).Root);
        // Progress is 37 here because the portal pages were asked for before the persistent ones
        // finished.
        Assert.Equal(15 + 22, TransitionManager.Instance.LoadingScreenInstance.Progress);
    }

    [Fact]
    public void PortalSoundPlaysBattleThemeOnlyWithCurrentBattleAndBattleNamePatternDecides()
    {
        var gui = Gui();
        Battle.Current = new Battle { ExcelId = "WB002" };
        try
        {
            // Passing true picks the current battle's theme under the portal's sound directory.
            gui.InitializeSound("WB000", null, true);
            Assert.Equal("WB000/Sound/ambient/WB002/theme", gui.m_ambientSound.CurrentMusic);
            // "WB000" is not a battle name, so the portal music is set up even for a battle.
            gui.InitializeSound("WB000", null);
            Assert.Equal("", gui.m_soundGUIManager.Directory);
            Assert.Equal(new[] { "Portal_MainTheme" }, gui.m_ambientSound.Musics);
        }
        finally
        {
            Battle.Current = null;
        }
    }

    [Fact]
    public void InGameLoadsBattleSoundAndQueuesInGameAndCommonPages()
    {
        var gui = Gui();
        var manager = new GameObject("Scene").AddComponent<WBGameSceneManager>();
        // The scene manager is disabled, so only the scenario manager and parameters loader given
        // here exist.
        manager.enabled = false;
        manager.m_scenarioManager = new ScenarioManager();
        manager.m_scenarioManager.m_parametersDataLoader = manager.gameObject.AddComponent<ParametersDataLoader>();

        // The sound is set up at once. The pages are only queued.
        gui.LoadScenePages(UIPages.InGame, "WB002");
        Assert.Equal("", gui.m_soundGUIManager.Directory);
        // In game the music volume is 0.5, against 0.65 on the portal.
        Assert.Equal(0.5f, gui.m_ambientSound.MaxMusicVolume);
        Assert.True(gui.m_ambientSound.m_forceUpdate);
        Assert.Equal(new[] { "Ambient_Battle_01", "Ambient_Battle_02" }, gui.m_ambientSound.Musics);
        Assert.Equal("WB002/Sound/ambient/Ambient_Battle_01", gui.m_ambientSound.CurrentMusic);
        // Queued: the pages exist, load one per step.
        Assert.NotNull(gui.GetPage(UniSWFPageId.IngameMenuBar));
        Assert.Null(gui.GetPage(UniSWFPageId.IngameMenuBar).Root);
        Flow.Steps(200);
        Assert.Empty(Host.Errors);
        Assert.True(gui.ScenePagesLoaded);
        Assert.Equal(24, gui.GetStage().numChildren);
        // One progress point per in-game page on top of the persistent 45: 45 + 24 = 69.
        Assert.Equal(45 + 24, TransitionManager.Instance.LoadingScreenInstance.Progress);

        gui.UnloadScenePages(UIPages.InGame);
        Assert.Equal(0, gui.GetStage().numChildren);
    }

    [Fact]
    public void SplashLoadsDirectlyAndUnloads()
    {
        var gui = Gui();
        gui.LoadScenePages(UIPages.SplashScreen, string.Empty);
        Assert.Equal(new[] { "SplashScreen" }, Names(gui.GetStage()));
        Assert.True(gui.ScenePagesLoaded);
        // The hub is asked for before the splash is unloaded. Unloading Loading destroys the
        // loading screen instance.
        gui.LoadScenePages(UIPages.Hub, string.Empty);
        gui.UnloadScenePages(UIPages.SplashScreen);
        Flow.Steps(1);
        Assert.Equal(0, gui.GetStage().numChildren);
        Assert.Null(gui.GetPage(UniSWFPageId.SplashScreen));
        gui.UnloadScenePages(UIPages.Loading);
        Flow.Steps(1);
        Assert.Null(TransitionManager.Instance.LoadingScreenInstance);
    }

    [Fact]
    public void OneObjectADepthDrawnInOrderPersistentInInsertionOrder()
    {
        var gui = Gui();
        // One object per depth: c asks for depth 5, already held by a, and is not shown, and d at
        // 100 is not shown either. Persistent p goes after the three persistent pages.
        WBMovieClipOptimized a = Clip("a"), b = Clip("b"), c = Clip("c"), d = Clip("d"), p = Clip("p");
        gui.AddDisplayObject(a, 5);
        gui.AddDisplayObject(b, 3);
        gui.AddDisplayObject(c, 5);
        gui.AddDisplayObject(d, 100);
        gui.AddDisplayObject(p, 0, true);
        Assert.Equal(new[] { "b", "a" }, Names(gui.GetStage()));
        Assert.Equal(new[] { "LoadingScreenPanel", "BlackBorder", "SharedAssetsLibrary", "p" }, Names(gui.m_persistentMovieClipOverlayCameraBehaviour.stage));
        b.visible = false;
        // FillGuiTree leaves invisible objects off the stage.
        gui.FillGuiTree(false);
        Assert.Equal(new[] { "a" }, Names(gui.GetStage()));
        gui.CleanPages();
        Assert.Equal(0, gui.GetStage().numChildren);
    }

    [Fact]
    public void UnloadDisplayObjectRemovesListenersAndTweensUnlessSkipped()
    {
        var gui = Gui();
        WBMovieClipOptimized a = Clip("a"), b = Clip("b");
        a.addChild(Clip("art"));
        gui.AddDisplayObject(a, 1);
        gui.AddDisplayObject(b, 2);
        int clicks = 0;
        a.addEventListener(MouseEvent.CLICK, e => clicks++);
        GUIManager.AddTween(a, new Hashtable { { "x", 100f }, { "time", 0.5f } });
        GUIManager.AddTween(b, new Hashtable { { "x", 100f }, { "time", 0.5f } });
        // Without the skip flag, unloading removes the listeners, the children and the tweens, so
        // a stays at x 0. With it, b's 0.5 s tween finishes within the 20 frames.
        gui.UnloadDisplayObject(a);
        gui.UnloadDisplayObject(b, true);
        Flow.Steps(20);
        Assert.Equal(0, gui.GetStage().numChildren);
        a.dispatchEvent(new MouseEvent(MouseEvent.CLICK));
        Assert.Equal(0, clicks);
        Assert.Equal(0, a.numChildren);
        Assert.Equal(0f, a.x);
        Assert.Equal(100f, b.x);
    }

    [Fact]
    public void PoolsAreKeyedByAddressAndSuffix()
    {
        var gui = Gui();
        const string unit = "swf/Ingame.swf:Unit";
        gui.CreateMovieClipPool<WBMovieClip>(unit, 2);
        gui.CreateMovieClipPool<WBMovieClip>(unit, 1, "_b");
        var first = gui.GetMovieClipPooled<WBMovieClip>(unit);
        var second = gui.GetMovieClipPooled<WBMovieClip>(unit);
        var other = gui.GetMovieClipPooled<WBMovieClip>(unit, "_b");
        // Pools are keyed by address plus suffix, so the three clips differ. A pooled clip is
        // named after its address.
        Assert.Equal(3, new[] { first, second, other }.Distinct().Count());
        Assert.Equal(unit, first.name);
        // A reset hands the pool out again from its first clip.
        gui.ResetMovieClipPool(unit);
        Assert.Same(first, gui.GetMovieClipPooled<WBMovieClip>(unit));
        // An unknown suffix throws instead of creating a pool.
        Assert.Throws<KeyNotFoundException>(() => gui.GetMovieClipPooled<WBMovieClip>(unit, "_c"));
        gui.UnloadAllMovieClipPool();
        Assert.Throws<KeyNotFoundException>(() => gui.GetMovieClipPooled<WBMovieClip>(unit));
    }

    [Fact]
    public void AutoScaleFollowsTheShorterSide()
    {
        var gui = Gui();
        var stage = gui.GetStage();
        Screen.width = 1920; Screen.height = 1080;
        gui.AutoScale(stage);
        Assert.Equal(1.40625f, stage.scaleX);
        Screen.width = 1280; Screen.height = 1024;
        gui.AutoScale(stage);
        Assert.Equal(1.25f, stage.scaleY);
    }

    [Fact]
    public void BackgroundPictureByScreenRatioPlacedAndResized()
    {
        var gui = Gui();
        Screen.width = 1920; Screen.height = 1080;
        var panel = new ImgContainer(Clip("Background"));
        new Sprite { x = 50 }.addChild(panel.Root);
        panel.Root.srcWidth = 1024;
        // A 16:9 screen picks the _16_9 picture.
        gui.LoadPictureAsBackground(panel, "Textures/Backgrounds/", "portal");
        Assert.Equal("Textures/Backgrounds/portal_16_9", panel.Root.getChildAt(0).name);
        gui.PlacePanelAtOrigin(panel);
        // The panel's x cancels its parent's offset of 50.
        Assert.Equal(-50f, panel.Root.x);
        gui.ResizePanel(panel);
        Assert.Equal(1080f, panel.Root.getChildAt(0).height);
        // The picture is scaled to the screen height of 1080 and centred: 960 - 512 = 448, where
        // 512 is half its source width.
        Assert.Equal(1920f * 0.5f - 512f, panel.Root.getChildAt(0).x);
    }

    [Fact]
    public void ResetVolatileCameraMovesListenersToANewStage()
    {
        var gui = Gui();
        var old = gui.GetStage();
        var button = gui.GetPage(UniSWFPageId.BlackBorder).Root.getChildByName<MovieClip>("button");
        // Listeners move to the new stage: a MOUSE_UP on the old stage no longer releases the
        // button, but one on the new stage does. One volatile camera remains beside the persistent
        // one.
        gui.ResetVolatileCamera();
        Flow.Steps(1);
        Assert.NotSame(old, gui.GetStage());
        button.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_DOWN));
        old.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_UP));
        Assert.Equal("down", button.currentLabel);
        gui.GetStage().dispatchEvent(new MouseEvent(MouseEvent.MOUSE_UP));
        Assert.Equal("up", button.currentLabel);
        Assert.Single(gui.GetComponentsInChildren<MovieClipOverlayCameraBehaviour>(), c => c != gui.m_persistentMovieClipOverlayCameraBehaviour);
    }

    [Fact]
    public void StageUpReleasesPressedButtonsOfVisiblePagesOnly()
    {
        var gui = Gui();
        var shown = gui.GetPage(UniSWFPageId.BlackBorder).Root.getChildByName<MovieClip>("button");
        var hidden = gui.GetPage(UniSWFPageId.SharedAssetsLibrary).Root.getChildByName<MovieClip>("button");
        // A hidden page keeps its pressed button when the stage's up arrives.
        gui.GetPage(UniSWFPageId.SharedAssetsLibrary).Root.visible = false;
        shown.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_DOWN));
        hidden.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_DOWN));
        Assert.Equal("down", shown.currentLabel);
        gui.m_persistentMovieClipOverlayCameraBehaviour.stage.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_UP));
        Assert.Equal("up", shown.currentLabel);
        Assert.Equal("down", hidden.currentLabel);
    }

    [Fact]
    public void IngameMessageShowsItsTextsThenFades()
    {
        var gui = Gui();
        gui.LoadPage(UniSWFPageId.IngameMessagePanel);
        // About 1.7 s (50 steps) after a 1 s display, the message has faded to alpha 0.
        gui.DisplayIngameMessage("WB000TRASYS005", "WB000TRASYS006", 1f);
        var root = gui.GetPage(UniSWFPageId.IngameMessagePanel).Root;
        Assert.Equal("Turn sent", root.getChildByName<TextField>("message").text);
        Assert.Equal(1f, root.alpha);
        Flow.Steps(50);
        Assert.Equal(0f, root.alpha);
    }

    [Fact]
    public void RetinaNamesFollowDpi()
    {
        Gui();
        Assert.Equal("button", GUIManager.RetinaAssetName("button"));
        // At 326 dpi asset names get the @2x suffix.
        Screen.dpi = 326;
        Assert.Equal("button@2x", GUIManager.RetinaAssetName("button"));
    }
}
