/*
 * Confirmation popup that clears the current encounter, then closes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class MPAreYouSureYouWantToClearTheList : ModularPopup
{



    public void ClearTheList()
    {
        BattleHelperManager.instance.ClearCurrentEncounter(false);
        ClosePopup();

    }

}
