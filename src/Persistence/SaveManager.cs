using System;
using GameRules;

public class SaveManager
{
    private static SaveManager m_instance = null;

    public static SaveManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new SaveManager();
            }
            return m_instance;
        }
    }

    public void SaveGame(ScenarioLogic scenarioLogic, string slot, int hour, int minute, int day, int month, int year, string turnLabel)
    {
        throw new NotImplementedException("gap");
    }
}
