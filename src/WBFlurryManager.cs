using UnityEngine;
using System.Collections.Generic;

public class WBFlurryManager : MonoBehaviour
{
    public bool m_initialized;
    private static WBFlurryManager m_instance = null;
    public static WBFlurryManager Instance
    {
        get
        {
            if (m_instance == null)
            {
				m_instance = FindObjectOfType(typeof(WBFlurryManager)) as WBFlurryManager;
                if(m_instance == null)
                {
					GameObject flurryObject = Instantiate(Resources.Load("Prefabs/WBFlurryManager")) as GameObject;
					m_instance = flurryObject.GetComponent<WBFlurryManager>();
                }

                if (m_instance.m_initialized == false)
                {
                    m_instance.Initialize();
                }

            }
            return m_instance;
        }
    }

    // Event name constants
    public const string ApplicationStartedEvent = "Application Started";

    public const string PortalDurationEvent = "Portal Duration";
    public const string PortalLaunchEvent = "Portal Launch";

    public const string ScenarioStartEvent = "Scenario Start Level ";
    public const string ScenarioRestartEvent = "Scenario Restart Level ";
    public const string ScenarioDurationEvent = "Scenario Duration";
    public const string ScenarioEndEvent = "Scenario End Level ";

    public const string TutorialEvent = "Tutorial";

    public const string Settings2DChosen = "Settings 2D chosen";
    public const string ScenarioStarted2D = "Scenario started 2D";
    public const string ScenarioStarted3D = "Scenario started 3D";
    public const string ScenarioEnded2D = "Scenario ended 2D";
    public const string ScenarioEnded3D = "Scenario ended 3D";

    // store
    public const string StoreIngamePopUpEvent = "Store Ingame Popup displayed";
    public const string StoreITunesPopUpEvent = "Store ITunes Popup displayed";
    public const string StoreBuyCompleteEvent = "Store Purchase completed";

    // rating
    public const string ReviewAskedPopUpEvent = "Review Asked";
    public const string ReviewAcceptedPopUpEvent = "Review Accepted";


    // Parameter name constants
    public const string PortalBattleParam = "Portal Battle";
    public const string PortalScenarioParam = "Portal Scenario";
    public const string PortalCampParam = "Portal Camp";

    public const string ScenarioEndingParam = "Scenario Player Ending";
    public const string ScenarioScoreParam = "Scenario Player Score";

    public const string TutorialIdParam = "Tutorial Id";

	// Menu buttons
	public const string LinkWebsite = "Link Website";
	public const string LinkSupport = "Link Support";
	public const string LinkForum = "Link Forum";
	public const string LinkTwitter = "Link Twitter";
	public const string LinkFacebook = "Link Facebook";
	public const string LinkManual = "Link Manual";

    public const string PortalMultiplayerSignUpButton = "Portal Multiplayer Sign Up Button";
    public const string PortalScenarioDetailsButton = "Portal Scenario Details Button";

    public void Initialize()
    {
        if (!m_initialized)
        {
            DontDestroyOnLoad(gameObject);
            StartSession();
            m_initialized = true;  
        }
    }

    /// <summary>
    /// Adds current battle id and scenario for hardcoded events
    /// </summary>
    public static string AddIngameEventDetail(string eventName)
    {
        string mp = PersistantSceneObjectHandler.Instance.MultiplayerGame ? "Multiplayer " : string.Empty;
        return mp + eventName + GameRules.Entity.Battle.Current.ExcelId + PersistantSceneObjectHandler.Instance.ScenarioId;
    }

    private void StartSession()
    {
        FlurryAndroid.Instance.onStartSession("YOUR_FLURRY_API_KEY");
    }

    public void LogEvent(string eventName, bool timeEvent = false, Dictionary<string, string> parameters = null)
    {
        if (parameters == null)
        {
            FlurryAndroid.Instance.logEvent(eventName, timeEvent);
        }
        else
        {
            FlurryAndroid.Instance.logEvent(eventName, parameters, timeEvent);
        }
    }

    public void EndTimedEvent(string eventName, Dictionary<string, string> parameters = null)
    {
        FlurryAndroid.Instance.endTimedEvent(eventName, parameters);
    }
}
