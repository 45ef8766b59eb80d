/*
 * Rejects newline characters typed into a name field by hooking UIInput's per-character
 * validation. Returning '\0' discards the character.
 */
using UnityEngine;

[RequireComponent(typeof(UIInput))]
public class GUINameInputValidator : MonoBehaviour
{
    private UIInput m_input = null;

    private static char[] InvalidChars = { '\n' };

    void Start()
    {
        m_input = GetComponent<UIInput>();
        // Hooked in Start, so input arriving before Start runs is not filtered.
        m_input.onValidate = OnInputValidate;
    }

    private char OnInputValidate(string text, int charIndex, char addedChar)
    {
        foreach (char invalidCharacters in InvalidChars)
        {
            if (addedChar == invalidCharacters)
            {
                return '\0';
            }
        }

        return addedChar;
    }
}
