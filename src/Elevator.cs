/*
 * Runs one elevator car. It slides two doors open or shut along an animation curve with sounds,
 * keeps two mirrored button panels in step, and moves items found inside it into another elevator
 * at the same local offset. Init must run first. It wires both panels to OnButtonClicked and
 * OnButtonCleaned, which forward to the owner's callbacks, then sets the buttons and doors to
 * their idle state. While active, Update each frame checks whether the player is inside the bounds
 * box to unlock or lock the buttons, and steps any door animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Elevator : MonoBehaviour
{
    #region Variables

    private const float _openTime = 1f;
    /// <summary>
    /// Size of the overlap buffer for items. If more item colliders are in the box, only the first
    /// 20 found are handled.
    /// </summary>
    private const int _items_Count = 20;

    public string AreaName;

    [SerializeField] private int _id;
    /// <summary>
    /// Index into both button arrays. ResetButtons keeps this button pressed and blocked.
    /// </summary>
    [SerializeField] private int _pressedButtonId; // Floor

    [Space(10)]
    [SerializeField] private Vector3 _halfExtents;
    [SerializeField] private LayerMask _items_Mask;
    [SerializeField] private LayerMask _player_Mask;

    // Doors
    [Space(10)]
    [SerializeField] private Transform _door_L_Transform;
    [SerializeField] private Vector3 _door_L_ClosedPos;
    [SerializeField] private Vector3 _door_L_OpenedPos;

    [Space(10)]
    [SerializeField] private Transform _door_R_Transform;
    [SerializeField] private Vector3 _door_R_ClosedPos;
    [SerializeField] private Vector3 _door_R_OpenedPos;

    [Space(10)]
    [SerializeField] private AnimationCurve _doorCurve;

    [Space(10)]
    [SerializeField] private ElevatorButton[] _buttons;
    [SerializeField] private ElevatorButton[] _buttons_Alt;

    [SerializeField] private Collider _doorCollider;

    // Audio
    [Space(10)]
    [SerializeField] private AudioSource _audio_Door_Close;
    [SerializeField] private AudioSource _audio_Door_Bang;

    [Space(10)]
    [SerializeField] private AABB_Box _boundsBox;

    private Action<int, int> _elevatorButtonClicked_Callback;
    private Action<int> _elevatorButtonCleaned_Callback;

    private GameObject _gameObject;
    private Transform _transform;

    private bool _isActive;

    // Doors
    private bool _isOpening;
    private bool _isClosing;
    /// <summary>
    /// Progress value shared by the opening and closing animations. Starting either one resets it
    /// to 0.
    /// </summary>
    private float _t;

    // Items & Player
    private Collider[] _player_Collider;
    private Collider[] _items_Colliders;
    private List<int> _items_InstanceIds;
    private InventoryItem _item;
    private Vector3 _item_Pos;

    private Player _player;

    // Optimization
    private bool _isPlayerInside;

    #endregion

    #region UnityFunctions

    private void Update()
    {
        if (_isActive)
        {
            CheckForPlayer();

            if (_isOpening)
            {
                OnOpen();
            }

            if (_isClosing)
            {
                OnClose();
            }
        }
    }

    #endregion

    #region PrivateFunctions

    private void CheckForPlayer()
    {
        // Needs _player from Init; Init sets _isActive last, so Update does not reach this before
        // then.
        if (!_isPlayerInside && _boundsBox.IsInside(_player.GetPosition()))
        {
            _isPlayerInside = true;
            // Entering brings the panels back with only this floor pressed and blocked. Leaving
            // marks every button unusable.
            ResetButtons();
        }
        else if (_isPlayerInside && !_boundsBox.IsInside(_player.GetPosition()))
        {
            _isPlayerInside = false;
            LockButtons();
        }
    }

    #region Doors

    private void OnOpen()
    {
        // Adds 1/_openTime per second, so each door motion takes one second. The curve only
        // reshapes the pace between the fixed end poses.
        _t += Time.deltaTime / _openTime;

        if (_t >= 1f)
        {
            _isOpening = false;
            // Clamping to 1 leaves the doors exactly at their end pose, and the door sound is
            // swapped for the bang.
            _t = 1f;

            _audio_Door_Close.Stop();
            _audio_Door_Bang.Play();
        }

        _door_L_Transform.localPosition = Vector3.Lerp(_door_L_ClosedPos, _door_L_OpenedPos, _doorCurve.Evaluate(_t));
        _door_R_Transform.localPosition = Vector3.Lerp(_door_R_ClosedPos, _door_R_OpenedPos, _doorCurve.Evaluate(_t));
    }

    private void OnClose()
    {
        // Same timing as OnOpen, but lerps from the opened pose to the closed one.
        _t += Time.deltaTime / _openTime;

        if (_t >= 1f)
        {
            _isClosing = false;
            _t = 1f;

            _audio_Door_Close.Stop();
            _audio_Door_Bang.Play();
        }

        _door_L_Transform.localPosition = Vector3.Lerp(_door_L_OpenedPos, _door_L_ClosedPos, _doorCurve.Evaluate(_t));
        _door_R_Transform.localPosition = Vector3.Lerp(_door_R_OpenedPos, _door_R_ClosedPos, _doorCurve.Evaluate(_t));
    }

    #endregion

    #region Buttons

    private void OnButtonClicked(int bid)
    {
        // A click only counts if a player collider overlaps a box centred _halfExtents.y above the
        // pivot, so the box's floor sits at the elevator origin. A one-slot buffer is enough
        // because only a count of zero is tested.
        int overlapCount = Physics.OverlapBoxNonAlloc(_transform.position + Vector3.up * _halfExtents.y, _halfExtents, _player_Collider, Quaternion.identity, _player_Mask);

        if (overlapCount == 0)
        {
            return;
        }

        // Passes this elevator's id and the button index to the owner.
        _elevatorButtonClicked_Callback(_id, bid);
    }

    private void OnButtonCleaned(int bid)
    {
        _elevatorButtonCleaned_Callback(bid);
    }

    #endregion

    #endregion

    #region PublicFunctions

    public void Init(Player player, Action<int, int> onElevatorButtonClicked, Action<int> onElevatorButtonCleaned)
    {
        _player = player;
        _elevatorButtonClicked_Callback = onElevatorButtonClicked;
        _elevatorButtonCleaned_Callback = onElevatorButtonCleaned;

        _gameObject = gameObject;
        _transform = transform;

        // The panels are walked together, so _buttons_Alt must be at least as long as _buttons.
        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].Init(OnButtonClicked, OnButtonCleaned);
            _buttons_Alt[i].Init(OnButtonClicked, OnButtonCleaned);
        }

        _items_Colliders = new Collider[_items_Count];
        _items_InstanceIds = new List<int>(_items_Count);
        _player_Collider = new Collider[1];

        // In this order this floor ends up pressed and blocked, but every button stays unusable
        // until CheckForPlayer sees the player enter.
        ResetButtons();
        CloseDoors();
        LockButtons();

        _isActive = true;
    }

    // Add in elevator from opened elevator
    public void TeleportItems(Elevator newElevator)
    {
        // Clears results from the previous call; only the first overlapCount slots are read below.
        for (int i = 0; i < _items_Colliders.Length; i++)
        {
            _items_Colliders[i] = null;
        }

        _items_InstanceIds.Clear();

        int overlapCount = Physics.OverlapBoxNonAlloc(_transform.position + Vector3.up * _halfExtents.y, _halfExtents,
            _items_Colliders, Quaternion.identity, _items_Mask);

        if (overlapCount > 0)
        {
            for (int i = 0; i < overlapCount; i++)
            {
                // The InventoryItem is looked up on the attached rigidbody when there is one,
                // otherwise on the collider itself. The id list skips repeats, so an item with
                // three colliders in the box moves only once.
                if (_items_Colliders[i].attachedRigidbody != null)
                {
                    _item = _items_Colliders[i].attachedRigidbody.GetComponent<InventoryItem>();
                }
                else
                {
                    _item = _items_Colliders[i].GetComponent<InventoryItem>();
                }

                if (_item == null)
                {
                    continue;
                }

                if (_items_InstanceIds.Contains(_item.GetInstanceID()))
                {
                    continue;
                }

                // Calc new pos
                _item_Pos = GetElevatorPosition_Local(_item.GetPosition());
                // Mapping into this elevator's local space and back out through the other
                // elevator's transform keeps the item's relative spot. It is then raised 0.05
                // units.
                _item_Pos = newElevator.GetElevatorPosition_World(_item_Pos) + Vector3.up * 0.05f;
                
                _item.SetPosition(_item_Pos);
                _items_InstanceIds.Add(_item.GetInstanceID());
            }
        }
    }

    public void OpenDoors(bool isAnimated = false)
    {
        // The door collider turns off as soon as opening starts, before any animation runs.
        _doorCollider.enabled = false;

        if (isAnimated)
        {
            // When animated, Update steps OnOpen until it finishes. Otherwise the doors jump
            // straight to the opened pose with no sound.
            _t = 0f;
            _isOpening = true;
			_audio_Door_Close.Play();
        }
        else
        {
            _door_L_Transform.localPosition = _door_L_OpenedPos;
            _door_R_Transform.localPosition = _door_R_OpenedPos;
        }
    }

    public void CloseDoors(bool isAnimated = false)
    {
        // The collider is turned on as soon as closing starts, so the doorway blocks at once even
        // while the doors are animating.
        _doorCollider.enabled = true;

        if (isAnimated)
        {
            _t = 0f;
            _isClosing = true;
            _audio_Door_Close.Play();
        }
        else
        {
            _door_L_Transform.localPosition = _door_L_ClosedPos;
            _door_R_Transform.localPosition = _door_R_ClosedPos;
        }
    }

    public void ResetButtons()
    {
        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].SetPressed(false);
            _buttons[i].SetBlocked(false);
            _buttons_Alt[i].SetPressed(false);
            _buttons_Alt[i].SetBlocked(false);
        }

        // _pressedButtonId must be a valid index into both arrays.
        _buttons[_pressedButtonId].SetPressed(true);
        _buttons[_pressedButtonId].SetBlocked(true);

        _buttons_Alt[_pressedButtonId].SetPressed(true);
        _buttons_Alt[_pressedButtonId].SetBlocked(true);
    }

    public void LockButtons()
    {
        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].SetHintAndUseBlocked(true);
            _buttons_Alt[i].SetHintAndUseBlocked(true);
        }
    }

    public void PressButton(int bid)
    {
        // The old button is released and the new one pressed and blocked, both with the second
        // argument true. _pressedButtonId itself is not changed, so a later ResetButtons brings
        // back this elevator's own floor.
        _buttons[_pressedButtonId].SetPressed(false, true);
        _buttons_Alt[_pressedButtonId].SetPressed(false, true);

        _buttons[bid].SetPressed(true, true);
        _buttons[bid].SetBlocked(true);

        _buttons_Alt[bid].SetPressed(true, true);
        _buttons_Alt[bid].SetBlocked(true);
    }

    /// <summary>
    /// This floor's button is skipped and keeps whatever block state ResetButtons or PressButton
    /// gave it.
    /// </summary>
    public void BlockButtons(bool state)
    {
        for (int i = 0; i < _buttons.Length; i++)
        {
            if (i == _pressedButtonId)
            {
                continue;
            }

            _buttons[i].SetBlocked(state);
            _buttons_Alt[i].SetBlocked(state);
        }

    }

    /// <summary>
    /// Sets whether the next CheckForPlayer treats a bounds test as an entry or an exit.
    /// </summary>
    public void SetPlayerInside(bool state)
    {
        _isPlayerInside = state;
    }

    public void SetActive(bool state)
    {
        _isActive = state;
    }

    public void Show()
    {
        _gameObject.SetActive(true);
    }

    public void Hide()
    {
        _gameObject.SetActive(false);
    }

    public void CleanButton(int bid, bool withAnimation)
    {
        _buttons[bid].Clean(withAnimation);
        _buttons_Alt[bid].Clean(withAnimation);
    }

    /// <summary>
    /// TeleportItems uses this with GetElevatorPosition_World to carry positions from one elevator
    /// to another.
    /// </summary>
    public Vector3 GetElevatorPosition_Local(Vector3 pos)
    {
        return _transform.InverseTransformPoint(pos);
    }

    public Vector3 GetElevatorPosition_World(Vector3 pos)
    {
        return _transform.TransformPoint(pos);
    }

    #endregion
}
