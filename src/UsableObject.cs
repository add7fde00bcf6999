/*
 * The base class for objects the player can hint at and use. Awake calls the virtual Init, so a
 * subclass extends setup by overriding Init and calling base first. Init caches the object and
 * transform, hides the outline and marks the object active. Hintability and usability are the
 * opposite of the blocked flags that subclasses set, OnHinted switches the outline and its shader
 * highlight, and Use plays _sfx.
 */
using UnityEngine;

public class UsableObject : MonoBehaviour, IHintable, IUsable
{
    private const string _highlightSwitchName = "_HighlightSwitch";

    [SerializeField]
    protected string _hintText = "Use";
    [SerializeField]
    protected SFX _sfx = SFX.NONE;

    [SerializeField]
    protected bool _isHintBlocked = false;
    [SerializeField]
    protected bool _isUseBlocked = false;

    [SerializeField]
    protected MeshRenderer _outline_Renderer = default;

    protected GameObject _gameObject;
    protected Transform _transform;

    /// <summary>
    /// Set by Init and SetActive, and cleared while paused. Subclasses such as ItemDispenser check
    /// it before acting.
    /// </summary>
    protected bool _isActive;

    protected MaterialPropertyBlock _outline_MatBlock;

    private void Awake()
    {
        Init();
    }

    public virtual void Init()
    {
        _gameObject = gameObject;
        _transform = transform;
        _outline_MatBlock = new MaterialPropertyBlock();

        if (_outline_Renderer != null)
            _outline_Renderer.enabled = false;

        _isActive = true;
    }

    public void SetActive(bool state)
    {
        // Caches the object on demand, in case SetActive is called before Awake has run Init.
        if (_gameObject == null)
            _gameObject = gameObject;

        _gameObject.SetActive(state);
        _isActive = state;
    }

    public void SetPaused(bool state)
    {
        _isActive = !state;
    }

    public virtual bool CheckHintable()
    {
        return !_isHintBlocked;
    }

    public virtual bool CheckUsable()
    {
        return !_isUseBlocked;
    }

    public Vector3 GetHintPosition()
    {
        if (_transform == null)
            _transform = transform;
        return _transform.position;
    }

    public virtual void OnHinted(bool state)
    {
        if (_outline_Renderer == null)
            return;

        // Creates the block on demand if OnHinted runs before Init has created one.
        if (_outline_MatBlock == null)
            _outline_MatBlock = new MaterialPropertyBlock();

        _outline_Renderer.enabled = state;
        // The current block is read first, so other values on it are kept when the switch is
        // written.
        _outline_Renderer.GetPropertyBlock(_outline_MatBlock);
        _outline_MatBlock.SetFloat(_highlightSwitchName, state ? 1f : 0f);
        _outline_Renderer.SetPropertyBlock(_outline_MatBlock);
    }

    public virtual void Use(Transform joint = default)
    {
        // SFX.NONE means the object makes no sound on use.
        if (_sfx != SFX.NONE)
            AudioManager.instance.PlaySFX(_sfx);
    }

    public string GetHintText()
    {
        return _hintText;
    }
}
