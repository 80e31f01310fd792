using System;
using UnityEngine;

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

    public bool Initialized { get; private set; }

    public static WBGameSceneManager GetSceneManager()
    {
        return FindObjectOfType(typeof(WBGameSceneManager)) as WBGameSceneManager;
    }

    public bool IsInitDone()
    {
        throw new NotImplementedException("gap");
    }

    public void IntroEnded()
    {
        throw new NotImplementedException("gap");
    }
}
