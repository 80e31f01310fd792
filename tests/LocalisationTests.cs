using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// LocalstringManager over src/Resources (Localization/, WB000/Localization/, WB002/Localization/).
public class LocalisationTests
{
    // Every id the code asks for (GetLocalstring, DisplayIngameMessage, title bands,
    // tutorials), WB002 being the battle.
    static readonly string[] CodeIds = (
        "TRACRT013 TRACRT023 TRACRT025 TRAGEN017 TRAIBP002 TRAIBP004 TRAIGM001 TRAIGM002 TRAIGM005 " +
        "TRAIGM006 TRAIGM009 TRAIGM010 TRAIQP002 TRASMT003 TRASYS005 TRASYS006 TRASYS007 TRASYS008 " +
        "TRASYS009 TRASYS010 TRASYS014 TRAUCT011 TRAUCT012 TRAUCT023 TRAUCT027 TRAUCT028 TRAUCT031 " +
        "TUTTUT001 TUTTUT002 TUTTUT003 TUTTUT004 TUTTUT005 TUTTUT006 TUTTUT010 TUTTUT011 TUTTUT012 " +
        "TUTTUT014 TUTTUT015 TUTTUT016 TUTTUT019 TUTTUT021 TUTTUT023 TUTTUT024 TUTTUT025 TUTTUT026 " +
        "TUTTUT029 TUTTUT030 TUTTUT032 TUTTUT033 TUTTUT034 TUTTUT036 TUTTUT040 TUTTUT041 TUTTUT042 TUTTUT045"
        ).Split(' ');

    // The program's LocalstringManager lives for the whole process; each test starts a new one.
    static LocalstringManager Fresh(SystemLanguage language)
    {
        // Must be set before Instance builds the manager, because that is when the language is
        // picked.
        Application.systemLanguage = language;
        // Clears the private static instance so the next Instance call builds a new manager. The
        // field is named by string, so renaming it fails only when the test runs.
        typeof(LocalstringManager).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return LocalstringManager.Instance;
    }

    // Error and exception lines the engine's Debug writes while the action runs.
    static List<string> Errors(Action action)
    {
        var saved = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        // Restored in finally so a failing assert inside the action doesn't leave the console
        // redirected for later tests.
        try { action(); } finally { Console.SetOut(saved); }
        // Splits on '\n' only, so a line ending in "\r\n" keeps its '\r'. Only lines starting
        // "Error:" or "Exception:" are kept.
        return new List<string>(Array.FindAll(log.ToString().Split('\n'), l => l.StartsWith("Error:") || l.StartsWith("Exception:")));
    }

    [Theory]
    [InlineData(SystemLanguage.French, LocalstringManager.SupportedLanguage.FR)]
    [InlineData(SystemLanguage.German, LocalstringManager.SupportedLanguage.US)]
    public void LanguageFollowsSystemLanguageAndIsSaved(SystemLanguage system, LocalstringManager.SupportedLanguage expected)
    {
        Host.Reset();
        var loc = Fresh(system);
        // German has no language of its own here and falls back to US.
        Assert.Equal(expected, loc.CurrentLanguage);
        // The saved value is the enum's int, under "SavedLanguage".
        Assert.Equal((int)expected, PlayerPrefs.GetInt("SavedLanguage"));
        // The next start keeps the saved language, whatever the system's.
        Assert.Equal(expected, Fresh(SystemLanguage.Spanish).CurrentLanguage);
    }

    [Theory]
    [InlineData(SystemLanguage.English, "Turn sent", "Play")]
    public void InitsLoadTheirFilesWithEveryIdTheCodeAsksFor(SystemLanguage system, string turnSent, string play)
    {
        Host.Reset();
        var loc = Fresh(system);
        var errors = Errors(() =>
        {
            loc.InitSystemTrad();
            Assert.Equal(turnSent, loc.GetLocalstring("WB000TRASYS006"));
            // Portal strings are added on top: the system string still resolves at the next check.
            loc.initPortal();
            Assert.Equal(play, loc.GetLocalstring("WB000TRAPOR002"));
            Assert.Equal(turnSent, loc.GetLocalstring("WB000TRASYS006"));
            // Loading the battle drops the portal strings. A lookup of one returns "" and logs the
            // single expected error.
            loc.initBattle("WB002");
            Assert.Equal("", loc.GetLocalstring("WB000TRAPOR002"));
        });
        // Only the portal lookup may fail; the system and battle lookups must log nothing.
        Assert.Equal(new[] { "Error: GetLocalstring> Fail to get WB000TRAPOR002" }, errors);
        // Each id must resolve under WB000 after the battle load, to a value that is neither empty
        // nor the untranslated placeholder.
        foreach (var id in CodeIds)
            Assert.DoesNotMatch("^$|NOT YET TRANSLATED", loc.GetLocalstring("WB000" + id));
        Assert.NotEqual("", loc.GetLocalstring("WB002TRAGEN002"));
        Assert.NotEqual("", loc.GetLocalstring("WB002TRAGEN003"));
        Assert.NotEqual("", loc.GetLocalstring("WB002TRASCE001"));
    }

    [Fact]
    public void CampTitleReplacesPercentDWithTheTranslatedCamp()
    {
        Host.Reset();
        var loc = Fresh(SystemLanguage.French);
        loc.initBattle("WB002");
        // The second id's text replaces %d in the first. In French, WB002TRAGEN002 gives "Axe", so
        // the result is "Tour : Axe".
        Assert.Equal("Tour : Axe", loc.GetLocalstring("WB000TRAIBP002", "WB002TRAGEN002"));
        Assert.Equal("Tour : Alliés", loc.GetLocalstring("WB000TRAIBP002", "WB002TRAGEN003"));
    }

    [Fact]
    public void MissingFileThrows()
    {
        Host.Reset();
        var loc = Fresh(SystemLanguage.English);
        // An unknown battle prefix throws; it is not logged and skipped.
        Assert.Throws<KeyNotFoundException>(() => loc.initBattle("WB099"));
    }

    [Fact]
    public void EntryRules()
    {
        Host.Reset();
        var loc = Fresh(SystemLanguage.Spanish);
        // A unique folder per run, so runs can't read each other's files.
        string saved = Host.ResourcesRoot, root = Path.Combine(Path.GetTempPath(), "loca-" + Guid.NewGuid());
        Directory.CreateDirectory(Path.Combine(root, "Localization"));
        // "A" duplicates (the first is kept), "B" is empty (placeholder), id "0" is skipped, "C"
        // lacks a separator (parse error), and "D" has a no-break space, which is read as a plain
        // space.
        File.WriteAllText(Path.Combine(root, "Localization", "SystemLoca_ES.txt"),
            "A;;first\nB;;\n0;;skipped\nA;;second\nC;short\nD;;x\u00A0y\n");
        Host.ResourcesRoot = root;
        try
        {
            var loadErrors = Errors(loc.InitSystemTrad);
            Assert.Equal("first", loc.GetLocalstring("A"));
            Assert.Contains(loadErrors, e => e.Contains("Value already added: A first"));
            Assert.Contains(loadErrors, e => e.Contains("Error in parsing localstring : C;short"));
            Assert.Equal("B NOT YET TRANSLATED", loc.GetLocalstring("B"));
            Assert.Equal("x y", loc.GetLocalstring("D"));
            var missing = Errors(() => Assert.Equal("", loc.GetLocalstring("0")));
            Assert.Equal(new[] { "Error: GetLocalstring> Fail to get 0" }, missing);
        }
        finally
        {
            // Restored before deleting so later tests read the real resources even when an assert
            // failed.
            Host.ResourcesRoot = saved;
            Directory.Delete(root, true);
        }
    }

    // The start sets the device's language before the Portal is made; its scenario buttons follow it.
    [Theory]
    [InlineData(SystemLanguage.French, "Jouer")]
    public void PortalStartShowsScenarioButtonsInTheDeviceLanguage(SystemLanguage system, string play)
    {
        Host.Reset();
        Fresh(system);
        try
        {
            new GameObject("Portal").AddComponent<Portal>();
            Flow.Steps(150);
            Assert.Empty(Host.Errors);
            var scenarios = GUIManager.Instance.GetPage<ScenarioChoicePanel>(UniSWFPageId.ScenarioChoicePanel).Root;
            Assert.Equal(3, scenarios.numChildren);
            for (int i = 0; i < scenarios.numChildren; i++)
                Assert.Equal(play, ((pumpkin.display.MovieClip)scenarios.getChildAt(i)).getChildByName<pumpkin.text.TextField>("label").text);
        }
        finally
        {
            // The manager is static, so the next test starts from English whatever happened here.
            Fresh(SystemLanguage.English);
        }
    }
}
