using System;
using System.Collections.Generic;
using GameRules;
using GameRules.IA;

public class ScenarioManager
{
    public UnitManager m_unitManager;
    public MapManager m_mapManager;
    public ParametersDataLoader m_parametersDataLoader;

    public ArtificialIntelligenceMasterMind MasterMind { get; private set; }
    public List<WBAction> ActionList { get; private set; }
    public ScenarioData LastScenarioData { get; set; }

    public ScenarioLogic GetScenarioLogic()
    {
        throw new NotImplementedException("gap");
    }

    public void AddMultiAction(WBAction action)
    {
        throw new NotImplementedException("gap");
    }
}
