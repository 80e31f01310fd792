/*
 * Keeps one dictionary of localized strings for the current language, filled from
 * semicolon-separated text resources. Instance creates the manager and calls Initialize, which
 * creates the dictionary and picks the language from PlayerPrefs or the system language. The init
 * methods clear the dictionary and load one group of files, and GetLocalstring reads from it.
 * Changing the language empties the dictionary, so a load method has to run again after that.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalstringManager
{
    public enum SupportedLanguage
    {
        US = 0,
        FR,
        ES
    }

    private const string m_playerPreferenceLanguageSavedKey = "SavedLanguage";
    private static LocalstringManager m_instance;
    private SupportedLanguage? m_currentLanguage;
    private Dictionary<string, string> m_localizedStrings;

    #region INIT
    /// <summary>
    /// Only the first instance made becomes the shared instance; later instances keep working alone
    /// but are never returned by Instance.
    /// </summary>
    public LocalstringManager()
    {
        //This block would allow avoiding to create multiple instances when user open back gears
        if (m_instance != null)
        {
            return;
        }
        m_instance = this;
    }

    #endregion

    public static LocalstringManager Instance
    {
        get {
            if (m_instance == null)
            {
                m_instance = new LocalstringManager();
                m_instance.Initialize();
            }
            return m_instance; 
            }
    }

    public SupportedLanguage CurrentLanguage
    {
        // Reports US until a language has been set.
        get { return m_currentLanguage != null ? m_currentLanguage.Value : SupportedLanguage.US; }
    }

    #region PUBLIC

    public void Initialize()
    {
        m_localizedStrings = new Dictionary<string, string>();
        // The saved language, else one chosen from the system language. No language is set yet, so
        // the choice is always written to PlayerPrefs.
        SetLanguage(GetSavedPlayerLanguage() ?? GetDefaultLanguage());
    }



    public void InitSystemTrad()
    {
        LoadLocalStringFile("Localization/", "SystemLoca", 0, 2);
    }
    
    /// <summary>
    /// Clears, then loads the portal file with values in column 1 and the system file with values
    /// in column 2.
    /// </summary>
    public void initPortal(){
		m_localizedStrings.Clear();
        LoadLocalStringFile("WB000/Localization/", "WB000_Loca", 0, 1);
        LoadLocalStringFile("Localization/", "SystemLoca", 0, 2);
    }
    
    /// <summary>
    /// Keys loaded first win, because a later duplicate is only logged, so battle-specific entries
    /// take priority over the general ones with the same key.
    /// </summary>
    public void initBattle(string battleCode){
		
		m_localizedStrings.Clear();
		
		//battle loca
		LoadLocalStringFile(battleCode + "/Localization/", battleCode + "_Loca", 0, 2);
		//General loca
		LoadLocalStringFile("Localization/", "GeneralLoca", 0, 2);
		//General stage loca
		LoadLocalStringFile("Localization/", battleCode +"_GeneralLoca", 0, 1);
        //System Loca
        LoadLocalStringFile("Localization/", "SystemLoca", 0, 2);
    }
    

    public void SetLanguage(SupportedLanguage language)
    {
        // Runs only when the language actually changes: it saves the choice as an int and empties
        // the dictionary.
        if (language != m_currentLanguage)
        {
            m_currentLanguage = language;
            PlayerPrefs.SetInt(m_playerPreferenceLanguageSavedKey, (int)m_currentLanguage.Value);
            m_localizedStrings.Clear();
        }
    }

    /// <summary>
    /// The second argument is also a key; its text replaces every "%d". For example, "Turn %d" with
    /// a replacement text of "3" gives "Turn 3".
    /// </summary>
    public string GetLocalstring(string localstringId, string replaceValue)
    {
        return replaceDByValue(GetLocalstring(localstringId), GetLocalstring(replaceValue));
    }

    public string GetLocalstring(string localstringId)
    { 
        string localstring;
        if (m_localizedStrings.TryGetValue(localstringId, out localstring))
        {
            // A key that exists but has an empty value returns the key with a marker; an unknown
            // key logs an error and returns an empty string.
            if(localstring.Length == 0)
                return localstringId + " NOT YET TRANSLATED";
            
            return localstring;
        }
        Debug.LogError("GetLocalstring> Fail to get " + localstringId);
        return string.Empty;
    }
    
    public string replaceDByValue(string mainString, string valueString){
        return mainString.Replace("%d", valueString);
    }

    public bool isUSMeasures(){
        return m_currentLanguage == SupportedLanguage.US;
    }

    #endregion

    #region PRIVATE

    private SupportedLanguage GetDefaultLanguage()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French:
                return SupportedLanguage.FR;
            case SystemLanguage.Spanish:
                return SupportedLanguage.ES;
            default:
                return SupportedLanguage.US;
        }
    }

    /// <summary>
    /// Unlisted values fall through to the US result.
    /// </summary>
    public static int GetCountryUID(SupportedLanguage language)
    {
        switch (language)
        {
            case SupportedLanguage.FR:
                return 22;
            case SupportedLanguage.ES:
                return 30;
            case SupportedLanguage.US:
            default:
                return 46;
        }
    }

    private SupportedLanguage? GetSavedPlayerLanguage()
    {
        if (PlayerPrefs.HasKey(m_playerPreferenceLanguageSavedKey))
        {
            return (SupportedLanguage)PlayerPrefs.GetInt(m_playerPreferenceLanguageSavedKey);
        }
        return null;
    }

    public void LoadLocalStringFile(string path, string fileToLoad, int excelColumnId, int excelColumnValue)
    {
        // The language enum name is part of the resource name, for example
        // "Localization/SystemLoca_FR"; a missing resource throws KeyNotFoundException.
        TextAsset localstringsFile = Resources.Load(path + fileToLoad +"_" + CurrentLanguage) as TextAsset;
        if (null == localstringsFile)
        {
            throw new System.Collections.Generic.KeyNotFoundException(string.Format("Unable to load resource: {0}", path + fileToLoad + "_" + CurrentLanguage));
        }

        string[] lines = localstringsFile.text.Split('\n');

        foreach (var line in lines)
        {

            if (line != string.Empty)
            {
                string[] separatedLine = line.Split(';');

                // Rows whose key column holds "0" are skipped.
                if (!separatedLine[excelColumnId].Equals("0"))
                {
                    // A row needs more fields than the higher of the two column indexes; for
                    // example, "A;B" with value column 2 has 2 fields, not more than 2, so only a
                    // parse error is logged.
                    if (separatedLine.Length > Mathf.Max(excelColumnId, excelColumnValue))
                    {
                        try
                        {
                            // Non-breaking spaces in values become ordinary spaces; adding a key
                            // that is already present throws ArgumentException, which is logged
                            // here, and the first value is kept.
                            m_localizedStrings.Add(separatedLine[excelColumnId], separatedLine[excelColumnValue].Replace("\u00A0", " "));
                        }
                        catch (System.ArgumentException e)
                        {
                            Debug.LogException(e);
                            Debug.LogError("Try to add: " + separatedLine[excelColumnId] + " " + separatedLine[excelColumnValue].Replace("\u00A0", " "));
                            Debug.LogError("Value already added: " + separatedLine[excelColumnId] + " " + m_localizedStrings[separatedLine[excelColumnId]]);
						}
                    }
                    else
                    {
                        Debug.LogError("LoadLocalStringFile> Error in parsing localstring : " + line + " in: " + fileToLoad);
                    }
                }
            }
        }
    }

    #endregion
}
