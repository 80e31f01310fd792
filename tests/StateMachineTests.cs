using System;
using System.Collections.Generic;
using Xunit;

// The rules of StateMachine that the ActionManager and InputManager flows rest on.
public class StateMachineTests
{
    const int A = 0, B = 1, C = 2, Inter = 3;
    readonly StateMachine m_sm = new StateMachine();
    readonly List<string> m_log = new List<string>();
    readonly Dictionary<string, Action> m_hooks = new Dictionary<string, Action>();

    public StateMachineTests()
    {
        UnityEngine.Host.Reset();
        foreach (int id in new[] { A, B, C, Inter })
        {
            int s = id;
            m_sm.AddState(s, () => Hit("enter" + s), () => Hit("update" + s), () => Hit("exit" + s));
        }
    }

    void Hit(string evt)
    {
        m_log.Add(evt);
        // Hooks let a test call into the machine from inside a callback.
        if (m_hooks.TryGetValue(evt, out var hook)) hook();
    }

    string Log()
    {
        string s = string.Join(" ", m_log);
        // Clearing makes each check see only the events since the previous one.
        m_log.Clear();
        return s;
    }

    [Fact]
    public void Transition_ExitsOldBeforeEnteringNew_AndKeepsOldAsLastState()
    {
        m_sm.SetState(A);
        // During exit, GetState still reports the old state.
        m_hooks["exit0"] = () => Assert.Equal(A, m_sm.GetState());
        m_sm.SetState(B);
        Assert.Equal("enter0 exit0 enter1", Log());
        Assert.Equal(A, m_sm.GetLastState());
        // The previous state is still reported while the new state updates.
        m_hooks["update1"] = () => Assert.Equal(A, m_sm.GetLastState());
        m_sm.Update();
        Assert.Equal("update1", Log());
    }

    [Fact]
    public void SameState_IsIgnored_UnlessRefreshed()
    {
        m_sm.SetState(A);
        // The first entry is discarded, so an empty log shows the repeat did nothing.
        Log();
        m_sm.SetState(A);
        Assert.Equal("", Log());
        m_sm.SetState(A, true);
        Assert.Equal("exit0 enter0", Log());
    }

    [Fact]
    public void RequestFromUpdate_WaitsForTheUpdateToEnd_LastWins()
    {
        m_sm.SetState(A);
        // Both requests wait until the update returns; only the last one, C, is entered, and B is
        // never entered or exited.
        m_hooks["update0"] = () => { m_sm.SetState(B); m_sm.SetState(C); m_log.Add("after"); };
        m_sm.Update();
        Assert.Equal("enter0 update0 after exit0 enter2", Log());
        m_sm.Update();
        Assert.Equal("update2", Log());
    }

    [Fact]
    public void Intermediate_ReportsFinalDestinationDuringExit_AndCanReenterCurrentState()
    {
        // The intermediate state moves to its recorded destination on its first update.
        m_hooks["update3"] = () => m_sm.SetState(m_sm.StateAfterIntermediate);
        m_sm.SetState(A);
        int next = -1;
        // Exit of A reports the final destination, A, not the intermediate state.
        m_hooks["exit0"] = () => next = m_sm.GetNextStateForCurrentState();
        m_sm.SetStateWithIntermediateState(A, Inter);
        Assert.Equal(A, next);
        Assert.Equal(Inter, m_sm.GetState());
        m_sm.Update();
        // The second update runs the re-entered state A.
        m_sm.Update();
        Assert.Equal("enter0 exit0 enter3 update3 exit3 enter0 update0", Log());
        m_sm.SetStateWithIntermediateState(B, Inter, false);
        m_sm.Update();
        m_sm.Update();
        Assert.Equal(B, m_sm.GetState());
    }

    [Fact]
    public void Reset_ForgetsStatesAndCurrent_WithoutExit()
    {
        m_sm.SetState(A);
        m_sm.Reset();
        // Reset drops the old callbacks without calling exit0, so the new entry callback is the
        // only one left.
        m_sm.AddState(A, () => Hit("enterNew"), () => { }, () => { });
        m_sm.SetState(A);
        Assert.Equal("enter0 enterNew", Log());
    }
}
