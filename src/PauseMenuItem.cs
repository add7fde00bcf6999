using UnityEngine;

///<summary>
///Obiekt w pauzie
///</summary>
public class PauseMenuItem : MonoBehaviour
{
    public bool IsForceApplied = false;

    [SerializeField] private SpriteRenderer _renderer;
    [SerializeField] private Transform _spriteT;

    private GameObject _gameObject;
    private Transform _transform;
    private Rigidbody _rigidbody;

    /// <summary>
    /// Zwraca czy aktywny
    /// </summary>
    public bool IsActive
    {
        get { return _gameObject.activeSelf; }
    }

    /// <summary>
    /// Zwraca Transform
    /// </summary>
    public Transform Transform
    {
        get { return _transform; }
    }

    public void Init()
    {
        _gameObject = gameObject;
        _transform = transform;
        _rigidbody = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Ustawia sprite obiektu
    /// </summary>
    /// <param name="s"></param>
    public void SetSprite(Sprite s)
    {
        _renderer.sprite = s;
        // Moves the sprite down by half its scaled height so that the object's origin sits at the
        // sprite's top edge. For example, a height of 2 at scale 1 gives an offset of -1 on y.
        _spriteT.localPosition = -Vector2.up * s.bounds.size.y * .5f * _spriteT.localScale.y;
    }

    /// <summary>
    /// Ustawia lokalny pozycje obiektu
    /// </summary>
    /// <param name="pos"></param>
    public void SetPosition(Vector2 pos)
    {
        _transform.localPosition = (Vector3)pos;
    }

    /// <summary>
    /// Włącza/wyłącza obiekt
    /// </summary>
    /// <param name="state"></param>
    public void SetActive(bool state)
    {
        _gameObject.SetActive(state);
    }

    /// <summary>
    /// Aplikowanie siły 
    /// </summary>
    /// <param name="force"></param>
    public void ApplyForce(Vector3 force)
    {
        // Velocity is reset first, so each impulse gives the same result whatever the previous
        // motion was.
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.AddForce(force, ForceMode.Impulse);
    }

    ///<summary>
    ///Sprawdza czy obiekt znajduje się w granicach bordera
    ///<param>Rozmiar bordera</param>
    ///<return>Czy obiekt mieści się w granicach bordera</return>
    ///</summary>
    public bool CheckInsideBorder(Vector2 size)
    {
        // The border is centred on the parent origin. For a size of 10x6, the allowed range is x
        // in -5..5 and y in -3..3, inclusive.
        if (_transform.localPosition.x < -size.x * .5f ||
            _transform.localPosition.x > size.x * .5f ||
            _transform.localPosition.y < -size.y * .5f ||
            _transform.localPosition.y > size.y * .5f)
        {
            return false;
        }

        return true;
    }
}
