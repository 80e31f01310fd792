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

    public void ResetTryConnect()
    {
        throw new NotImplementedException("gap");
    }

    public void SendNextTurn(int gameId, List<WBAction> actionList, int grade, bool isEndGame)
    {
        throw new NotImplementedException("gap");
    }
}
