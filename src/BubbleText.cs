/*
 * Extends RichText with a normal and a whisper style for speech bubbles. Init copies both font
 * materials and builds whisper generation settings from the default ones. The three-argument
 * ShowText picks a material and settings, then hands off to the base two-argument ShowText.
 * UpdateRenderer draws the text mesh with the chosen material and the emoji mesh with its own
 * material. Mask color and visibility are written to both copies, so a later style switch keeps
 * the current values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BubbleText : RichText {

    private const string _visibilityName = "_Visibility";
    private const string _maskColorName = "_ColorBubble";

    [Header("BubbleText")]

    [SerializeField]
    private Font _whisperFont;

    [SerializeField]
    private Material _curMat;
    private Material _defMat;
    private Material _whisperMat;

    private TextGenerationSettings _whisperTextGenSettings;

    public override void Init(Action shownCallback) {
        base.Init(shownCallback);

        _defMat = Instantiate(_font.material);
        _whisperMat = Instantiate(_whisperFont.material);

        // TextGenerationSettings is a struct, so this assignment copies it, and changing the font
        // on the next line leaves _defTextGenSettings unchanged.
        _whisperTextGenSettings = _defTextGenSettings;
        _whisperTextGenSettings.font = _whisperFont;
    }

    protected override void UpdateRenderer() {
        _renderer.Clear();
        _renderer.materialCount = 1;
        _renderer.SetMaterial(_curMat, null);
        _renderer.SetMesh(_mesh);

        _emojiRenderer.Clear();
        _emojiRenderer.materialCount = 1;
        _emojiRenderer.SetMaterial(_emojiMaterial, null);
        _emojiRenderer.SetMesh(_emojiMesh);
    }

    public override void ShowText(string text, List<int> pauseIds, bool isWhisper) {
        if (isWhisper) {
            // Only the reference changes; UpdateRenderer applies it on the next redraw.
            _curMat = _whisperMat;
        } else {
            _curMat = _defMat;
        }

        if (isWhisper) {
            _curTextGenSettings = _whisperTextGenSettings;
        } else {
            _curTextGenSettings = _defTextGenSettings;
        }

        ShowText(text, pauseIds);
    }

    public void SetMaskColor(Color col) {
        _defMat.SetColor(_maskColorName, col);
        _whisperMat.SetColor(_maskColorName, col);
    }

    public void SetVisibility(float a) {
        _defMat.SetFloat(_visibilityName, a);
        _whisperMat.SetFloat(_visibilityName, a);
    }
}
