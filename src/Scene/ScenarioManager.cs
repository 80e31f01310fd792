using System.Collections.Generic;
using GameRules;
using GameRules.Entity;
using GameRules.IA;

/// <summary>
/// The scenario being played: its rules (ScenarioLogic) with the parameter table, the map and the
/// stacks built from it (the stacks once the map is in the scene), the AI, and the actions played this impulsion.
/// </summary>
public class ScenarioManager
{
    public UnitManager m_unitManager;
    public MapManager m_mapManager;
    public ParametersDataLoader m_parametersDataLoader;

    private ScenarioLogic m_scenarioLogic;

    public ArtificialIntelligenceMasterMind MasterMind { get; private set; }
    public List<WBAction> ActionList { get; private set; }
    public ScenarioData LastScenarioData { get; set; }

    /// <summary>
    /// The scenario of PersistantSceneObjectHandler.ScenarioId, from its m_scenarioData when that is
    /// set (a save or a multiplayer game) and else from the scenario file,
    /// played by PersistantSceneObjectHandler.PlayerFaction (in hot seat by the side that moves first).
    /// </summary>
    public void Load(ParametersDataLoader parametersDataLoader)
    {
        m_parametersDataLoader = parametersDataLoader;
        string scenarioId = Battle.Current.ExcelId + PersistantSceneObjectHandler.Instance.ScenarioId;
        ScenarioData scenarioData = PersistantSceneObjectHandler.Instance.m_scenarioData;
        if (scenarioData == null)
        {
            scenarioData = ScenarioData.Load(scenarioId);
            scenarioData.PlayerFaction = PersistantSceneObjectHandler.Instance.IaActive || PersistantSceneObjectHandler.Instance.MultiplayerGame ? PersistantSceneObjectHandler.Instance.PlayerFaction : scenarioData.ActiveFaction;
        }
        m_scenarioLogic = new ScenarioLogic(scenarioData, parametersDataLoader.ParametersData);
        MasterMind = new ArtificialIntelligenceMasterMind(m_scenarioLogic);
        ActionList = new List<WBAction>();
        m_mapManager = new MapManager(m_scenarioLogic.LogicMap);
    }

    public ScenarioLogic GetScenarioLogic()
    {
        return m_scenarioLogic;
    }

    /// <summary>
    /// Records an action of this impulsion (sent to the opponent in a multiplayer game).
    /// </summary>
    public void AddMultiAction(WBAction action)
    {
        ActionList.Add(action);
    }
}
