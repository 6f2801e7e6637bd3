/*
 * Load-list row for a stored PC that can add it to the encounter or delete it. The name notes how
 * many encounter entries have this PC's id as their PreviousID.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RowPCController : RowController
{
    MPLoadPC mp;

    public void Start()
    {
        mp = transform.parent.parent.parent.GetComponent<MPLoadPC>();
    }

    public void PostRepopulate()
    {
        int Amount = BattleHelperManager.instance.currentEncounter.Where(x => x.entity.PreviousID == this.entity.id).Count();
        if(Amount > 0)
        {
            Name.text += "\n" + Amount + " already in list";
            // Lightens blue by 85/255 per channel with clamping, so (0.4, 0.8, 1) becomes about
            // (0.73, 1, 1).
            this.Name.color = new Color(Mathf.Clamp01(RowController.blue.r + (85f / 255f)), Mathf.Clamp01(RowController.blue.g + (85f / 255f)), Mathf.Clamp01(RowController.blue.b + (85f / 255f)), 1f);
        }else{
            this.Name.color = RowController.blue;
        }
    }

    public void AddToEncounter()
    {
        BattleHelperManager.instance.AddEntityToCurrentEncounter(entity, false);
        Repopulate();
    }

    public void DeleteFromLocalStorage()
    {
        BattleHelperManager.instance.DeletePC(entity);
        // Asks the owning popup to rebuild all PC rows after the delete.
        mp.PopulatePCs();
    }
}
