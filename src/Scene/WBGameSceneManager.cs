using System.Collections;
using UnityEngine;

/// <summary>
/// Root of the battle scene. Start builds the scenario of PersistantSceneObjectHandler.ScenarioId,
/// its map and stacks, the camera and the scene helpers, loads the in-game pages and starts the
/// ActionManager.
/// </summary>
public class WBGameSceneManager : MonoBehaviour
{
    public ScenarioManager m_scenarioManager;
    public MapManager m_mapManager;
    public IngameCameraController m_cameraController;
    public TutorialManager m_tutorialManager;
    public FogOfWar m_fogOfWar;
    public ControledZoneBorder m_controledZoneBorder;
    public HexagonTextureManager m_hexagonTextureManager;
    public FlagContainer m_flagContainer;
    public BoltAnimationManager m_boltAnimationManager;
    public MeshBakerManager m_meshBakerManager;
    public VisualCombatObject m_visualCombatObject;
    public FloatingTextManager m_floatingText;
    public ActionManager m_actionManager;
    // The debug modes: stacks are selected, paths found, moves made and lines of sight drawn with hex clicks.
    public bool m_debugMode;

    public bool Initialized { get; private set; }

    public static WBGameSceneManager GetSceneManager()
    {
        return FindObjectOfType(typeof(WBGameSceneManager)) as WBGameSceneManager;
    }

    private IEnumerator Start()
    {
        // The persistent pages load first.
        while (!GUIManager.Instance.ScenePagesLoaded)
        {
            yield return null;
        }
        string battleName = GameRules.Entity.Battle.Current.ExcelId;
        LocalstringManager.Instance.initBattle(battleName);

        m_scenarioManager = new ScenarioManager();
        m_scenarioManager.Load(gameObject.AddComponent<ParametersDataLoader>());
        m_mapManager = m_scenarioManager.m_mapManager;
        m_scenarioManager.m_unitManager = new UnitManager(m_scenarioManager.GetScenarioLogic().Stacks);
        m_cameraController = Camera.main.gameObject.AddComponent<IngameCameraController>();
        m_cameraController.StartIntro(m_mapManager);
        m_tutorialManager = new TutorialManager();
        m_fogOfWar = new FogOfWar();
        m_controledZoneBorder = new ControledZoneBorder();
        m_hexagonTextureManager = new HexagonTextureManager();
        m_flagContainer = new FlagContainer();
        m_boltAnimationManager = new BoltAnimationManager();
        m_meshBakerManager = new MeshBakerManager();
        m_visualCombatObject = Create<VisualCombatObject>("Prefabs/VisualCombatObject");
        m_floatingText = new GameObject("FloatingTextManager").AddComponent<FloatingTextManager>();
        m_actionManager = Create<ActionManager>("Prefabs/ActionManager");

        GUIManager.Instance.LoadScenePages(UIPages.InGame, battleName);
        while (!GUIManager.Instance.ScenePagesLoaded)
        {
            yield return null;
        }
        Initialized = true;
        if (m_debugMode)
        {
            m_cameraController.SetIngameCameraPositionInstant();
            m_actionManager.DebugInitialize();
        }
        else
        {
            m_actionManager.Initialize();
        }
    }

    // In the debug modes, key L draws lines of sight between two clicked stacks and key R goes back to selection.
    private void Update()
    {
        if (m_debugMode && Initialized && Input.GetKeyDown("l"))
        {
            m_actionManager.SetStateWithIntermediateState((int)ActionManager.ActionStates.DebugLineOfSight);
        }
        if (m_debugMode && Initialized && Input.GetKeyDown("r"))
        {
            m_actionManager.DebugResetState();
        }
    }

    private static T Create<T>(string prefab) where T : Component
    {
        return (Instantiate(Resources.Load(prefab)) as GameObject).GetComponent<T>();
    }

    /// <summary>
    /// The scene is built, its pages are loaded and the camera intro is over.
    /// </summary>
    public bool IsInitDone()
    {
        return Initialized && m_cameraController.IsTransitionOver;
    }

    /// <summary>
    /// The intro (and its journal music) is over: the battle music comes back.
    /// </summary>
    public void IntroEnded()
    {
        AmbientSound ambientSound = GUIManager.Instance.m_ambientSound;
        ambientSound.Init(ambientSound.Musics, true);
    }
}
