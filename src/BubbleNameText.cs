/*
 * Shows a name in a Text whose material is this object's own copy of the font material, so the
 * "_ColorBubble" and "_Visibility" shader values can change here without touching other text using
 * that font. Init must run before the setters and UpdateRenderer, because it creates that copy and
 * fetches the CanvasRenderer.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleNameText : MonoBehaviour {

    private const string _visibilityName = "_Visibility";
    private const string _maskColorName = "_ColorBubble";

    [SerializeField]
    private Text _nameText;

    public Material _curMat;

    private CanvasRenderer _renderer;

    public Text Text {
        get {
            return _nameText;
        }
    }

    public void Init() {
        _curMat = Instantiate(_nameText.font.material);
        _nameText.material = _curMat;

        _renderer = GetComponent<CanvasRenderer>();
    }

    protected void UpdateRenderer() {
        _renderer.Clear();
        _renderer.materialCount = 1;
        _renderer.SetMaterial(_curMat, null);
    }

    public void SetActive(bool state) {
        _nameText.enabled = state;
    }

    public void SetName(string name) {
        _nameText.text = name;
    }

    public void SetMaskColor(Color col) {
        _curMat.SetColor(_maskColorName, col);
    }

    public void SetVisibility(float a) {
        // Reads the material back from the Text, which after Init is the copy assigned there.
        _nameText.material.SetFloat(_visibilityName, a);
    }
}
