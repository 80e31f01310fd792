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

    public void SaveProfile(WBProfile profile)
    {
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
