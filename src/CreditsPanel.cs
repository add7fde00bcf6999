/*
 * Fades a credits image and a credits text independently between clear and their starting colors
 * along one curve. It also plays the image's sprites once as a frame animation. The Show and Hide
 * methods set each fade's duration and direction, and Update advances them while the panel is
 * active and unlocked. Init must run first so the starting colors are captured.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsPanel : Panel
{
    [SerializeField]
    private Text _text;
    [SerializeField]
    private Image _image;
    [SerializeField]
    private RectTransform _image_T;
    [SerializeField]
    private RectTransform _frame_T;
    [SerializeField]
    private AnimationCurve _showCurve;

    [Space(10)]
    [SerializeField]
    private Sprite[] _image_Sprites;

    private bool _isShowingImage;
    private bool _isHidingImage;
    private bool _isShowingText;
    private bool _isHidingText;

    private Color _initialTextColor;
    private Color _initialImageColor;

    private float _showImageT;
    private float _showImageTime;

    private float _showTextT;
    private float _showTextTime;

    private int _curImageFrameId;
    private bool _isAnimating;
    private float _animT;

    public override void Init()
    {
        base.Init();

        _initialTextColor = _text.color;
        _initialImageColor = _image.color;
    }

    private void Update()
    {
        if (IsActive && !_isLocked)
        {
            // The image and text fades are checked separately, so both can advance in the same
            // frame.
            if (_isShowingImage)
            {
                OnShowImage();
            }
            else
            if (_isHidingImage)
            {
                OnHideImage();
            }
            if (_isShowingText)
            {
                OnShowText();
            }
            else
            if (_isHidingText)
            {
                OnHideText();
            }

            if (_isAnimating)
            {
                OnAnimateImage();
            }
        }
    }

    private void OnAnimateImage()
    {
        // A new frame is shown every 0.33 s, starting with sprite 0 again. With 3 sprites: sprite
        // 0 at about 0.33 s, sprite 1 at 0.66 s, sprite 2 at 0.99 s, and then the animation stops.
        _animT += Time.deltaTime / 0.33f;
        if (_animT >= 1f)
        {
            _animT -= 1f;

            _image.sprite = _image_Sprites[_curImageFrameId];
            _curImageFrameId++;
            if (_curImageFrameId == _image_Sprites.Length)
            {
                _isAnimating = false;
            }
        }
    }

    private void OnShowImage()
    {
        _showImageT += Time.deltaTime / _showImageTime;
        if (_showImageT >= 1f)
        {
            _showImageT = 1f;
            _isShowingImage = false;
        }
        _image.color = Color.Lerp(Color.clear, _initialImageColor, _showCurve.Evaluate(_showImageT));
    }

    private void OnHideImage()
    {
        _showImageT -= Time.deltaTime / _showImageTime;
        if (_showImageT <= 0f)
        {
            _showImageT = 0f;
            _isHidingImage = false;
            // A fully hidden image is also disabled; ShowImage enables it again.
            _image.enabled = false;
        }
        _image.color = Color.Lerp(Color.clear, _initialImageColor, _showCurve.Evaluate(_showImageT));
    }

    private void OnShowText()
    {
        _showTextT += Time.deltaTime / _showTextTime;
        if (_showTextT >= 1f)
        {
            _showTextT = 1f;
            _isShowingText = false;
        }
        _text.color = Color.Lerp(Color.clear, _initialTextColor, _showCurve.Evaluate(_showTextT));
    }

    private void OnHideText()
    {
        _showTextT -= Time.deltaTime / _showTextTime;
        if (_showTextT <= 0f)
        {
            _showTextT = 0f;
            _isHidingText = false;
            _text.enabled = false;
        }
        _text.color = Color.Lerp(Color.clear, _initialTextColor, _showCurve.Evaluate(_showTextT));
    }

    public void SetImage(Sprite[] sprites)
    {
        // Width is the first sprite's aspect ratio times the current height. A 200×100 sprite at
        // height 300 gives a width of 600. The array must hold at least one sprite.
        _image_T.sizeDelta = new Vector2(sprites[0].rect.width / sprites[0].rect.height * _image_T.sizeDelta.y, _image_T.sizeDelta.y);
        _frame_T.sizeDelta = new Vector2(sprites[0].rect.width / sprites[0].rect.height * _frame_T.sizeDelta.y, _frame_T.sizeDelta.y);

        _image_Sprites = sprites;
        _image.sprite = _image_Sprites[0];
    }

    public void SetText(string text)
    {
        _text.text = text;
    }

    public void ShowImage(float time)
    {
        _showImageTime = time;

        _image.enabled = true;
        // Uses the current progress instead of resetting it, so showing after a partial hide
        // resumes from there.
        _image.color = Color.Lerp(Color.clear, _initialImageColor, _showCurve.Evaluate(_showImageT));
        _isShowingImage = true;
        _isHidingImage = false;

        _isAnimating = true;
        _curImageFrameId = 0;
        _animT = 0f;
    }

    public void HideImage(float time)
    {
        _showImageTime = time;

        _isShowingImage = false;
        _isHidingImage = true;
    }

    public void ShowText(float time)
    {
        _showTextTime = time;

        _text.enabled = true;
        // Like the image, the text fade resumes from its current progress.
        _text.color = Color.Lerp(Color.clear, _initialTextColor, _showCurve.Evaluate(_showTextT));
        _isShowingText = true;
        _isHidingText = false;
    }

    public void HideText(float time)
    {
        _showTextTime = time;

        _isShowingText = false;
        _isHidingText = true;
    }
}
