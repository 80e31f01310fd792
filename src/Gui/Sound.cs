using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;

public class GUISoundConstants
{
    public enum SoundType
    {
        CARD_OPEN
    }
}

public enum GameSoundLoop
{
    Selection_Stack
}

/// <summary>
/// The GUI sounds. There is no audio output: a played sound is recorded and logged with its path
/// under the current sound directory.
/// </summary>
public class SoundGUIManager : MonoBehaviour
{
    public enum SoundGUIType
    {
        StackSelection
    }

    public string Directory { get; private set; }

    public void SetDirectory(string directory)
    {
        Directory = directory;
    }

    public void PlayGUISound(string resourcePath)
    {
        Debug.Log("GUI sound: " + (string.IsNullOrEmpty(Directory) ? resourcePath : Directory + "/" + resourcePath));
    }

    public void PlayGUISound(GUISoundConstants.SoundType sound, float delay)
    {
        PlayGUISound(sound.ToString());
    }

    public void PlayGUISound(SoundGUIType sound, float delay)
    {
        PlayGUISound(sound.ToString());
    }

    public void PlayGUISound(GameSoundLoop sound)
    {
        PlayGUISound(sound.ToString());
    }
}

/// <summary>
/// The ambient music of a scene: its directory, music list and volume. There is no audio output:
/// the music playing is recorded and logged.
/// </summary>
public class AmbientSound : MonoBehaviour
{
    public bool m_forceUpdate;

    public string Directory { get; private set; }
    public float MaxMusicVolume { get; private set; }
    public List<string> Musics { get; private set; }
    public string CurrentMusic { get; private set; }

    public void SetDirectory(string directory)
    {
        Directory = directory;
    }

    public void SetMaxMusicVolume(float volume)
    {
        MaxMusicVolume = volume;
    }

    // Takes the scene's music list and starts its first music.
    public void Init(List<string> musics, bool isBattle)
    {
        Musics = musics;
        if (musics.Count > 0)
        {
            PlayMusic(Directory + "/Sound/ambient/", musics[0], true);
        }
    }

    public void PlayMusic(string path, string name, bool loop)
    {
        CurrentMusic = path + name;
        Debug.Log("Music: " + CurrentMusic + " volume " + MaxMusicVolume + (loop ? " (loop)" : ""));
    }

    // The end of the game: "Victory" for a win of any kind, else "Defeat" or "Draw", once.
    public void StartEndMusic(ScenarioLogic.EndGameType endGameType)
    {
        string music = endGameType == ScenarioLogic.EndGameType.PlayerDefeat ? "Defeat" : (endGameType == ScenarioLogic.EndGameType.Draw ? "Draw" : "Victory");
        PlayMusic(Directory + "/Sound/ambient/", music, false);
    }

    public void StartJournalEndGameMusic()
    {
        PlayMusic(Directory + "/Sound/ambient/", "Journal_End", true);
    }

    public void StartJournalMusic()
    {
        PlayMusic(Directory + "/Sound/ambient/", "Journal", true);
    }
}
