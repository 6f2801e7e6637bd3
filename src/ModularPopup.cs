/*
 * Base popup component; ClosePopup destroys the popup's game object immediately.
 */
using UnityEngine;
using UnityEngine.UI;


public class ModularPopup : MonoBehaviour {

    public void ClosePopup()
    {
            DestroyImmediate(this.gameObject,true);
    }

}
