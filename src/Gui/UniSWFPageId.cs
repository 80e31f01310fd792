// Ids of the GUI pages; pageId.ToString() names a page's GameObject.
public enum UniSWFPageId
{
    /// <summary>
    /// Renaming a member changes the GameObject name that ToString() produces.
    /// </summary>
    LoadingScreenPanel,
    BlackBorder,
    SharedAssetsLibrary,
    SplashScreen,
    FadePanel,
    PopUpPanel,
    PopupAchatPanel,
    SettingsPanel,
    UserPrefPanel,
    BattleChoicePanel,
    ModeChoicePanel,
    ScenarioChoicePanel,
    HeadBarPanel,
    PortalMulti_ChoicePanel,
    PortalMulti_NewGamePanel,
    PortalMulti_JoinGamePanel,
    PortalMulti_MyGamePanel,
    ProfileCreation,
    PortalOptionsMenu,
    PortalLoadPanel,
    PortalAccountManagementPanel,
    PortalCreditsPanel,
    PortalExternalLinks,
    CodeActivationPanel,
    UnitStackPanel,
    UnitDetailsPanel,
    UnitMaterialPanel,
    UnitCombatPanel,
    IngameMessagePanel,
    IngameTutorialPanel,
    CombatResultPanel,
    CombatResultChoicePanel,
    JournalPanel,
    IngameMenuBar,
    IngameIaTurnPanel,
    IngameTitleBand,
    UnitPursuitPanel,
    IngameOptionsMenu,
    IngameSavePanel,
    AirUnitDetailsPanel,
    IngameXPPanel,
    ReplenishmentPanel,
    ReinforcementPanel
}

// Page sets of the scenes, for GUIManager.LoadScenePages / UnloadScenePages.
public enum UIPages
{
    /// <summary>
    /// Values follow declaration order, starting at 0.
    /// </summary>
    SplashScreen,
    Hub,
    Portal,
    InGame,
    Loading
}
