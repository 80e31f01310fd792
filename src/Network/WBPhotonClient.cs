using System;
using System.Collections.Generic;
using GameRules;
using GameRules.IA;

public class WBPhotonClient
{
    private static WBPhotonClient m_instance = null;

    public static WBPhotonClient Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new WBPhotonClient();
            }
            return m_instance;
        }
    }

    public bool IsLogged;

    // Connection attempts made since the last reset.
    private int m_connectionTries;

    /// <summary>
    /// The connection retries start from zero.
    /// </summary>
    public void ResetTryConnect()
    {
        m_connectionTries = 0;
    }

    public void SendNextTurn(int gameId, List<WBAction> actionList, int grade, bool isEndGame)
    {
        throw new NotImplementedException("gap");
    }
}
