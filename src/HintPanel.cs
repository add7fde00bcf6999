/*
 * Places one action icon over the panel at a normalised position. ShowHintUse picks the sprite by
 * id, enables the image and positions it, and HideHintUse disables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class HintPanel : Panel
{
	[SerializeField]
	private Sprite[] _actionIcons;
	[SerializeField]
	private RectTransform _hintUse;		// hint "leftAlt + action"
	private Image _hintImage;

	//_____________________________________________________________________

	// PUBLIC METHODS
	//_____________________________________________________________________

	public override void Init()
	{
		base.Init();

		_hintImage = _hintUse.GetComponent<Image>();
		_hintImage.enabled = false;
	}

	// use
	public void ShowHintUse(int id, Vector2 pos)
	{
		// id must be a valid index into _actionIcons.
		_hintImage.sprite = _actionIcons[id];
		if (!_hintImage.enabled)
		{
			_hintImage.enabled = true;
		}
			
		// Subtracting 0.5 and scaling by the panel size turns a 0..1 position into an offset from
		// the panel middle; on a 1920×1080 panel, (0.75, 0.5) becomes (480, 0).
		Vector2 posi = new Vector2(pos.x - 0.5f, pos.y - 0.5f);
		posi.x *= _transform.sizeDelta.x;
		posi.y *= _transform.sizeDelta.y;
		_hintUse.anchoredPosition = posi;
	}
	public void HideHintUse()
	{
		if (_hintImage.enabled)
		{
			_hintImage.enabled = false;
		}
	}
}
