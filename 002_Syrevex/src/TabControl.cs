/*
 * Moves keyboard focus to nextField when Tab is pressed while this object's InputField is focused.
 */
using UnityEngine;

public class TabControl : MonoBehaviour
{
    public UnityEngine.UI.InputField nextField;

    private void Start()
    {
    }

    private void Update()
    {
        if (GetComponent<UnityEngine.UI.InputField>().isFocused && Input.GetKeyDown(KeyCode.Tab))
        {
            Debug.Log("Tab down");
            nextField.ActivateInputField();
        }
    }
}
