/*
 * Handles clicks on the form-two checkboxes. The clicked object's name decides its group: the
 * group's sprites on the GallaVo singleton are reset, the clicked box is marked pressed, and the
 * choice is written into GallaVo.Instance.Order. The four groups map to the order keys
 * TypeOfRiding, Pavement, TypeOfFit and Dirt. The code relies on GallaVo.Instance and its Order
 * already existing, which DialogForm1Save and DialogForm2 arrange.
 */
using UnityEngine;
using Syrevex;
using System;
using SimpleJSON;

namespace Syrevex
{
public class GallaVoDialog : MonoBehaviour
{
    /// <summary>
    /// The name prefix selects the group and the exact name selects the value. For example,
    /// "Button02Street" resets group Button02 and sets Order["Pavement"] to "Street". A name that
    /// contains a prefix but matches no exact name still shows as pressed, and the key is left
    /// unchanged.
    /// </summary>
    public void OnClick ()
    {
        string obj_name = gameObject.name;

        if (obj_name.Contains("Button01"))
        {
            print(obj_name);

            // The group reset must come before this button's own sprite is set; in the other order
            // the clicked box would be cleared too.
            ResetGroup("Button01");
            gameObject.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox_Pressed";

            if ( obj_name == "Button01MX" ) { GallaVo.Instance.Order["TypeOfRiding"] = "MX"; }
            if ( obj_name == "Button01Track" ) { GallaVo.Instance.Order["TypeOfRiding"] = "Track"; }
            if ( obj_name == "Button01Cruiser" ) { GallaVo.Instance.Order["TypeOfRiding"] = "Cruiser"; }
            if ( obj_name == "Button01Street" ) { GallaVo.Instance.Order["TypeOfRiding"] = "Street"; }

            print(GallaVo.Instance.Order["TypeOfRiding"]);
        }


        if (obj_name.Contains("Button02"))
        {
            print(obj_name);

            ResetGroup("Button02");
            gameObject.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox_Pressed";

            if ( obj_name == "Button02Track" ) { GallaVo.Instance.Order["Pavement"] = "Track"; }
            if ( obj_name == "Button02Street" ) { GallaVo.Instance.Order["Pavement"] = "Street"; }
            if ( obj_name == "Button02Touring" ) { GallaVo.Instance.Order["Pavement"] = "Touring"; }

            print(GallaVo.Instance.Order["Pavement"]);
        }


        if (obj_name.Contains("Button03"))
        {
            print(obj_name);

            ResetGroup("Button03");
            gameObject.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox_Pressed";

            if ( obj_name == "Button03Loose" ) { GallaVo.Instance.Order["TypeOfFit"] = "Loose"; }
            if ( obj_name == "Button03Snug" ) { GallaVo.Instance.Order["TypeOfFit"] = "Snug"; }
            if ( obj_name == "Button03Tight" ) { GallaVo.Instance.Order["TypeOfFit"] = "Tight"; }

            print(GallaVo.Instance.Order["TypeOfFit"]);
        }


        if (obj_name.Contains("Button04"))
        {
            print(obj_name);

            ResetGroup("Button04");
            gameObject.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox_Pressed";

            if ( obj_name == "Button04Track" ) { GallaVo.Instance.Order["Dirt"] = "Track"; }
            if ( obj_name == "Button04Trail" ) { GallaVo.Instance.Order["Dirt"] = "Trail"; }
            if ( obj_name == "Button04Adventure" ) { GallaVo.Instance.Order["Dirt"] = "Adventure"; }

            print(GallaVo.Instance.Order["Dirt"]);
        }
    }





    /// <summary>
    /// Sets every sprite in the named group back to unchecked, using the same buttons that
    /// DialogForm2 resets. Any other group string changes nothing.
    /// </summary>
    public void ResetGroup (string group)
    {
        if (group == "Button01")
        {
            GallaVo.Instance.Button01Street.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            GallaVo.Instance.Button01Cruiser.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            GallaVo.Instance.Button01Track.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            GallaVo.Instance.Button01MX.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
        }


        if (group == "Button02")
        {
            GallaVo.Instance.Button02Track.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            GallaVo.Instance.Button02Street.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            GallaVo.Instance.Button02Touring.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
        }


        if (group == "Button03")
        {
            GallaVo.Instance.Button03Loose.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            GallaVo.Instance.Button03Snug.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            GallaVo.Instance.Button03Tight.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
        }


        if (group == "Button04")
        {
            GallaVo.Instance.Button04Track.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            GallaVo.Instance.Button04Trail.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            GallaVo.Instance.Button04Adventure.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
        }

    }



}
}
