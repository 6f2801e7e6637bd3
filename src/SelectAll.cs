/*
 * Keeps an input field's whole text selected while it has focus, and copies the text to the system
 * clipboard each time it reselects.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectAll : MonoBehaviour
{
    private InputField inF;

    public void Awake()
    {
        inF = this.GetComponent<InputField>();
    }

    public void Update()
    {
        if(inF.isFocused)
        {
            if(inF.selectionAnchorPosition != 0 || inF.selectionFocusPosition != inF.text.Length)
            {
                inF.selectionAnchorPosition = 0;
                inF.selectionFocusPosition = inF.text.Length;
                GUIUtility.systemCopyBuffer = inF.text;
            }
        }
    }
}
