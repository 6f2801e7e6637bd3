/*
 * Row for one saved entity list in the load-list popup, offering load, merge and delete. The
 * owning MPLoadList is found three parents up in Start, and each action ends by closing or
 * refreshing that popup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RowListController : RowController
{
    MPLoadList mp;

    private EntityList list;

    public void Start()
    {
        mp = transform.parent.parent.parent.GetComponent<MPLoadList>();
    }

    public void PopulateFromList(EntityList l, bool copy = false)
    {
        if (copy)
        {
            list = l;
        }
        else
        {
            list = EntityList.Copy(l);
        }

        RepopulateViaList();
    }

    public void RepopulateViaList()
    {
        // Stored lists are fetched on every redraw, so the numbering reflects current storage.
        List<EntityList> Lists = BattleHelperManager.instance.GetLocalLists();

        Name.text = list.Name;

        //if this has a twin, append a number
        if (Lists.Where(x => x.Name == Name.text).Count() > 1)
        {
            // Numbers a list by its position, found by id, among stored lists with the same name;
            // the first one stays plain. First throws if no stored list has this list's id.
            int count = Lists.Where(x => x.Name == Name.text).ToList().IndexOf(Lists.Where(x => x.id == list.id).First());
            if (count > 0)
            {
                Name.text += "(" + count + ")";
            }
        }
    }

    public void LoadListIntoEncounter()
    {
        // Replaces the whole encounter with the saved entities; the round counter is restored only
        // when the list saved one.
        BattleHelperManager.instance.ClearCurrentEncounter(false);
        foreach(Entity E in list.list)
        {
            BattleHelperManager.instance.AddEntityToCurrentEncounter(E, true);
        }
        BattleHelperManager.instance.ReOrderEncounter(true, false);
        if(list.roundNumber != null)
        {
            BattleHelperManager.instance.turnCount = (int)list.roundNumber;
            BattleHelperManager.instance.UpdateTurnCounter();
        }
        mp.ClosePopup();
    }

    public void MergeListWithEncounter()
    {
        foreach(Entity E in list.list)
        {
            //is not already included
            if(!BattleHelperManager.instance.currentEncounter.Where(x => x.entity.id == E.id).Any())
            {
                // Merging skips any entity whose id is already in the encounter and leaves the
                // round counter unchanged.
                BattleHelperManager.instance.AddEntityToCurrentEncounter(E, true);
            }
        }
        BattleHelperManager.instance.ReOrderEncounter(true, false);
        mp.ClosePopup();
    }

    public void DeleteFromLocalStorage()
    {
        BattleHelperManager.instance.DeleteList(list);
        mp.PopulateLists();
    }
}
