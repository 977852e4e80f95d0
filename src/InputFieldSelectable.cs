using UnityEngine;
using UnityEngine.UI;

// Input field that the VR keyboard types into.
public class InputFieldSelectable : InputField
{
    public void InputText(string input)
    {
        Append(input);
    }

    // Deletes the selection, or the character before the caret.
    public void Backspace()
    {
        if (readOnly)
            return;
        string current = text;
        int start = Mathf.Clamp(Mathf.Min(selectionAnchorPosition, selectionFocusPosition), 0, current.Length);
        int end = Mathf.Clamp(Mathf.Max(selectionAnchorPosition, selectionFocusPosition), 0, current.Length);
        if (end > start)
        {
            text = current.Remove(start, end - start);
            caretPosition = start;
        }
        else if (start > 0)
        {
            text = current.Remove(start - 1, 1);
            caretPosition = start - 1;
        }
    }
}
