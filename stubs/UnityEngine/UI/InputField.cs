// Engine stand-in: InputField, a UI text field. It keeps its text and whether it has focus; text typed
// by the player reaches it through the game's own code setting text.
namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour
    {
        [SerializeField] string _text = "";
        [System.NonSerialized] bool _isFocused;

        public InputField() { }

        public string text { get { return _text; } set { _text = value ?? ""; } }

        public bool isFocused { get { return _isFocused; } }

        public void ActivateInputField() { _isFocused = true; }

        public void DeactivateInputField() { _isFocused = false; }
    }
}
