using GameRules;
using pumpkin.display;
using pumpkin.events;
using UnityEngine;
using Xunit;

// Gestures through InputManagerUnity.Instance (from Prefabs/InputManagerUnity: TimeForValidation 0.3,
// PressClickTimeValidation 0.5, MinDragDistance 0.1), one engine frame at 30 fps per call.
public class InputTests : FlowTests
{
    const float Dt = 1f / 30f;

    /// <summary>
    /// Each touch's fingerId is its index. The step that follows updates the InputManager that is
    /// returned.
    /// </summary>
    static InputManager Frame(params Vector2[] touches)
    {
        var t = new Touch[touches.Length];
        for (int i = 0; i < t.Length; i++) t[i] = new Touch { position = touches[i], fingerId = i };
        Input.SetTouches(t);
        var im = InputManagerUnity.Instance.InputManager;
        Host.Step(Dt);
        return im;
    }

    // Releases and counts the frames until the click is validated (-1 if none within a second).
    static int ReleaseUntilClick(out InputManager im)
    {
        // 30 frames is one second.
        for (int n = 1; n <= 30; n++)
        {
            im = Frame();
            if (im.HasClicked || im.HasDoubleClicked) return n;
        }
        im = null;
        return -1;
    }

    // The first pressed frame moves the input into its click state, the second counts the press.
    [Theory]
    [InlineData(2, true)]
    [InlineData(3, false)]
    public void TapGivesClickAtItsPositionAfterValidationTime(int pressFrames, bool leftMouse)
    {
        Host.Reset();
        var p = new Vector2(300, 200);
        Input.mousePosition = p;
        Input.SetMouseButton(0, leftMouse);
        // With the left mouse the press comes from Input.mousePosition; otherwise it comes from a
        // touch at p.
        for (int i = 0; i < pressFrames; i++) { if (leftMouse) Frame(); else Frame(p); }
        Input.SetMouseButton(0, false);
        int n = ReleaseUntilClick(out var im);
        Assert.True(im.HasClicked);
        Assert.False(im.HasDoubleClicked);
        Assert.Equal(new Vector2(300, 200), im.LastClickPos);
        // The click is validated 0.3 s (TimeForValidation) after release, within about a frame and
        // a half: 9 or 10 frames.
        Assert.InRange(n * Dt, 0.3f, 0.3f + 1.5f * Dt);
        // A click is reported for one frame only.
        Assert.False(Frame().HasClicked);
    }

    [Fact]
    public void TwoTapsWithinValidationTimeGiveDoubleClick()
    {
        Host.Reset();
        Frame(new Vector2(300, 200)); Frame(new Vector2(300, 200));
        Frame(); Frame();
        // A second tap 2 px and 1 px away, inside the 0.3 s, makes a double click at the second
        // tap's position.
        Frame(new Vector2(302, 201)); Frame(new Vector2(302, 201));
        ReleaseUntilClick(out var im);
        Assert.True(im.HasDoubleClicked);
        Assert.False(im.HasClicked);
        Assert.Equal(new Vector2(302, 201), im.LastClickPos);
    }

    [Fact]
    public void HoldingValidatesTheClickWhilePressedThenWaitsForRelease()
    {
        Host.Reset();
        var p = new Vector2(100, 100);
        int n = 0;
        InputManager im;
        // A press held past PressClickTimeValidation (0.5 s) validates the click while still down.
        // Up to 60 frames are tried.
        do { im = Frame(p); n++; } while (!im.HasClicked && n < 60);
        Assert.True(im.HasClicked);
        Assert.Equal(p, im.LastClickPos);
        Assert.InRange(n * Dt, 0.5f, 0.5f + 2.5f * Dt);
        for (int i = 0; i < 10; i++) Assert.False(Frame(p).HasClicked);
        // The click already given while held means the release gives none.
        Assert.Equal(-1, ReleaseUntilClick(out im));
    }

    [Fact]
    public void MovingPastMinDragDistanceDragsWithSmoothedDelta()
    {
        Host.Reset();
        var p = new Vector2(100, 100);
        Frame(p); Frame(p);
        InputManager im = null;
        // 20 px per frame. The smoothed delta stays between 1 and 19, below the raw 20.
        for (int i = 1; i <= 4; i++) im = Frame(p + new Vector2(20 * i, 0));
        Assert.True(im.IsDragging);
        Assert.InRange(im.DeltaPos.x, 1f, 19f);
        Assert.Equal(im.DeltaPos.x / Screen.width, im.DeltaPosRatio.x, 5);
        float last = im.DeltaPos.x;
        im = Frame();
        Assert.False(im.IsDragging);
        // After release the delta decays without reaching zero, and a drag ends without a click.
        Assert.InRange(im.DeltaPos.x, 0.01f, last);
        Assert.Equal(-1, ReleaseUntilClick(out im));
    }

    [Fact]
    public void TwoTouchesZoomAndRotate()
    {
        Host.Reset();
        Frame(new Vector2(400, 400), new Vector2(600, 400));
        var im = Frame(new Vector2(390, 400), new Vector2(610, 400));
        Assert.True(im.IsZooming);
        // The spread grows from 200 to 220 px: 20 px in one frame gives 20 * Dt.
        Assert.Equal(20f * Dt, im.ZoomSpeed, 3);
        // The pair turned 10 degrees counter-clockwise about its midpoint, same spread.
        var v = new Vector2(-220f * Mathf.Cos(10f * Mathf.Deg2Rad), -220f * Mathf.Sin(10f * Mathf.Deg2Rad)) / 2f;
        var c = new Vector2(500, 400);
        im = Frame(c + v, c - v);
        Assert.True(im.IsRotating);
        Assert.Equal(10f, im.DeltaAngle, 1);
        Assert.Equal(0f, im.ZoomSpeed, 3);
        Assert.Equal(c, im.MultiTouchAveragePos);
    }

    [Fact]
    public void HighDensityScreenHalvesThePinch()
    {
        Host.Reset();
        Screen.dpi = 300;
        Frame(new Vector2(400, 400), new Vector2(600, 400));
        Assert.Equal(0f, Frame(new Vector2(400, 400), new Vector2(600, 400)).ZoomSpeed, 3);
        // At 300 dpi the same 20 px spread gives 10 * Dt, half the speed.
        Assert.Equal(10f * Dt, Frame(new Vector2(390, 400), new Vector2(610, 400)).ZoomSpeed, 3);
    }

    [Fact]
    public void MoveWithinMinDragDistanceStaysAClick()
    {
        Host.Reset();
        var p = new Vector2(100, 100);
        Frame(p); Frame(p);
        // A move of (8,5) starts no drag, and the click stays at the press point.
        Assert.False(Frame(p + new Vector2(8, 5)).IsDragging);
        Assert.False(Frame(p + new Vector2(8, 5)).IsDragging);
        Assert.True(ReleaseUntilClick(out var im) > 0);
        Assert.Equal(p, im.LastClickPos);
    }

    [Fact]
    public void RightMouseRotatesAndWheelZooms()
    {
        Host.Reset();
        Input.SetMouseButton(1, true);
        Input.mousePosition = new Vector3(500, 300, 0);
        Frame();
        Input.mousePosition = new Vector3(505, 300, 0);
        var im = Frame();
        Assert.True(im.IsRotating);
        // Moving 5 px right gives -10 degrees: -2 per pixel.
        Assert.Equal(-10f, im.DeltaAngle, 3);
        Input.SetAxis("Mouse ScrollWheel", 0.1f);
        im = Frame();
        Assert.True(im.IsZooming);
        // A wheel step of 0.1 gives zoom speed 1, and -0.1 gives -1.
        Assert.Equal(1f, im.ZoomSpeed);
        Input.SetAxis("Mouse ScrollWheel", -0.1f);
        Assert.Equal(-1f, Frame().ZoomSpeed);
        Input.SetMouseButton(1, false);
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Assert.False(Frame().IsRotating);
    }

    [Fact]
    public void PressOnAPageHoldsInputUntilGUIManagerReleasesIt()
    {
        Host.Reset();
        var gui = GUIManager.Instance;
        // 30 frames load the persistent pages.
        for (int i = 0; i < 30; i++) Frame();
        var page = gui.GetPage(UniSWFPageId.BlackBorder);
        Assert.True(page.Root.visible);
        var button = page.Root.getChildByName<MovieClip>("button");
        var p = new Vector2(200, 200);
        Frame(p);
        // The down bubbles from the button to its page (pressed look) and to the stage (UI state).
        button.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_DOWN));
        Assert.Equal("down", button.currentLabel);
        for (int i = 1; i <= 20; i++)
        {
            var im = Frame(p + new Vector2(10 * i, 0));
            // While the page holds the press, a 200 px move gives neither a click nor a drag.
            Assert.False(im.HasClicked || im.IsDragging);
        }
        Assert.Equal("down", button.currentLabel);
        // No touch left: GUIManager.LateUpdate leaves the UI state and sends StageUp to the visible
        // pages, and the release gives no map click.
        Assert.Equal(-1, ReleaseUntilClick(out var none));
        Assert.Equal("up", button.currentLabel);
        // Once released, the input gives map clicks again.
        Frame(p); Frame(p);
        Assert.True(ReleaseUntilClick(out var after) > 0);
        Assert.Equal(p, after.LastClickPos);
    }

    // The start's drag and pinch in a battle: the camera follows the mouse and the spreading touches zoom it in.
    [Fact]
    public void DragMovesAndPinchZoomsTheBattleCamera()
    {
        Flow.Start("WB002S01", ScenarioConstants.Faction.AXIS);
        var camera = Flow.Scene.m_cameraController;
        Vector3 start = camera.transform.position;
        Input.SetMouseButton(0, true);
        // The mouse drags 200 px left over 11 frames. The camera moves between 1 and 4.4 in x,
        // with z unchanged.
        for (int i = 0; i <= 10; i++) { Input.mousePosition = new Vector2(500 - 20 * i, 400); Frame(); }
        Input.SetMouseButton(0, false);
        Frame();
        Assert.InRange(camera.transform.position.x - start.x, 1f, 4.4f);
        Assert.Equal(start.z, camera.transform.position.z);
        // The touches spread from 100 px apart to 300 px apart.
        for (int i = 0; i <= 10; i++) Frame(new Vector2(462 - 10 * i, 384), new Vector2(562 + 10 * i, 384));
        Frame();
        Assert.InRange(camera.CurrentProfileLerp, 0.2f, 0.5f);
    }

    // The start's press over a stack's hex: the down on the control puts the input in its UI state, so
    // the control gets its click and the map none.
    [Fact]
    public void PressOverTheMapIsNotAHexClick()
    {
        Flow.Start("WB002S01", ScenarioConstants.Faction.AXIS);
        var control = Flow.Page(UniSWFPageId.IngameMenuBar).Root.getChildByName<MovieClip>("camera");
        DisplayObject stage = control;
        while (stage.parent != null) stage = stage.parent;
        // The mouse is over the stack at (1,4), where a map click would select it, yet the state
        // stays SelectionState.
        Input.mousePosition = Camera.main.WorldToScreenPoint(Flow.Scene.m_mapManager.GetGraphicHexagonByCoord(new MapCoordinate(1, 4)).transform.position);
        Input.SetMouseButton(0, true);
        control.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_DOWN)); Frame();
        stage.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_UP)); Frame();
        control.dispatchEvent(new MouseEvent(MouseEvent.CLICK)); Frame();
        Input.SetMouseButton(0, false);
        Flow.Steps(15);
        Assert.True(Flow.Scene.m_cameraController.IsOn2DCamera());
        Assert.Equal(ActionManager.ActionStates.SelectionState, Flow.State);
    }
}
