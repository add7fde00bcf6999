// Engine stand-in: InputField, a UI text field. It keeps its text and whether it has focus; while focused
// it takes the keys down in each frame, as the engine's field takes typing: letters (capitals with Shift),
// digits and space are added, Backspace deletes the last character.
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

        void Update()
        {
            if (!_isFocused) return;
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (Input.GetKeyDown(KeyCode.Backspace) && _text.Length > 0) _text = _text.Substring(0, _text.Length - 1);
            for (KeyCode k = KeyCode.Space; k <= KeyCode.Z; k++)
                if (Input.GetKeyDown(k) && (k == KeyCode.Space || char.IsLetterOrDigit((char)k)))
                    _text += shift ? char.ToUpper((char)k) : (char)k;
        }
    }
}
