using System.Collections.Generic;
using GameRules;
using GameRules.IA;

public class PersistantSceneObjectHandler
{
    private static PersistantSceneObjectHandler m_instance = null;

    public static PersistantSceneObjectHandler Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new PersistantSceneObjectHandler();
            }
            return m_instance;
        }
    }

    public bool MultiplayerGame;
    public bool IaRequestSkip;
    public bool DebugNextImpulsionClick;
    public bool IaActive;
    public ScenarioConstants.Faction DebugArtificialIntelligenceFaction;
    public IaState m_currentIaState;
    public int ActivationPoints;
    public List<int> AttackedHex = new List<int>();
    public Dictionary<string, UnitImpulsionData> ImpulsionData = new Dictionary<string, UnitImpulsionData>();
    public string scenarioToHighLight;
    public UniSWFPageId pageToLoadOnPortal;
    public bool m_won;
    public BattleModes battleMode;
    public ScenarioConstants.Faction PlayerFaction;
    public int MultiOpponentGrade;
    public ScenarioData m_scenarioData;
    public int m_gameIdOnServer;
    public List<WBAction> previousActionList = new List<WBAction>();
    public int MultiCurrentTurn;
    public int MultiCurrentImpulsion;
    public bool LoadingFromSave;
    public string ScenarioId;

    // The battle (Battle.Current) and its scenario (ScenarioId, e.g. "S01") of a scenario's excel id such as "WB002S01".
    public void SetScenario(string excelId)
    {
        // The first five characters are the battle and the rest is the scenario: "WB002S01" gives
        // "WB002" and "S01". Shorter ids throw.
        GameRules.Entity.Battle.Current = new GameRules.Entity.Battle { ExcelId = excelId.Substring(0, 5) };
        ScenarioId = excelId.Substring(5);
    }
}
