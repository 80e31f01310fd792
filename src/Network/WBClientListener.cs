using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// Hands the game server's answers to the callbacks subscribed for their operation and return code.
/// </summary>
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

    private class Subscription
    {
        public Action<OperationResponse> Callback;
        public OperationCode Operations;
        public ReturnCode ReturnCode;
    }

    private List<Subscription> m_subscriptions = new List<Subscription>();

    /// <summary>
    /// Saves the profile on the game server; without a connection there is nothing to save to.
    /// </summary>
    public void SaveProfile(WBProfile profile)
    {
        if (!WBPhotonClient.Instance.IsLogged)
        {
            return;
        }
        Dictionary<byte, object> parameters = new Dictionary<byte, object>();
        parameters[ParameterCode.Profile] = profile.Save();
        WBPhotonClient.Instance.Send(OperationCode.SaveProfile, parameters);
    }

    public void CloseGame(int gameId)
    {
        Dictionary<byte, object> parameters = new Dictionary<byte, object>();
        parameters[ParameterCode.GameId] = gameId;
        WBPhotonClient.Instance.Send(OperationCode.EndGame, parameters);
    }

    public void SubscribeToPhotonClient(Action<OperationResponse> callback, OperationCode operations, ReturnCode returnCode)
    {
        Subscription subscription = new Subscription();
        subscription.Callback = callback;
        subscription.Operations = operations;
        subscription.ReturnCode = returnCode;
        m_subscriptions.Add(subscription);
    }

    public void UnSubscribeToPhotonClient(Action<OperationResponse> callback)
    {
        m_subscriptions.RemoveAll(delegate(Subscription s) { return s.Callback == callback; });
    }

    // Each callback subscribed for the answer's operation and return code, in the order subscribed.
    public void OnOperationResponse(OperationResponse response)
    {
        foreach (Subscription s in m_subscriptions.ToArray())
        {
            if ((s.Operations & (OperationCode)response.OperationCode) != 0 && (short)s.ReturnCode == response.ReturnCode)
            {
                s.Callback(response);
            }
        }
    }
}
