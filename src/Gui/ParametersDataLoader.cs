using UnityEngine;
using GameRules;

// Loads the parameter table (a ';'-separated text asset) on first use.
public class ParametersDataLoader : MonoBehaviour
{
    public string m_parametersFile = "Data/Parameters";

    private ParametersData m_parametersData;

    public ParametersData ParametersData
    {
        get
        {
            if (m_parametersData == null)
            {
                m_parametersData = new ParametersData(ResourceManager.Instance.LoadText(m_parametersFile));
            }
            return m_parametersData;
        }
    }
}
