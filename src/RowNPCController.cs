/*
 * Load-list row for a stored NPC that can add it to the encounter or delete it. The name notes how
 * many encounter entries carry this NPC's id as their PreviousID.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RowNPCController : RowController
{
    MPLoadNPC mp;

    public void Start()
    {
        mp = transform.parent.parent.parent.GetComponent<MPLoadNPC>();
    }

    public void PostRepopulate()
    {
        int Amount = BattleHelperManager.instance.currentEncounter.Where(x => x.entity.PreviousID == this.entity.id).Count();
        if(Amount > 0)
        {
            Name.text += "\n" + Amount + " already in list";
            // Raises each channel of red by 85/255 and clamps it, so (1, 0.4, 0.3) becomes about
            // (1, 0.73, 0.63).
            this.Name.color = new Color(Mathf.Clamp01(RowController.red.r + (85f / 255f)), Mathf.Clamp01(RowController.red.g + (85f / 255f)), Mathf.Clamp01(RowController.red.b + (85f / 255f)), 1f);
        }else{
            this.Name.color = RowController.red;
        }
    }

    public void AddToEncounter()
    {
        BattleHelperManager.instance.AddEntityToCurrentEncounter(entity, false);
        // Redraws so the "already in list" count includes the entry just added.
        Repopulate();
    }

    public void DeleteFromLocalStorage()
    {
        BattleHelperManager.instance.DeleteNPC(entity);
        mp.PopulateNPCs();
    }
}
