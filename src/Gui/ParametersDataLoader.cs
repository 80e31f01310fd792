using System.Collections.Generic;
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
                TextAsset file = Resources.Load(m_parametersFile) as TextAsset;
                if (null == file)
                {
                    throw new KeyNotFoundException(string.Format("Unable to load resource: {0}", m_parametersFile));
                }
                m_parametersData = new ParametersData(file.text);
            }
            return m_parametersData;
        }
    }
}
