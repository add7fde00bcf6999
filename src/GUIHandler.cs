/*
 * Moves a foreground camera between UI panels along cubic Bézier curves. Each CameraTransition,
 * keyed by path type, builds four points in Init: its panels' positions, plus handles 15 units
 * along the from and to panels' right or up axes. Init must run before any transition, since it
 * initializes every transition and maps each path type to an array index.
 * TransitionFromPanelToPanel locks both panels, shows the target and starts a timed move. OnUpdate
 * then places and orients the camera along the curve each frame, and at the end hides the source
 * and unlocks the target. If the camera is off the start point, the curve begins from the camera
 * itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CameraTransition
{
	public CameraPaths PathType;
	public DirectionType Direction;
	public Panel FromPanel;
	public Panel ToPanel;

	[HideInInspector]
	public Vector3 Point_0;
	[HideInInspector]
	public Vector3 Point_1;
	[HideInInspector]
	public Vector3 Point_2;
	[HideInInspector]
	public Vector3 Point_3;

	public const float ControlPointDistance = 15f;

	/// <summary>
	/// Points are world positions read once here. Example for RIGHT: from-panel at the origin with
	/// right (1,0,0) and to-panel at (30,0,0) facing the same way give P1 = (15,0,0) and P2 =
	/// (15,0,0), so the path leaves and arrives along the panels' right axes.
	/// </summary>
	public virtual void Init()
	{
		Point_0 = FromPanel.Transform.position;
		Point_3 = ToPanel.Transform.position;

		switch (Direction)
		{
			case DirectionType.RIGHT:
				Point_1 = Point_0 + FromPanel.Transform.right * ControlPointDistance;
				Point_2 = Point_3 - ToPanel.Transform.right * ControlPointDistance;
				break;
			case DirectionType.LEFT:
				Point_1 = Point_0 - FromPanel.Transform.right * ControlPointDistance;
				Point_2 = Point_3 + ToPanel.Transform.right * ControlPointDistance;
				break;
			case DirectionType.UP:
				Point_1 = Point_0 + FromPanel.Transform.up * ControlPointDistance;
				Point_2 = Point_3 - ToPanel.Transform.up * ControlPointDistance;
				break;
			case DirectionType.DOWN:
				Point_1 = Point_0 - FromPanel.Transform.up * ControlPointDistance;
				Point_2 = Point_3 + ToPanel.Transform.up * ControlPointDistance;
				break;
			default:
				break;
		}
	}
}

public class GUIHandler : MonoBehaviour
{
	protected const float _transitionTime = 0.5f;
	
	public Camera Camera;
	public Camera CameraFg;
	[SerializeField]
	protected AnimationCurve _cameraMoveCurve;
	[Header("Camera Transitions")]
	[SerializeField, ArrayElementTitle("PathType")]
	protected CameraTransition[] _cameraTransitions;

	/// <summary>
	/// Static, so each Init call overwrites it and it holds the camera of the handler initialized
	/// last.
	/// </summary>
	public static Transform CameraFgTransform;

	/// <summary>
	/// Filled with Dictionary.Add, which throws on a repeated key, so each PathType may appear once
	/// in _cameraTransitions.
	/// </summary>
	protected Dictionary<CameraPaths, int> _cameraTransitionsIds;
	protected Transform _cameraFgT;

	protected bool _isTransitioning;
	protected bool _isTransitioningFromCamera;
	/// <summary>
	/// Replacement first two curve points, used when a transition starts away from its configured
	/// start.
	/// </summary>
	protected Vector3 _camPoint_0;
	protected Vector3 _camPoint_1;
	/// <summary>
	/// Not touched by the base class; the derived handlers' blur fade uses it as its progress.
	/// </summary>
	protected float _t;
	protected float _transT;
	protected float _transTime;

	protected CameraTransition _curTransition;


	public virtual void Init()
	{
		_cameraFgT = CameraFg.transform;
		_cameraFgT.localPosition = Vector3.zero;
		CameraFgTransform = _cameraFgT;

		_cameraTransitionsIds = new Dictionary<CameraPaths, int>(_cameraTransitions.Length);
		for (int i = 0; i < _cameraTransitions.Length; i++)
		{
			_cameraTransitions[i].Init();
			_cameraTransitionsIds.Add(_cameraTransitions[i].PathType, i);
		}
	}

	public virtual void UpdateCanvasSizes(float width, float height)
	{
	}

	protected void Update()
	{
		OnUpdate();
	}

	protected virtual void OnUpdate()
	{
		if (_isTransitioning)
		{
			OnTransition();
		}
	}

	protected void OnTransition()
	{
		// _transT runs linearly from 0 to 1, and _cameraMoveCurve remaps it for easing before
		// sampling.
		_transT += Time.deltaTime / _transTime;
		if (_transT >= 1f)
		{
			// Completion is handled before positioning, so the final frame still places the camera
			// at the curve's end sample.
			_transT = 1f;
			_isTransitioning = false;
			_curTransition.FromPanel.Hide();
			_curTransition.ToPanel.Unlock();
		}

		_cameraFgT.position = CoolMaths.GetBezierPoint(_isTransitioningFromCamera ? _camPoint_0 : _curTransition.Point_0, _isTransitioningFromCamera ? _camPoint_1 : _curTransition.Point_1, _curTransition.Point_2, _curTransition.Point_3, _cameraMoveCurve.Evaluate(_transT));
		// The camera axis matching the direction is aimed along the curve tangent, negated for
		// LEFT and DOWN, so the camera faces its direction of travel.
		switch (_curTransition.Direction)
		{
			case DirectionType.RIGHT:
				_cameraFgT.right = CoolMaths.GetBezierDirection(_isTransitioningFromCamera ? _camPoint_0 : _curTransition.Point_0, _isTransitioningFromCamera ? _camPoint_1 : _curTransition.Point_1, _curTransition.Point_2, _curTransition.Point_3, _cameraMoveCurve.Evaluate(_transT));
				break;
			case DirectionType.LEFT:
				_cameraFgT.right = -CoolMaths.GetBezierDirection(_isTransitioningFromCamera ? _camPoint_0 : _curTransition.Point_0, _isTransitioningFromCamera ? _camPoint_1 : _curTransition.Point_1, _curTransition.Point_2, _curTransition.Point_3, _cameraMoveCurve.Evaluate(_transT));
				break;
			case DirectionType.UP:
				_cameraFgT.up = CoolMaths.GetBezierDirection(_isTransitioningFromCamera ? _camPoint_0 : _curTransition.Point_0, _isTransitioningFromCamera ? _camPoint_1 : _curTransition.Point_1, _curTransition.Point_2, _curTransition.Point_3, _cameraMoveCurve.Evaluate(_transT));
				break;
			case DirectionType.DOWN:
				_cameraFgT.up = -CoolMaths.GetBezierDirection(_isTransitioningFromCamera ? _camPoint_0 : _curTransition.Point_0, _isTransitioningFromCamera ? _camPoint_1 : _curTransition.Point_1, _curTransition.Point_2, _curTransition.Point_3, _cameraMoveCurve.Evaluate(_transT));
				break;
		}
	}

	public void TransitionFromPanelToPanel(CameraPaths path, float time = _transitionTime)
	{
		_transTime = time;

		// Throws KeyNotFoundException if no transition is configured for this path type.
		_curTransition = _cameraTransitions[_cameraTransitionsIds[path]];

		_curTransition.FromPanel.Lock();
		_curTransition.ToPanel.Show();
		_curTransition.ToPanel.Lock();

		// Unity's Vector3 inequality is approximate. Any real offset starts the curve at the
		// camera, with a handle along the camera's own axis so motion continues from its current
		// heading.
		if (_cameraFgT.position != _curTransition.Point_0)
		{
			_isTransitioningFromCamera = true;
			_camPoint_0 = _cameraFgT.position;
			switch (_curTransition.Direction)
			{
				case DirectionType.RIGHT:
					_camPoint_1 = _camPoint_0 + _cameraFgT.right * CameraTransition.ControlPointDistance;
					break;
				case DirectionType.LEFT:
					_camPoint_1 = _camPoint_0 - _cameraFgT.right * CameraTransition.ControlPointDistance;
					break;
				case DirectionType.UP:
					_camPoint_1 = _camPoint_0 + _cameraFgT.up * CameraTransition.ControlPointDistance;
					break;
				case DirectionType.DOWN:
					_camPoint_1 = _camPoint_0 - _cameraFgT.up * CameraTransition.ControlPointDistance;
					break;
				default:
					break;
			}
		}
		else
		{
			_isTransitioningFromCamera = false;
		}

		// Progress is reset, so calling this during a running transition restarts from the
		// camera's current position.
		_transT = 0f;
		_isTransitioning = true;
	}
}
