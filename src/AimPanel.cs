/*
 * Shows, swaps or hides the crosshair image to match VideoSettingsManager.CurrentAimType. Init
 * applies the current type first and then stores OnAimTypeChanged in the manager's static
 * callback, replacing whatever that slot held; OnDestroy clears the slot again.
 */
using UnityEngine;
using UnityEngine.UI;

public class AimPanel : Panel
{
    [SerializeField]
    Image _aim_Image;
    [SerializeField]
    Sprite[] _aimSprites;

    private void OnDestroy()
    {
        // Clearing the static slot stops the manager from calling into this panel after it is
        // destroyed.
        VideoSettingsManager.OnAimTypeChanged_Callback = null;
    }

    public override void Init()
    {
        base.Init();

        OnAimTypeChanged();
        VideoSettingsManager.OnAimTypeChanged_Callback = OnAimTypeChanged;
    }

    /// <summary>
    /// _aimSprites needs at least two entries, with index 0 for TRANSPARENT and index 1 for OPAQUE;
    /// an aim type outside these three cases leaves the image unchanged.
    /// </summary>
    void OnAimTypeChanged()
    {
        switch (VideoSettingsManager.CurrentAimType)
        {
            case VideoSettingsManager.AimType.TRANSPARENT:
                {
                    _aim_Image.sprite = _aimSprites[0];
                    _aim_Image.enabled = true;
                }
                break;
            case VideoSettingsManager.AimType.OPAQUE:
                {
                    _aim_Image.sprite = _aimSprites[1];
                    _aim_Image.enabled = true;
                }
                break;
            case VideoSettingsManager.AimType.NONE:
                {
                    _aim_Image.enabled = false;
                }
                break;
        }
    }
}
