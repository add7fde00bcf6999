/*
 * Shows a modem number as a row of digit sprites centred on this object, or hides the object when
 * the modem is not working or no number exists for its id. If the numbers are not loaded yet at
 * Start, it subscribes to the static ModemNumbersLoaded callback and waits; otherwise it fills the
 * sprites at once. After filling, the sprites are laid out horizontally.
 */
using System;
using UnityEngine;

public class ModemNumberTag : MonoBehaviour
{
    private const float SPACE_WIDTH = 0.2f;


    // Public static callbacks

    public static Action ModemNumbersLoaded;


    [SerializeField] private int _id;
    [SerializeField] private Sprite[] _numbers;
    [SerializeField] private SpriteRenderer[] _renderers;

    private GameObject _go;
    private Transform[] _renderers_Ts;

    void Awake()
    {
        _go = gameObject;

        _renderers_Ts = new Transform[_renderers.Length];
        for (int i = 0; i < _renderers.Length; i++)
        {
            _renderers_Ts[i] = _renderers[i].transform;
        }
    }

    void Start()
    {
        if (!TelephoneManager.IsModemWorking)
        {
            _go.SetActive(false);
            return;
        }

        if (TelephoneManager.ModemNumbers == null)
            ModemNumbersLoaded += OnModemNumbersLoaded;
        else
            this.OnModemNumbersLoaded();
    }

    private void OnDestroy()
    {
        // Assigning null drops every handler on the static callback, not only this object's.
        ModemNumbersLoaded = null;
    }

    private void OnModemNumbersLoaded()
    {
        if (_id < TelephoneManager.ModemNumbers.Length)
        {
            string num = TelephoneManager.ModemNumbers[_id];
            int digit;

            for (int i = 0; i < num.Length; i++)
            {
                // Subtracting 48, the character code of '0', turns a digit character into a sprite
                // index: '7' (55) gives 7. The number must have no more characters than there are
                // renderers, and each result must index into _numbers.
                digit = num[i] - 48;
                _renderers[i].sprite = _numbers[digit];
            }

            SetNumbersPositions();
        }
        else
        {
            _go.SetActive(false);
        }
    }

    private void SetNumbersPositions()
    {
        float width = 0;

        for (int i = 0; i < _renderers.Length; i++)
        {
            // extents.x is half of a sprite's width, so doubling it gives the full width.
            width += _renderers[i].sprite.bounds.extents.x * 2f;
        }

        width += SPACE_WIDTH * (_renderers.Length - 1);

        Vector3 pos;
        // Starting at minus half the total centres the row: three sprites 1 wide give 3 + 2 * 0.2
        // = 3.4, so the centres land at -1.2, 0 and 1.2.
        float xx = -width * 0.5f;

        for (int i = 0; i < _renderers.Length; i++)
        {
            xx += _renderers[i].sprite.bounds.extents.x;

            pos = Vector3.zero;
            pos.x = xx;
            _renderers_Ts[i].localPosition = pos;

            xx += _renderers[i].sprite.bounds.extents.x;
            xx += SPACE_WIDTH;
        }
    }
}
