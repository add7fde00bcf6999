/*
 * Tracks area music sources by id and the last reported player position, and works out each
 * track's volume on demand from them. UpdatePlayerPosition stores the position before raising the
 * callback, so listeners that call GetVolume inside it see the new position.
 */
using UnityEngine;
using System.Collections.Generic;

public static class MusicManager
{
    private static System.Action OnMusicUpdated;

    private static bool _isInitialized;

    private static Dictionary<int, AreaMusic> _curAreaMusics;

    private static Vector3 _playerPos;


    public static bool IsInitialized { get { return _isInitialized; } }


    public static void Init()
    {
        _curAreaMusics = new Dictionary<int, AreaMusic>();
        _isInitialized = true;
    }

    public static void Deinit()
    {
        _curAreaMusics = null;
        OnMusicUpdated = null;
    }


    public static void AddAreaListener(System.Action onUpdate)
    {
        OnMusicUpdated += onUpdate;
    }

    public static void RemoveAreaListener(System.Action onUpdate)
    {
        OnMusicUpdated -= onUpdate;
    }

    public static void AddAreaMusic(AreaMusic music)
    {
        // Dictionary.Add throws if a music with the same Id is already registered.
        _curAreaMusics.Add((int)music.Id, music);
    }

    public static void RemoveAreaMusic(AreaMusic music)
    {
        _curAreaMusics.Remove((int)music.Id);
    }

    public static void UpdatePlayerPosition(Vector3 pos)
    {
        _playerPos = pos;

        if (OnMusicUpdated != null) OnMusicUpdated();
    }

    public static float GetVolume(MUSIC id)
    {
        // A track with no registered area music gets volume 0.
        if (_curAreaMusics.ContainsKey((int)id)) return _curAreaMusics[(int)id].CalculateMusicVolume(_playerPos);

        return 0;
    }
}
