/*
 * Popup type with no members beyond ModularPopup's.
 */
using UnityEngine;
using UnityEngine.UI;

public class MPNewParty : ModularPopup
{
}
