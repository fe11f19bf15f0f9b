/*
 * Receives OnClick messages but does nothing with them.
 */
namespace UnitySense
{
using UnityEngine;

public class UIInputShowKeyboardOnSelect : MonoBehaviour {

    void OnClick()
    {
    }

}
}
