using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Static store for video options: lists usable resolutions, applies changes at once and saves each
/// through DataManager.
/// </summary>
public static class VideoSettingsManager
{
	// Constants /////////////////////////
	// To Yes and No text transfer
	private const string _yesText = "YES";
	private const string _noText = "NO";
	
	// Min and Max FOV values
	private const int _minFOV = 50;
	private const int _maxFOV = 75;
	private const int _defaultFOV = 60;
	
	// The variables that vary the resolution of the game visual
	private static int[][] _screenResolutions = new int[][]{
		new[]{ 320, 200 },
		new[]{ 320, 240 },
		new[]{ 400, 300 },
		new[]{ 512, 384 },
		new[]{ 640, 400 },
		new[]{ 640, 480 },
		new[]{ 800, 600 },
		new[]{ 1024, 600 },
		new[]{ 1024, 768 },
		new[]{ 1152, 648 },
		new[]{ 1152, 864 },
		new[]{ 1280, 600 },
		new[]{ 1280, 720 },
		new[]{ 1280, 768 },
		new[]{ 1280, 800 },
		new[]{ 1280, 960 },
		new[]{ 1360, 768 },
		new[]{ 1366, 768 },
		new[]{ 1400, 1050 },
		new[]{ 1440, 900 },
		new[]{ 1440, 1080 },
		new[]{ 1600, 900 },
		new[]{ 1600, 1200 },
		new[]{ 1680, 1050 },
		new[]{ 1920, 1080 },
		new[]{ 1920, 1200 },
		new[]{ 1920, 1440 },
		new[]{ 2048, 1563 },
		new[]{ 2560, 1440 },
		new[]{ 2560, 1600 }
	};
	// The one time called click on the walk animation event
	public static Action OnWalkAnimationChanged_Callback;
	// The one time called click on the aim type event
	public static Action OnAimTypeChanged_Callback;
	// The one time called click on the FOV change event
	public static Action OnFOVChanged_Callback;
	#region AimTypeEnum
	// The type of how the crosshair will be shown: translucent, opaque or isn't showing at all
	public enum AimType
	{
		/// <summary>
		/// Values must stay 0 to 2; aim stepping wraps with modulo 3.
		/// </summary>
		TRANSPARENT = 0,
		OPAQUE = 1,
		NONE = 2
	};
	////////////////////////////////////////
	#endregion

	private static VideoSettingsPanel _videoSettingsPanel;
	private static GUIHandler _guiHandler;
	private static CustomGlowRenderer _glowRenderer;
	private static int[] _defScreenResolution;							// The default screen resolution	
	private static List<int[]> _curScreenResolutions;					// Screen resolutions that are available
	private static int _curScreenResId;									// The current screen resolution
	private static bool _isWindowed;									// The windowed mode flag
	private static bool _hasWalkAnimation;								// The walk animation setting flag
	private static int _curFOV;											// The current FOV value
	private static int _curAimTypeId;									// The current aim style
	private static bool _isInitialized;									// The flag that function Init() was started
	public static bool IsInitialized
	{
		get
		{
			return _isInitialized;
		}
	}
	
	// Get the walk animation state
	public static bool HasWalkAnimation
	{
		get
		{
			return _hasWalkAnimation;
		}
	}
	
	// Get the current aim type
	public static AimType CurrentAimType
	{
		get
		{
			return (AimType)_curAimTypeId;
		}
	}
	
	// Get the current FOV value
	public static int CurrentFOV
	{
		get
		{
			return _curFOV;
		}
	}
	
	// Initialize video settings
	public static void Init()
	{
		// Builds the list from scratch, so calling Init again does not duplicate entries.
		_curScreenResolutions = new List<int[]>();
		// Save the current resolution as default
		_defScreenResolution = new int[]{
			Screen.resolutions[Screen.resolutions.Length - 1].width,
			Screen.resolutions[Screen.resolutions.Length - 1].height
		};
		// Add all the resolutions that we can use now
		for (int i = 0; i < _screenResolutions.Length; i++)
		{
			// Keeps only presets that fit the native size in both axes and skips an exact match,
			// since the native size is appended once at the end.
			if (_screenResolutions[i][0] > _defScreenResolution[0] || _screenResolutions[i][1] > _defScreenResolution[1] ||
					(_screenResolutions[i][0] == _defScreenResolution[0] && _screenResolutions[i][1] == _defScreenResolution[1]))
				continue;
			_curScreenResolutions.Add(_screenResolutions[i]);
		}
		// Add the external resolution last
		_curScreenResolutions.Add(_defScreenResolution);
		
		// Set the current screen resolution
		if (DataManager.VideoSettings.ScreenResolutionId >= 0)
		{
			_curScreenResId = DataManager.VideoSettings.ScreenResolutionId;
			if (_curScreenResId >= _curScreenResolutions.Count)
				_curScreenResId = _curScreenResolutions.Count - 1;
			// Unity takes fullscreen as the third argument, hence the inverted windowed flag.
			Screen.SetResolution(_curScreenResolutions[_curScreenResId][0],
					_curScreenResolutions[_curScreenResId][1], !DataManager.VideoSettings.WindowedMode);
		}
		else
		{
			// Set the maximum available resolution
			_curScreenResId = _curScreenResolutions.Count - 1;
			Screen.SetResolution(_defScreenResolution[0], _defScreenResolution[1], !DataManager.VideoSettings.WindowedMode);
		}
		
		_isWindowed = DataManager.VideoSettings.WindowedMode;
		_hasWalkAnimation = DataManager.VideoSettings.HasWalkAnimation;
		_curAimTypeId = DataManager.VideoSettings.AimTypeId;
		_curFOV = DataManager.VideoSettings.FOVValue;
		
		_isInitialized = true;
	}

	// Switch to the next resolution
	private static void OnNextResolution()
	{
		// Wraps from the native size back to the smallest preset.
		_curScreenResId = (_curScreenResId + 1) % _curScreenResolutions.Count;
		DataManager.SetScreenResolution(_curScreenResId);
		Screen.SetResolution(_curScreenResolutions[_curScreenResId][0], _curScreenResolutions[_curScreenResId][1],
				!_isWindowed);
		_videoSettingsPanel.SetResolutionText(_curScreenResolutions[_curScreenResId][0], _curScreenResolutions[_curScreenResId][1]);
		_guiHandler.UpdateCanvasSizes(_curScreenResolutions[_curScreenResId][0],
				_curScreenResolutions[_curScreenResId][1]);
		
		// Update all canvas renderers
		if (_glowRenderer != null)
			_glowRenderer.CleanupDelayed();
	}

	// Switch to the previous resolution
	private static void OnPrevResolution()
	{
		_curScreenResId--;
		if (_curScreenResId < 0)
			_curScreenResId = _curScreenResolutions.Count - 1;
		
		DataManager.SetScreenResolution(_curScreenResId);
		Screen.SetResolution(_curScreenResolutions[_curScreenResId][0], _curScreenResolutions[_curScreenResId][1],
				!_isWindowed);
		_videoSettingsPanel.SetResolutionText(_curScreenResolutions[_curScreenResId][0], _curScreenResolutions[_curScreenResId][1]);
		_guiHandler.UpdateCanvasSizes(_curScreenResolutions[_curScreenResId][0],
				_curScreenResolutions[_curScreenResId][1]);
		
		// Update all canvas renderers
		if (_glowRenderer != null)
			_glowRenderer.CleanupDelayed();
	}
	
	// Change the window mode
	private static void OnWindowMode()
	{
		_isWindowed = !_isWindowed;
		DataManager.SetScreenWindowedMode(_isWindowed);
		Screen.SetResolution(_curScreenResolutions[_curScreenResId][0], _curScreenResolutions[_curScreenResId][1],
				!_isWindowed);
		_videoSettingsPanel.SetWindowModeState(_isWindowed ? _yesText : _noText);
	}
	
	// Switch the walk animation on or off
	private static void OnWalkAnimation()
	{
		_hasWalkAnimation = !_hasWalkAnimation;
		if (OnWalkAnimationChanged_Callback != null)
			OnWalkAnimationChanged_Callback();
		DataManager.SetWalkAnimation(_hasWalkAnimation);
		_videoSettingsPanel.SetWalkAnimation(_hasWalkAnimation ? _yesText : _noText);
	}
	
	// Switch to the next crosshair type
	private static void OnNextAimType()
	{
		// Steps TRANSPARENT, OPAQUE, NONE, then wraps.
		_curAimTypeId = (_curAimTypeId + 1) % 3;
		if (OnAimTypeChanged_Callback != null)
			OnAimTypeChanged_Callback();
		DataManager.SetAimType(_curAimTypeId);
		_videoSettingsPanel.SetAimType(((AimType)_curAimTypeId).ToString());
	}
	
	// Switch to the previous crosshair type
	private static void OnPrevAimType()
	{
		_curAimTypeId--;
		if (_curAimTypeId < 0)
			_curAimTypeId = (int)AimType.NONE;
		if (OnAimTypeChanged_Callback != null)
			OnAimTypeChanged_Callback();
		DataManager.SetAimType(_curAimTypeId);
		_videoSettingsPanel.SetAimType(((AimType)_curAimTypeId).ToString());
	}
	
	// Switch FOV to the next value
	private static void OnNextFOV()
	{
		// Clamped rather than wrapped; the callback and save still run at the bound.
		_curFOV++;
		if (_curFOV > _maxFOV)
			_curFOV = _maxFOV;
		if (OnFOVChanged_Callback != null)
			OnFOVChanged_Callback();
		DataManager.SetFOV(_curFOV);
		_videoSettingsPanel.SetFOV(_curFOV, (_curFOV - _minFOV) / (float)(_maxFOV - _minFOV));
	}
	
	// Switch FOV to the previous value
	private static void OnPrevFOV()
	{
		_curFOV--;
		if (_curFOV < _minFOV)
			_curFOV = _minFOV;
		if (OnFOVChanged_Callback != null)
			OnFOVChanged_Callback();
		DataManager.SetFOV(_curFOV);
		_videoSettingsPanel.SetFOV(_curFOV, (_curFOV - _minFOV) / (float)(_maxFOV - _minFOV));
	}
	
	// Return to the default values of settings
	private static void OnResetToDefault()
	{
		// The last index is always the native size, matching the resolution applied below.
		_curScreenResId = _curScreenResolutions.Count - 1;
		_isWindowed = false;
		_hasWalkAnimation = true;
		_curAimTypeId = (int)AimType.TRANSPARENT;
		_curFOV = _defaultFOV;
		
		DataManager.SetScreenResolution(_curScreenResId);
		DataManager.SetScreenWindowedMode(_isWindowed);
		DataManager.SetWalkAnimation(_hasWalkAnimation);
		DataManager.SetAimType(_curAimTypeId);
		DataManager.SetFOV(_curFOV);
		// Unlike the other handlers, the saved flags are written before the screen is changed.
		Screen.SetResolution(_defScreenResolution[0], _defScreenResolution[1], !_isWindowed);
		if (OnWalkAnimationChanged_Callback != null)
			OnWalkAnimationChanged_Callback();
		if (OnAimTypeChanged_Callback != null)
			OnAimTypeChanged_Callback();
		if (OnFOVChanged_Callback != null)
			OnFOVChanged_Callback();
		
		_videoSettingsPanel.SetResolutionText(_defScreenResolution[0], _defScreenResolution[1]);
		_videoSettingsPanel.SetWindowModeState(_isWindowed ? _yesText : _noText);
		_videoSettingsPanel.SetWalkAnimation(_hasWalkAnimation ? _yesText : _noText);
		_videoSettingsPanel.SetAimType(((AimType)_curAimTypeId).ToString());
		_videoSettingsPanel.SetFOV(_curFOV, (_curFOV - _minFOV) / (float)(_maxFOV - _minFOV));
		_guiHandler.UpdateCanvasSizes(_curScreenResolutions[_curScreenResId][0],
				_curScreenResolutions[_curScreenResId][1]);
		
		// Update all canvas renderers
		if (_glowRenderer != null)
			_glowRenderer.CleanupDelayed();
	}

	// Got to the SettingsMenu panel
	private static void OnSettingsMenu()
	{
		_guiHandler.TransitionFromPanelToPanel(CameraPaths.VIDEOSETTINGS_TO_SETTINGSMENU, 0.5f);
	}

	public static void SetUI(VideoSettingsPanel panel, GUIHandler guiHandler)
	{
		_videoSettingsPanel = panel;
		_guiHandler = guiHandler;
		_videoSettingsPanel.SetCallbacks(
			OnSettingsMenu,
			OnPrevResolution,
			OnNextResolution,
			OnWindowMode,
			OnResetToDefault,
			OnWalkAnimation,
			OnNextAimType,
			OnPrevAimType,
			OnNextFOV,
			OnPrevFOV
		);
	}
	
	// Get all necessary links
	public static void SetDependencies(CustomGlowRenderer glowRenderer)
	{
		_glowRenderer = glowRenderer;
	}
	
	// Activate the panel (on scene start)
	public static void Activate()
	{
		_videoSettingsPanel.SetResolutionText(_curScreenResolutions[_curScreenResId][0],
				_curScreenResolutions[_curScreenResId][1]);
		_videoSettingsPanel.SetWindowModeState(_isWindowed ? _yesText : _noText);
		_videoSettingsPanel.SetWalkAnimation(_hasWalkAnimation ? _yesText : _noText);
		_videoSettingsPanel.SetAimType(((AimType)_curAimTypeId).ToString());
		_videoSettingsPanel.SetFOV(_curFOV, (_curFOV - _minFOV) / (float)(_maxFOV - _minFOV));
	}
}
