using System;
using ExitGames.Client.Photon;

public class WBClientListener
{
    private static WBClientListener m_instance = null;

    public static WBClientListener Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new WBClientListener();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Saves the profile on the game server; without a connection there is nothing to save to.
    /// </summary>
    public void SaveProfile(WBProfile profile)
    {
        if (!WBPhotonClient.Instance.IsLogged)
        {
            return;
        }
        throw new NotImplementedException("gap");
    }

    public void CloseGame(int gameId)
    {
        throw new NotImplementedException("gap");
    }

    public void SubscribeToPhotonClient(Action<OperationResponse> callback, OperationCode operations, ReturnCode returnCode)
    {
        throw new NotImplementedException("gap");
    }

    public void UnSubscribeToPhotonClient(Action<OperationResponse> callback)
    {
        throw new NotImplementedException("gap");
    }
}
