/*
 * Cycles the character's glitter colour around the hue wheel while keeping its saturation and
 * brightness. Init splits the base colour into HSV, then each OnUpdate advances the hue and
 * applies the rebuilt colour through SetMainBlock.
 */
using UnityEngine;

public class VentCreature : Character
{
    [Header("Vent Creature")]
    [SerializeField]
    private float _glitterColorAnimTime;
    private float _glitterColor_H;
    private float _glitterColor_S;
    private float _glitterColor_V;

    public override void Init()
    {
        base.Init();

        Color.RGBToHSV(this._glitterColor, out this._glitterColor_H, out this._glitterColor_S, out this._glitterColor_V);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        this.AnimateGlitterColor();
    }

    private void AnimateGlitterColor()
    {
        // Hue makes one full turn per _glitterColorAnimTime seconds and wraps by subtracting 1,
        // e.g. 1.02 becomes 0.02.
        this._glitterColor_H += Time.deltaTime / this._glitterColorAnimTime;
        if (this._glitterColor_H >= 1.0f)
        {
            this._glitterColor_H--;
        }
        this._glitterColor = Color.HSVToRGB(this._glitterColor_H, this._glitterColor_S, this._glitterColor_V);
        this.SetMainBlock();
    }
}
