using System;
using System.Collections.Generic;

/// <summary>
/// States keyed by int, each with enter, update and exit handlers.
/// </summary>
public class StateMachine
{
    private class State
    {
        public Action OnEnter;
        public Action Update;
        public Action OnExit;
    }

    private Dictionary<int, State> m_states = new Dictionary<int, State>();
    private Dictionary<int, int> m_plannedStates = new Dictionary<int, int>();
    private int m_currentState = -1;
    private int m_lastState = -1;
    private int m_nextState = -1;
    private bool m_hasRequest;
    private int m_requestedState;
    private int m_requestedDestination;
    private bool m_requestRefresh;
    private bool m_inHandler;
    private int m_stateAfterIntermediate = -1;

    public int StateAfterIntermediate
    {
        get { return m_stateAfterIntermediate; }
    }

    public void AddState(int id, Action onEnter, Action update, Action onExit)
    {
        m_states[id] = new State { OnEnter = onEnter, Update = update, OnExit = onExit };
    }

    public void SetState(int id)
    {
        SetState(id, false);
    }

    /// <summary>
    /// Without refresh, a request for the current state does nothing; with it, the state is exited
    /// and entered again.
    /// </summary>
    public void SetState(int id, bool refresh)
    {
        Request(id, id, refresh);
    }

    public void SetStateWithIntermediateState(int destination, int intermediate)
    {
        SetStateWithIntermediateState(destination, intermediate, false);
    }

    public void SetStateWithIntermediateState(int destination, int intermediate, bool refresh)
    {
        m_stateAfterIntermediate = destination;
        Request(intermediate, destination, refresh);
    }

    public void SetNextPlannedStateFor(int state, int next)
    {
        m_plannedStates[state] = next;
    }

    /// <summary>
    /// Plans are kept after use.
    /// </summary>
    public void SetNextStatePlanned()
    {
        SetState(m_plannedStates[m_currentState]);
    }

    public int GetState()
    {
        return m_currentState;
    }

    public int GetLastState()
    {
        return m_lastState;
    }

    /// <summary>
    /// During a transition (in OnExit), its final destination, past any intermediate state.
    /// </summary>
    public int GetNextStateForCurrentState()
    {
        return m_nextState;
    }

    public void Update()
    {
        ApplyRequests();
        if (m_currentState != -1)
        {
            m_inHandler = true;
            try
            {
                m_states[m_currentState].Update();
            }
            finally
            {
                m_inHandler = false;
            }
            ApplyRequests();
        }
    }

    public void Reset()
    {
        m_states.Clear();
        m_plannedStates.Clear();
        m_currentState = -1;
        m_lastState = -1;
        m_nextState = -1;
        m_hasRequest = false;
        m_stateAfterIntermediate = -1;
    }

    private void Request(int id, int destination, bool refresh)
    {
        m_hasRequest = true;
        m_requestedState = id;
        m_requestedDestination = destination;
        m_requestRefresh = refresh;
        // Outside the handlers a request takes effect at once; from a handler it waits until the
        // handler returns (the last request wins), then Update() applies it before returning.
        if (!m_inHandler)
        {
            ApplyRequests();
        }
    }

    private void ApplyRequests()
    {
        m_inHandler = true;
        try
        {
            while (m_hasRequest)
            {
                m_hasRequest = false;
                if (m_requestedState == m_currentState && !m_requestRefresh)
                {
                    continue;
                }
                int id = m_requestedState;
                m_nextState = m_requestedDestination;
                if (m_currentState != -1)
                {
                    m_states[m_currentState].OnExit();
                }
                m_lastState = m_currentState;
                m_currentState = id;
                m_states[id].OnEnter();
            }
        }
        finally
        {
            m_inHandler = false;
        }
    }
}
