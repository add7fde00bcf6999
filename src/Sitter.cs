/*
 * A hintable seat that has a path, the path's measured length and a width, with empty OnSit and
 * OnStand for subclasses to override. Awake measures the path at accuracy 50 and hides the
 * outline. OnHinted shows or hides the outline and sets its shader highlight switch through a
 * property block.
 */
using UnityEngine;

public class Sitter : MonoBehaviour, IHintable
{
    private const string _highlightSwitchName = "_HighlightSwitch";
    private const int _pathLengthAccuracy = 50;

    public NavPath Path;

    public float PathLength;
    public float Width;

    [SerializeField]
    protected string _hintText = "Sit";

    [SerializeField]
    protected Transform _hintJoint = default;
    [SerializeField]
    protected bool _isHintBlocked = false;

    [SerializeField]
    private MeshRenderer _outline_Renderer = default;

    private bool _isSitting = false;
    private MaterialPropertyBlock _outline_MatBlock;

    private void Awake()
    {
        // The length is measured once here. It does not follow later changes to Path unless it is
        // measured again.
        PathLength = Path.GetLength(_pathLengthAccuracy);

        _outline_MatBlock = new MaterialPropertyBlock();
        _outline_Renderer.enabled = false;
    }

    public bool CheckHintable()
    {
        return !_isHintBlocked;
    }

    public Vector3 GetHintPosition()
    {
        return _hintJoint.position;
    }

    public void OnHinted(bool state)
    {
        _outline_Renderer.enabled = state;
        // The renderer's current block is read first, so other per-renderer values already on it
        // are kept when the switch is written back.
        _outline_Renderer.GetPropertyBlock(_outline_MatBlock);
        _outline_MatBlock.SetFloat(_highlightSwitchName, state ? 1f : 0f);
        _outline_Renderer.SetPropertyBlock(_outline_MatBlock);
    }

    public virtual void OnSit()
    {

    }

    public virtual void OnStand()
    {

    }

    public string GetHintText()
    {
        return _hintText;
    }
}
