/*
 * Shows one child object while this object has UI selection and the other otherwise, starting
 * unselected.
 */
using UnityEngine;

public class GUISelectedToggle : MonoBehaviour
{
    public GameObject defaultObject;
    public GameObject selectedObject;

    private void OnSelect(bool isSelected)
    {
        defaultObject.SetActive(!isSelected);
        selectedObject.SetActive(isSelected);
    }

    private void Awake()
    {
        OnSelect(false);
    }
}
