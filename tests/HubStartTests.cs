using System.Linq;
using UnityEngine;
using Xunit;

public class HubStartTests
{
    [Fact]
    public void HubStartLoadsPersistentPagesAndSystemStrings()
    {
        Host.Reset();
        // Changing language empties the string table: the start loads it again, in US.
        LocalstringManager.Instance.SetLanguage(LocalstringManager.SupportedLanguage.FR);
        LocalstringManager.Instance.SetLanguage(LocalstringManager.SupportedLanguage.US);
        new GameObject("Hub").AddComponent<Hub>();
        // 30 steps is one second at 30 frames a second.
        Flow.Steps(30);

        Assert.Empty(Host.Errors);
        var gui = GUIManager.Instance;
        Assert.True(gui.ScenePagesLoaded);
        var stage = gui.m_persistentMovieClipOverlayCameraBehaviour.stage;
        Assert.Equal(new[] { "LoadingScreenPanel", "BlackBorder", "SharedAssetsLibrary" },
            Enumerable.Range(0, stage.numChildren).Select(i => stage.getChildAt(i).name));
        // The persistent pages sit on the persistent camera's stage, while the volatile stage
        // stays empty. Progress reaches 45 after them.
        Assert.Equal(0, gui.GetStage().numChildren);
        Assert.Equal(45, TransitionManager.Instance.LoadingScreenInstance.Progress);
        Assert.Equal(30, Application.targetFrameRate);
        // GUIManager.LateUpdate asked for the input manager, which came from its prefab.
        Assert.Equal(0.3f, ((InputManagerUnity)Object.FindObjectOfType(typeof(InputManagerUnity))).m_inputConfiguration.TimeForValidation);
        Assert.Equal("Turn sent", LocalstringManager.Instance.GetLocalstring("WB000TRASYS006"));
    }
}
