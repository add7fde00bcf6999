/*
 * Keeps master, music and SFX volumes as whole numbers, loads them from DataManager in Init and
 * applies them to AudioManager, then lets an AudioSettingsPanel step them. SetUI hands the panel
 * the private back and step handlers; each step clamps to 0–100 and writes the value to
 * AudioManager, DataManager and the panel together. Init must run before Activate or any step
 * because they index _volumes, and SetUI before Activate.
 */
using UnityEngine;

public static class AudioSettingsManager
{
    public enum VolumeTypes
    {
        MASTER,
        MUSIC,
        SFX
    };

    private static AudioSettingsPanel _audioSettingsPanel;
    private static GUIHandler _guiHandler;
    private static bool _isInitialized = false;
    /// <summary>
    /// Indexed by the VolumeTypes value cast to int, so the enum order MASTER, MUSIC, SFX must stay
    /// within the array size of three.
    /// </summary>
    private static int[] _volumes;

    private const int _volDelta = 5;

    public static bool IsInitialized
    {
        get { return _isInitialized; }
    }
    
    public static void Init()
    {
        _isInitialized = true;
        _volumes = new int[3];
        _volumes[(int)VolumeTypes.MASTER] = DataManager.AudioSettings.MasterVolume;
        _volumes[(int)VolumeTypes.MUSIC] = DataManager.AudioSettings.MusicVolume;
        _volumes[(int)VolumeTypes.SFX] = DataManager.AudioSettings.SFXVolume;
        AudioManager.instance.SetVolume(VolumeTypes.MASTER, _volumes[(int)VolumeTypes.MASTER]);
        AudioManager.instance.SetVolume(VolumeTypes.MUSIC, _volumes[(int)VolumeTypes.MUSIC]);
        AudioManager.instance.SetVolume(VolumeTypes.SFX, _volumes[(int)VolumeTypes.SFX]);
    }
    
    private static void OnSettingsMenu()
    {
        _guiHandler.TransitionFromPanelToPanel(CameraPaths.AUDIOSETTINGS_TO_SETTINGSMENU, 0.5f);
    }

    private static void OnNextVolume(VolumeTypes volType)
    {
        int index = (int)volType;
        _volumes[index] += _volDelta;

        // A stored value need not be a multiple of the step, so 98 + 5 = 103 is clamped to 100
        // here.
        if (_volumes[index] > 100)
        {
            _volumes[index] = 100;
        }

        AudioManager.instance.SetVolume(volType, _volumes[index]);
        DataManager.SetVolume(volType, _volumes[index]);
        // The panel gets both the 0–100 number and a 0–1 fraction, so 35 is passed as 35 and 0.35.
        _audioSettingsPanel.SetVolumeText(volType, _volumes[index],_volumes[index]/100f);
    }

    private static void OnPrevVolume(VolumeTypes volType)
    {
        int index = (int)volType;
        _volumes[index] -= _volDelta;

        // Clamped at the bottom the same way, so 3 − 5 becomes 0.
        if (_volumes[index] < 0)
        {
            _volumes[index] = 0;
        }

        AudioManager.instance.SetVolume(volType, _volumes[index]);
        DataManager.SetVolume(volType, _volumes[index]);
        _audioSettingsPanel.SetVolumeText(volType, _volumes[index], _volumes[index] / 100f);
    }
    
    public static void SetUI(AudioSettingsPanel panel, GUIHandler guiHandler)
    {
        _audioSettingsPanel = panel;
        _guiHandler = guiHandler;
        _audioSettingsPanel.SetCallbacks(OnSettingsMenu, OnPrevVolume, OnNextVolume);
    }

    public static void Activate()
    {
        _audioSettingsPanel.SetVolumeText(VolumeTypes.MASTER, _volumes[(int)VolumeTypes.MASTER], _volumes[(int)VolumeTypes.MASTER] / 100f);
        _audioSettingsPanel.SetVolumeText(VolumeTypes.MUSIC, _volumes[(int)VolumeTypes.MUSIC], _volumes[(int)VolumeTypes.MUSIC] / 100f);
        _audioSettingsPanel.SetVolumeText(VolumeTypes.SFX, _volumes[(int)VolumeTypes.SFX], _volumes[(int)VolumeTypes.SFX] / 100f);
    }
}
