using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

using pumpkin.display;
using pumpkin.tweener;
using pumpkin.events;

/// <summary>
/// Singleton that survives scene loads. Scene pages hang under a volatile GUI camera that can be
/// recreated. Persistent pages and objects live on a second, persistent camera, and its stage is
/// rebuilt alongside.
/// </summary>
public class GUIManager : MonoBehaviour
{

    // Attribute to store all the uniSWF prefab
    // Will permit to add or remove new prefabs as needed.    
    [SerializeField]
    public GameObject[] m_uniSWFPrefabs;

    // A list to store all the instantiated GameObjects
    private List<GameObject> m_uniSWFComponents;

    // A tree of DisplayObjects that we will
    // sort by unity gui camera rendering queue so UI elements
    // wiil be correctly displayed on screen 0 deep = bottom
    private Dictionary<int, DisplayObject> m_uniSWFObjects = new Dictionary<int, DisplayObject>();

    // List of Display objects that will be rendered last, and stay on screen independently
    // from the scene changes
    private List<DisplayObject> m_persistentUniSwfObjects = new List<DisplayObject>();

    private List<GuiUniSWF> m_toLoadPages = new List<GuiUniSWF>();
    
    private static GUIManager m_instance;

    // Is the GUIManager initialized ?
    public bool m_initialized;

    //loaded with the GUICamera prefab
    private MovieClipOverlayCameraBehaviour m_movieClipOverlayCameraBehaviour;
    public MovieClipOverlayCameraBehaviour m_persistentMovieClipOverlayCameraBehaviour;
    public SoundGUIManager m_soundGUIManager;
    public AmbientSound m_ambientSound;

    public bool ScenePagesLoaded { get { return m_scenePagesLoaded; } }
    private bool m_scenePagesLoaded;

    public WBMovieClipFactory WBMovieClipFactory { get { return m_WBMovieClipFactory; } }
    /// <summary>
    /// Factory to instantiate all wbmovie clips.
    /// </summary>
    private WBMovieClipFactory m_WBMovieClipFactory;

    private Dictionary<string, IMovieClipPool> m_movieClipPools;

    // Suffix used when loading an image asset to te asset for high resolution, if needed
    public static string RETINA_ASSET_SUFFIX = "@2x";

    public static GUIManager Instance
    {
        get
        {
            // Prefers a manager already in the scene, then the prefab from Resources. m_instance
            // is set before Initialize runs, because Initialize reaches GetStage, which goes back
            // through Instance.
            if (m_instance == null)
            {
                m_instance = FindObjectOfType(typeof(GUIManager)) as GUIManager;

                if (m_instance == null)
                {
                    var tmpGo = Instantiate(Resources.Load("Prefabs/GuiManager")) as GameObject;
                    m_instance = tmpGo.GetComponent<GUIManager>();
                }

                if (!m_instance.m_initialized)
                {
                    m_instance.Initialize();
                }
            }

            return m_instance;
        }
    }

    public GameObject m_guiCameraPrefab;

    /// <summary>
    /// Pages set persitent in all scenes.
    /// </summary>
    private List<UniSWFPageId> m_persistentPages = new List<UniSWFPageId>()
    { UniSWFPageId.LoadingScreenPanel, UniSWFPageId.BlackBorder, UniSWFPageId.SharedAssetsLibrary };
	
    /// <summary>
    /// Pages set common to combat and portal
    /// </summary>
    private List<UniSWFPageId> m_commonPages = new List<UniSWFPageId>()
    {
       UniSWFPageId.FadePanel,
		UniSWFPageId.PopUpPanel,
        UniSWFPageId.PopupAchatPanel,
		UniSWFPageId.SettingsPanel,
        UniSWFPageId.UserPrefPanel
    };

    /// <summary>
    /// Pages set used for portal
    /// </summary>
    private List<UniSWFPageId> m_portalPages = new List<UniSWFPageId>()
    {
        UniSWFPageId.BattleChoicePanel,
        UniSWFPageId.ModeChoicePanel,
        UniSWFPageId.ScenarioChoicePanel,
        UniSWFPageId.HeadBarPanel,
        UniSWFPageId.PortalMulti_ChoicePanel,
        UniSWFPageId.PortalMulti_NewGamePanel,
        UniSWFPageId.PortalMulti_JoinGamePanel,
        UniSWFPageId.PortalMulti_MyGamePanel,
        UniSWFPageId.ProfileCreation,
        UniSWFPageId.PortalOptionsMenu,
        UniSWFPageId.PortalLoadPanel,
        UniSWFPageId.PortalAccountManagementPanel,
        UniSWFPageId.PortalCreditsPanel,
        UniSWFPageId.PortalExternalLinks,
        UniSWFPageId.CodeActivationPanel
    };

    /// <summary>
    /// Pages set used for battle scene.
    /// </summary>
    private List<UniSWFPageId> m_ingamePages = new List<UniSWFPageId>()
    {
        UniSWFPageId.UnitStackPanel,
        UniSWFPageId.UnitDetailsPanel,
        UniSWFPageId.UnitMaterialPanel,
        UniSWFPageId.UnitCombatPanel,
		UniSWFPageId.IngameMessagePanel ,
        UniSWFPageId.IngameTutorialPanel,
		UniSWFPageId.CombatResultPanel,
        UniSWFPageId.CombatResultChoicePanel,
        UniSWFPageId.JournalPanel,
        UniSWFPageId.IngameMenuBar,
        UniSWFPageId.IngameIaTurnPanel,
        UniSWFPageId.IngameTitleBand,
        UniSWFPageId.UnitPursuitPanel,
        UniSWFPageId.IngameOptionsMenu,
        UniSWFPageId.IngameSavePanel,
        UniSWFPageId.AirUnitDetailsPanel,
        UniSWFPageId.IngameXPPanel,
        UniSWFPageId.ReplenishmentPanel,
        UniSWFPageId.ReinforcementPanel
    };

    public virtual void LoadPictureAsBackground(ImgContainer panel, string path, string name)
    {
        Debug.Log("File to load on '" + panel.Root.name + "': " + path + name);
        // Only the file name goes through the screen-ratio lookup; the log shows the name as
        // requested.
        panel.AddImage(path, ScreenRatioChecker.Instance.GetDynamicAssetName(name));
    }

    public virtual void PlacePanelAtOrigin(ImgContainer panel)
    {
        // Cancels the parent's x so that parent and panel together start at x 0.
        panel.Root.x = -panel.Root.parent.x;
    }
    
    public virtual void ResizePanel(ImgContainer panel)
    {
        panel.Root.getChildAt(0).width = GetStage().stageWidth;
        panel.Root.getChildAt(0).height = GetStage().stageHeight;
        CenterPanel(panel);
    }

    public virtual void CenterPanel(ImgContainer panel)
    {
        panel.Root.y = 0;
        // Centers the first child horizontally from the root's source width: stage 1280 and
        // srcWidth 1024 give x = 128.
        panel.Root.getChildAt(0).x = GetStage().stageWidth * 0.5f - (float)panel.Root.srcWidth * 0.5f;
    }

	//Removes GUI camera to enable reloading it at the same time as the rest of the app after a disconnect/reconnect.
	public void ResetVolatileCamera()
	{
        // Listeners come off the old stage before its camera is destroyed, and CreateGuiCamera
        // adds them to the new one. The persistent camera, its objects and m_uniSWFComponents are
        // left as they are.
        GetStage().removeEventListener(MouseEvent.MOUSE_DOWN, DownEventHandler);
        GetStage().removeEventListener(MouseEvent.MOUSE_UP, BroadcastStageUpToPages);
		m_uniSWFObjects.Clear();
        m_toLoadPages.Clear();
        m_movieClipPools.Clear();
		// DestroyImmediate removes the old camera at once rather than at frame end, before the
		// replacement is created.
		DestroyImmediate(Instance.m_movieClipOverlayCameraBehaviour.gameObject);
        m_movieClipOverlayCameraBehaviour = null;
		CreateGuiCamera();
	}

    public void CreateGuiCamera()
    {
        var tmpCamera = Instantiate(m_guiCameraPrefab) as GameObject;
        // Parented under this object so the camera survives scene loads together with the manager.
        tmpCamera.transform.parent = this.transform;
        m_movieClipOverlayCameraBehaviour = tmpCamera.GetComponent<MovieClipOverlayCameraBehaviour>();
        m_movieClipOverlayCameraBehaviour.enableKeyboard = false;
        m_movieClipOverlayCameraBehaviour.processInputOnUpdate = false;

        // Adapt the stage depending on the screen ratio
        AutoScale(GetStage());



        // A down event goes up on the container and registers itself as the reference event for the next up, if any.
        // So here we want to catch a down on the stage, and initialize the process.
        GetStage().addEventListener(MouseEvent.MOUSE_DOWN, DownEventHandler);

        // A up event goes up on the container and registers itself as the reference event for the next up, if any.
        // So here we want to catch a up on the stage, and initialize the process.
        GetStage().addEventListener(MouseEvent.MOUSE_UP, BroadcastStageUpToPages);

    }

    /////////////////
	//Initializes the GUI Manager.
    public void Initialize()
    {
        if (!m_initialized)
        {
            LocalstringManager.Instance.InitSystemTrad();

            // A list to store all the instantiated GameObjects
            m_uniSWFComponents = new List<GameObject>();
            m_movieClipPools = new Dictionary<string, IMovieClipPool>();

            m_WBMovieClipFactory = new WBMovieClipFactory();

            CreateGuiCamera();
            // Only the volatile stage is scaled again when its camera is recreated; this stage
            // keeps its first scale.
            AutoScale(m_persistentMovieClipOverlayCameraBehaviour.stage); // the persistent camera is scaled in the same time and only once

            // A down event goes up on the container and registers itself as the reference event for the next up, if any.
            // So here we want to catch a down on the stage, and initialize the process.
            m_persistentMovieClipOverlayCameraBehaviour.stage.addEventListener(MouseEvent.MOUSE_DOWN, DownEventHandler);

            // A up event goes up on the container and registers itself as the reference event for the next up, if any.
            // So here we want to catch a up on the stage, and initialize the process.
            m_persistentMovieClipOverlayCameraBehaviour.stage.addEventListener(MouseEvent.MOUSE_UP, BroadcastStageUpToPages);


            // Load the GUI pages here, so they will be loaded whenit requires and maybe cached further (when needed)
            LoadPages(m_persistentPages, true);

            m_initialized = true;
        }
    }

    public Stage GetStage()
    {
        // Always the volatile camera's stage; persistent objects go through
        // m_persistentMovieClipOverlayCameraBehaviour.
        return Instance.m_movieClipOverlayCameraBehaviour.stage;
    }

    /////////////////
	//Load pages needed for a game scene.
    public void LoadScenePages(UIPages pageId, string soundBattleName)
    {
        List<UniSWFPageId> pages = new List<UniSWFPageId>();
        switch (pageId)
        {
            // Loaded directly, without the coroutine, so ScenePagesLoaded is not touched.
            case UIPages.SplashScreen: //Loaded Before anything else
                LoadPage(UniSWFPageId.SplashScreen, true, false);
                break;
            // Nothing is loaded for the hub, and ScenePagesLoaded keeps its previous value.
            case UIPages.Hub:
                break;
                
            case UIPages.Portal:
                var scriptPortal = FindObjectOfType(typeof(Portal)) as Portal;
                // Portal sound takes the isPortal path with the fixed name "WB000", which the
                // battle pattern does not match.
                InitializeSound("WB000", scriptPortal.GetComponent<ParametersDataLoader>(), true);
                
                pages.AddRange(m_portalPages);
                pages.AddRange(m_commonPages);
                LoadPages(pages);
                    
                break;
            case UIPages.InGame:
                InitializeSound(soundBattleName, WBGameSceneManager.GetSceneManager().m_scenarioManager.m_parametersDataLoader);


                pages.AddRange(m_ingamePages);
                pages.AddRange(m_commonPages);
                LoadPages(pages);

                break;
        }
    }


    /// <summary>
    /// Scales both axes by one factor. A 1920x1080 screen has ratio 0.5625, at most 0.75, so scale
    /// = 1080/768 = 1.40625. A 1280x1024 screen has ratio 0.8, so scale = 1280/1024 = 1.25.
    /// 1024x768 gives 1 either way.
    /// </summary>
    public void AutoScale(Stage stage)
    {
        // Adapt the stage depending on the screen ratio
        // Get smallest ratio for current screen size
        float stageRatioWidth = stage.stageWidth / 1024f;
        float stageRatioHeight = stage.stageHeight / 768f;
        
        // Calculation support for the magic ratio 04/03 of WB Expansion
        // Get screen ratio
        float screenRatio = stage.stageHeight / stage.stageWidth;
        // Get supported lowest screen ratios
        float ratio4_3 = 0.75f;

         if (screenRatio <= ratio4_3)
        {
            // UI must be resized depending on screen height only (very short screen)
            Debug.Log("1. Stage width: " + stage.stageWidth + " height: " + stage.stageHeight);
            stage.scaleX = stageRatioHeight;
            stage.scaleY = stageRatioHeight;
            Debug.Log("2. Stage width after scale: " + stage.stageWidth + " height: " + stage.stageHeight);
            float fakeWidth = stage.stageWidth / stageRatioHeight;
            Debug.Log("3. Stage width after scale: " + fakeWidth);
        }
        else if (screenRatio > ratio4_3)
        {
            // UI must be resized depending on horizontal screen size
            stage.scaleX = stageRatioWidth;
            stage.scaleY = stageRatioWidth;
        }
    }

    private void LoadPages(List<UniSWFPageId> pages, bool persistent = false)
    {
        // Resets ScenePagesLoaded until the queue is loaded. Pages queued while the coroutine runs
        // join its queue.
        bool loading = m_toLoadPages.Count > 0;
        m_scenePagesLoaded = false;
        foreach (UniSWFPageId page in pages)
        {
            LoadPage(page, false, persistent);
        }

        // Started by name, so this string must match the coroutine's method name.
        if (!loading)
            StartCoroutine("LoadPageCoroutine");

    }

    private IEnumerator LoadPageCoroutine()
    {
        // Integer division shares 45 progress units across the queued pages and drops the
        // remainder. When all pages are new, the 3 persistent pages give 15 each, the 20 portal
        // pages give 2 each (40) and the 24 battle pages give 1 each (24). An empty queue gives
        // nothing.
        for (int i = 0; i < m_toLoadPages.Count; i++)
        {
            m_toLoadPages[i].Load();
            TransitionManager.Instance.LoadingScreenInstance.AddProgress(45 / m_toLoadPages.Count, 2.0f);
            // Loads one page per step, frees unused assets and collects after each page, then
            // waits 0.2 s before the next.
            Resources.UnloadUnusedAssets();
            GC.Collect();
            yield return new WaitForSeconds(0.2f);
        }

        // Runs only after every queued page has loaded, and only then are the scene pages marked
        // as loaded.
        FillGuiTree(true);
        m_toLoadPages.Clear();
        m_scenePagesLoaded = true;
    }

    private void UnloadPages(List<UniSWFPageId> pages)
    {
        foreach (UniSWFPageId page in pages)
        {
            UnloadPage(page);
        }
    }

    public void UnloadScenePages(UIPages pageId)
    {
		switch (pageId)
        {
			case UIPages.Loading:
				// The loading screen belongs to the persistent set but is unloaded here on
				// request.
				UnloadPage(UniSWFPageId.LoadingScreenPanel);
				break;
			case UIPages.Hub:
				break;
				
			case UIPages.SplashScreen:
	            UnloadPage(UniSWFPageId.SplashScreen);
	            break;
            case UIPages.InGame:
				// In both scene cases common pages go first, and pools are emptied as well.
				UnloadPages(m_commonPages);
				UnloadPages(m_ingamePages);
                // Destroy any existing MovieClip from a pool
                UnloadAllMovieClipPool();
                break;
            case UIPages.Portal:
				UnloadPages(m_commonPages);
				UnloadPages(m_portalPages);
                // Destroy any existing MovieClip from a pool
                UnloadAllMovieClipPool();
                break;
        }

        // Un-render uniSWF objects from the camera
        FillGuiTree(true);
    }

    public void LoadPageData(string data)
    {

    }
    public void UnloadPageData(int pageId)
    {

    }

    private void Awake()
    {
        // Keeps the manager, and the cameras parented under it, across scene loads.
        DontDestroyOnLoad(this.gameObject);
    }

    private void Destroy()
    {
        m_instance = null;
    }

    private void Start()
    {
        // Caps the frame rate at 30 for the whole app.
        Application.targetFrameRate = 30;
    }

    private void Update()
    { 

    }

    public void LoadPage(UniSWFPageId pageId, bool directLoading = true, bool persistent = false)
    {

        // A page already present is never instantiated twice.
        if (GetPage(pageId) == null)
        {

            foreach (GameObject go in m_uniSWFPrefabs)
            {

                var uniswf = go.GetComponent<GuiUniSWF>();

                if (uniswf.GetUniSWFPageId() == pageId)
                {
                    GameObject newPage = Instantiate(go) as GameObject;
                    m_uniSWFComponents.Add(newPage);

                    var page = newPage.GetComponent<GuiUniSWF>();
                    // Persistent pages go under the persistent camera, others under the volatile
                    // one.
                    MovieClipOverlayCameraBehaviour camera = m_movieClipOverlayCameraBehaviour;
                    if (persistent)
                    {
                        camera = m_persistentMovieClipOverlayCameraBehaviour;
                    }
                    newPage.transform.parent = camera.transform;

                    // A larger m_depth gives a lower z: with the camera at z 0, depth 10 gives z
                    // 40 and depth 30 gives z 20.
                    float z = (camera.gameObject.transform.position.z + 50 - page.m_depth);
                    newPage.transform.position = new Vector3(
                        camera.gameObject.transform.position.x, 
                        camera.gameObject.transform.position.y,  
                        z);

                    newPage.transform.name = pageId.ToString();

                    if (directLoading)
                    {
                        page.Load();
                    }
                    else
                    {
                        // Queued pages load later in LoadPageCoroutine; direct ones load now.
                        m_toLoadPages.Add(page);
                    }
                }
            }
        }            
    }

    public void AddDisplayObject(WBMovieClipOptimized displayObject, int depth, bool persistent = false)
    {
        try
        {
            if(persistent)
                m_persistentUniSwfObjects.Add(displayObject);
            else
            {
                // Each depth holds one object. A second object at a taken depth is only logged and
                // never shown, yet the tree is still rebuilt.
                if(m_uniSWFObjects.ContainsKey(depth))
                {
                    Debug.LogWarning("m_uniSWFObjects already contains an objects with this depth : " + depth);
                }
                else
                {
                    m_uniSWFObjects.Add(depth,displayObject);
                }
            }

            FillGuiTree(true);
        }
        catch (System.ArgumentException e)
        {
            Debug.LogWarning("Can not add element " + e.ParamName + " - Exception : " + e);
        }
    }

    /// <summary>
    /// Rebuilds both stages from scratch. Only depths 0 to 99 are read, in ascending order, so an
    /// object stored at any other depth never reaches the stage. With loading false, hidden objects
    /// are left off.
    /// </summary>
    public void FillGuiTree(bool loading)
    {
        Stage gui = GetStage();
        gui.removeAllChildren();

        for (int i = 0; i < 100; i++)
        {
            DisplayObject display  = null;

            m_uniSWFObjects.TryGetValue(i,out display);

            if(display != null )
            {
                //Scene loading pages can be added even if not visible
                if (loading || display.visible)
                    gui.addChild(display);
            }

        }

        // Display persistent swfs
        m_persistentMovieClipOverlayCameraBehaviour.stage.removeAllChildren();
        // Persistent objects keep their insertion order, with no depth sorting.
        foreach (var pSWF in m_persistentUniSwfObjects)
        {
            m_persistentMovieClipOverlayCameraBehaviour.stage.addChild(pSWF);
        }
    }

    public void CleanPages()
    {
        m_uniSWFObjects.Clear();
        FillGuiTree(true);
    }

    /// Deletes the specified UniSWF page (pageId), but the SWF still exists in memory.
    public void UnloadPage(UniSWFPageId pageId, bool skipUnloadTween = false)
    {
        GuiUniSWF page = GetPage(pageId);
        if (page != null)
        {
            // The page unloads first, then its root leaves the depth map and the stage, and only
            // then is the GameObject dropped from the list and destroyed.
            page.Unload();
            UnloadDisplayObject(page.Root, skipUnloadTween);
            m_uniSWFComponents.Remove(page.gameObject);
            Destroy(page.gameObject);
        }
    }

    public void UnloadDisplayObject(WBMovieClipOptimized displayObject, bool skipUnloadTween = false)
    {
        if(displayObject != null)
        {
            foreach(var item in m_uniSWFObjects)
            {
                if(item.Value == displayObject)
                {
                    if(!skipUnloadTween)
                    {
                        Tweener.removeTweens(item.Value);
                    }
                    
                    item.Value.removeAllEventListeners(MouseEvent.CLICK);
                    item.Value.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
                    item.Value.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
                    item.Value.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
                    item.Value.removeAllEventListeners(MouseEvent.MOUSE_MOVE);
                    item.Value.removeAllEventListeners(MouseEvent.MOUSE_UP);

                    Stage gui = GetStage();

                    if(gui.contains(item.Value))
                        gui.removeChild(item.Value);

                    displayObject.Unload();
                    // The loop breaks right after Remove, so the enumerator is never advanced over
                    // the changed dictionary. Only objects in the depth map are unloaded; a
                    // persistent object passed here is left alone.
                    m_uniSWFObjects.Remove(item.Key);

                    break;
                }
            }
        }
    }

    /// Returns a reference to the specified page.
    public PageType GetPage<PageType>(UniSWFPageId pageId) where PageType : GuiUniSWF
    {
        return (PageType)Instance.GetPage(pageId);
    }

    public GuiUniSWF GetPage(UniSWFPageId pageId)
    {
        for (int i = 0; i < m_uniSWFComponents.Count; ++i)
        {
			// Unity reports destroyed GameObjects as null, so entries destroyed elsewhere are
			// skipped.
			if (m_uniSWFComponents[i] == null) {
				continue;
			}

            GuiUniSWF comp = m_uniSWFComponents[i].GetComponent<GuiUniSWF>();
            if (comp != null && comp.GetUniSWFPageId() == pageId)
                return comp;
        }

        return null;
    }

    /// Returns a reference to the FadePanel.
    public Fade GetFadePanel()
    {
        return (Fade)Instance.GetPage(UniSWFPageId.FadePanel);
    }
 
    public void LateUpdate()
    {
        // when we know the count is 0, disable the ui interaction state
        if (InputManagerUnity.Instance.InputManager.TouchCount == 0)
        {
            InputManagerUnity.Instance.InputManager.ExitUIInteractionState();
        }
    }

    void DownEventHandler(CEvent mouseEvent)
    {
        // Set by a down on either stage and cleared in LateUpdate once no touch remains.
        InputManagerUnity.Instance.InputManager.EnterUIInteractionState();
    }

    public void BroadcastStageUpToPages(CEvent mouseEvent)
    {
        for (int i = 0; i < m_uniSWFComponents.Count; ++i)
        {
            if (m_uniSWFComponents[i] != null)
            {
                GuiUniSWF comp = m_uniSWFComponents[i].GetComponent<GuiUniSWF>();
                if (comp != null && comp.Root != null)
                {
                    // Only visible page roots receive StageUp.
                    if(comp.Root.visible)
                        comp.StageUp();
                }
            }
        }
    }


    /// <summary>
    /// Initialize sound directory, Ambient sound and music, 
    /// used in Portal and InGame.
    /// </summary>
    /// <param name="soundBattleName">A battle name used to make path.</param>
    /// <param name="param">Parameters data loader.</param>
    public void InitializeSound(string soundBattleName, ParametersDataLoader param, bool isPortal = false)
    {
        // The sound directory gets the given name only for the portal; battles pass an empty one.
        if (!isPortal)
        {
            m_soundGUIManager.SetDirectory( string.Empty );
        }
        else
        {
            m_soundGUIManager.SetDirectory( soundBattleName );
        }

        // Get AmbientSound and call AmbientSound.Init
        m_ambientSound = FindObjectOfType(typeof(AmbientSound)) as AmbientSound;
        if (m_ambientSound == null)
        {
			m_ambientSound = (Instantiate(ResourceManager.Instance.LoadResource("Prefabs/", "AmbientSoundGO")) as GameObject).GetComponent<AmbientSound>();
        }

        m_ambientSound.SetDirectory(soundBattleName);

        // Check is battle name is like "WBXXX"
        if (Regex.IsMatch(soundBattleName, "WB(?!000)[0-9][0-9][0-9]"))
        {
            // The pattern is not anchored: "WB012" and "WB010" count as battles, while "WB000"
            // takes the portal branch.
            m_ambientSound.SetMaxMusicVolume(0.5f);
            // is battle
			m_ambientSound.Init(param.ParametersData.GetAmbiantMusicsList(soundBattleName), true);
			m_ambientSound.m_forceUpdate = true;
        }
        else
        {
            // is portal
            List<string> sound = new List<string>(1);
            sound.Add("Portal_MainTheme");
            m_ambientSound.SetMaxMusicVolume(0.65f);
            m_ambientSound.Init(sound, false);
			// The theme plays only when a current battle exists; otherwise only Init runs.
			if(GameRules.Entity.Battle.Current != null)
            	m_ambientSound.PlayMusic("WB000/Sound/ambient/" + GameRules.Entity.Battle.Current + "/", "theme", true);

        }
    }

    public void DisplayIngameMessage(string messageTitleId, string messageMainId, float displayTime)
    {
        IngameMessages ingameMessages = (IngameMessages)this.GetPage(UniSWFPageId.IngameMessagePanel);

        ingameMessages.AddMessage(messageTitleId, messageMainId, displayTime);
    }

    public void CreateMovieClipPool<TWBMovieClip>(string movieClipAdress, int number, string dictionarySuffix = "") where TWBMovieClip : WBMovieClip, new()
    {
        // The key is address plus suffix, so one address can hold several pools. An existing pool
        // keeps its original clip type and is re-initialized with the new number.
        string poolKey = movieClipAdress + dictionarySuffix;
        
        if(!m_movieClipPools.ContainsKey(poolKey))
            m_movieClipPools.Add(poolKey, new MovieClipPool<TWBMovieClip>(movieClipAdress));
        m_movieClipPools[poolKey].Initialize(number);
    }

    public void ResetMovieClipPool(string movieClipAdress, string dictionarySuffix = "")
    {
        string poolKey = movieClipAdress + dictionarySuffix;
        
        if(m_movieClipPools.ContainsKey(poolKey))
            m_movieClipPools[poolKey].Reset();
    }

    public TWBMovieClip GetMovieClipPooled<TWBMovieClip>(string movieClipAdress, string dictionarySuffix = "") where TWBMovieClip : WBMovieClip, new()
    {
        string poolKey = movieClipAdress + dictionarySuffix;
        // The pool must exist first; an unknown key makes the indexer throw KeyNotFoundException.
        return (TWBMovieClip)m_movieClipPools[poolKey].GetNextFreeMovieClip();
    }

    public void UnloadAllMovieClipPool()
    {
        foreach(KeyValuePair<string, IMovieClipPool> poolItem in m_movieClipPools)
            poolItem.Value.UnloadAll();
        // Pools are unloaded and removed, so they must be created again before use.
        m_movieClipPools.Clear();
    }

    #region static utils

    public static TweenerObj AddTween(System.Object context, Hashtable args)
    {
        return Tweener.addTween(context, args);
    }
    #endregion

    // Computes at runtime if the device is high resolution
    public static bool IsRetinaDisplay()
    {
        // Screen.dpi is 0 when the platform cannot report it, which counts as not high resolution.
        return Screen.dpi > 200.0f;
    }

    public static string RetinaAssetName(string assetName)
    {
        string newAssetName = assetName;
        
        // "button" becomes "button@2x" when the density is above 200 dpi.
        if (IsRetinaDisplay())
            newAssetName = newAssetName + RETINA_ASSET_SUFFIX;

        return newAssetName;
    }
}
