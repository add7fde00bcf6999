using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Interface for settings menu options.
/// </summary>
public interface ISettings
{
	/// <summary>
	/// Get the id type of this interface
	/// </summary>
	/// <returns>The type id.</returns>
	int GetTypeId();

	/// <summary>
	/// Gets the position.
	/// </summary>
	/// <returns>The position.</returns>
	Vector2 GetPosition();

	/// <summary>
	/// Sets the option text.
	/// </summary>
	/// <param name="text">Text.</param>
	void SetOptionText(string text);

	/// <summary>
	/// Sets the size of the background bar.
	/// </summary>
	/// <param name="value">Value.</param>
	void SetBgBarSize(float value);

	/// <summary>
	/// Occurs when chosen.
	/// </summary>
	/// <param name="state">If set to <c>true</c> state.</param>
	/// <param name="optionId">Option identifier.</param>
	void OnChosen(bool state, int optionId = 0);

	/// <summary>
	/// Occurs when chosen, on the next option.
	/// </summary>
	/// <returns>The chosen_ next.</returns>
	int OnChosen_Next();

	/// <summary>
	/// Occurs when chosen, on the previous option.
	/// </summary>
	/// <returns>The chosen_ previous.</returns>
	int OnChosen_Previous();

	/// <summary>
	/// Occurs on select.
	/// </summary>
	void OnSelect();

	/// <summary>
	/// Occurs on deselect.
	/// </summary>
	void OnDeselect();

	/// <summary>
	/// Prepare this settings interface to be destroyed.
	/// </summary>
	void DestroyNow();
}
