/*
 * Lets the user choose which other creatures in the current encounter an entity targets, save the
 * entity locally, or remove it from the encounter. RefreshTargets starts RefreshTargetsRoutine,
 * which waits frame by frame until the entity is in the encounter, prunes its target list and
 * refills the add and remove dropdowns. Dropdown entries are labels from numberedName. The change
 * handlers map the chosen label back to an encounter row, edit entity.targets and refresh again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;


public class MPEntityOptions : ModularPopup {
  public Entity entity;
  /// <summary>
  /// True while a refresh routine is running or waiting, so further RefreshTargets calls in that
  /// time are dropped instead of starting a second routine.
  /// </summary>
  bool isRefreshingTargets = false;
  public void SetTitle(string text) {
    transform.Find("Title").GetComponent<Text>().text = text;
    RefreshTargets();
  }
  public void RefreshTargets() {
    if(!isRefreshingTargets) {
      isRefreshingTargets = true;
      StartCoroutine(RefreshTargetsRoutine());
    }
  }
  public IEnumerator RefreshTargetsRoutine() {
    // Until the entity's row is in the current encounter, both dropdowns are emptied each frame
    // and the loop retries; meanwhile the handlers return early because there are no options.
    while(true) {
      if(entity != null && BattleHelperManager.instance != null && BattleHelperManager.instance.currentEncounter != null && BattleHelperManager.instance.currentEncounter.Where(x => x.entity == entity).Any()) {
        if(entity.targets != null && entity.targets.Any()) {
          // Drops ids of creatures no longer in the encounter, along with duplicates; a null list
          // becomes empty, and an empty list is left alone.
          entity.targets = entity.targets.Where(x => BattleHelperManager.instance.currentEncounter.Where(y => y.entity.id == x).Any()).Distinct().ToList();
        }
        else if(entity.targets == null) {
          entity.targets = new List<Guid>();
        }

        transform.Find("AddTarget").GetComponent<Dropdown>().ClearOptions();
        transform.Find("AddTarget").GetComponent<Dropdown>().options.Clear();
        // A blank first entry stays chosen, so that picking any creature changes the value and
        // fires the change handler.
        transform.Find("AddTarget").GetComponent<Dropdown>().options.Add(new Dropdown.OptionData(""));
      
        // Lists every other creature not already targeted, in encounter order, so an entity can
        // never pick itself here.
        foreach(string name in BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x != null && x.id != entity.id && (!entity.targets.Any() || !entity.targets.Contains(x.id))).Select(x => numberedName(x.id)).ToList()) {
          transform.Find("AddTarget").GetComponent<Dropdown>().options.Add(new Dropdown.OptionData(name));
        }
        transform.Find("AddTarget").GetComponent<Dropdown>().value = 0;
        transform.Find("AddTarget").GetComponent<Dropdown>().RefreshShownValue();
        
        transform.Find("RemoveTarget").GetComponent<Dropdown>().ClearOptions();
        transform.Find("RemoveTarget").GetComponent<Dropdown>().options.Clear();
        transform.Find("RemoveTarget").GetComponent<Dropdown>().options.Add(new Dropdown.OptionData(""));
        if(entity.targets.Any()) {
          foreach(string name in BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x != null && x.id != entity.id && entity.targets.Contains(x.id)).Select(x => numberedName(x.id)).Distinct().ToList()) {
            transform.Find("RemoveTarget").GetComponent<Dropdown>().options.Add(new Dropdown.OptionData(name));
          }
        }
        transform.Find("RemoveTarget").GetComponent<Dropdown>().value = 0;
        transform.Find("RemoveTarget").GetComponent<Dropdown>().RefreshShownValue();
        // The flag is cleared only here, after the dropdowns are filled, so a later RefreshTargets
        // can start a new routine.
        isRefreshingTargets = false;
        BattleHelperManager.instance.ShowHideTargets();
        BattleHelperManager.instance.ShowHideTargets();
        yield break;
      }

      transform.Find("AddTarget").GetComponent<Dropdown>().ClearOptions();
      transform.Find("AddTarget").GetComponent<Dropdown>().options.Clear();
      transform.Find("RemoveTarget").GetComponent<Dropdown>().ClearOptions();
      transform.Find("RemoveTarget").GetComponent<Dropdown>().options.Clear();
      yield return null;
    }
  }

  /// <summary>
  /// Builds a label that tells apart creatures sharing a name by their order in the encounter. With
  /// three rows named Goblin, the first is Goblin, the second Goblin(1) and the third Goblin(2).
  /// </summary>
  public string numberedName(Guid id) {
    // This text is returned only when ent is null.
    string res = "abandonAllHope this name is not possible for anyone to reach ahhhhhhhhhhhhhhhhhhhhhhhhh!";
    Entity ent = BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x.id == id).FirstOrDefault();
    List<Entity> ents = BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x.Name == ent.Name).ToList();
    int ind = ents.IndexOf(ent);
    if(ent != null) {
      if(ind > 0) {
        res = ent.Name + "(" + ind + ")";
      }
      else {
        res = ent.Name;
      }
    }
    return res;
  }
  
  public void AddTargetChangedHandler() {
    if(!transform.Find("AddTarget").GetComponent<Dropdown>().options.Any()) {return;}
    // Finds the row whose label equals the chosen option; the blank entry at index 0 matches no
    // row as long as no creature's name is empty.
    RowController row = BattleHelperManager.instance.currentEncounter.Where(x => numberedName(x.entity.id) == transform.Find("AddTarget").GetComponent<Dropdown>().options[transform.Find("AddTarget").GetComponent<Dropdown>().value].text).FirstOrDefault();
    if(row != null && row.entity.id != entity.id) {
      Guid id = row.entity.id;
      if(!entity.targets.Contains(id)) {
        entity.targets.Add(id);
      }
      RefreshTargets();
    }
  }
  public void RemoveTargetChangedHandler() {
    if(!transform.Find("RemoveTarget").GetComponent<Dropdown>().options.Any()) {return;}
    RowController row = BattleHelperManager.instance.currentEncounter.Where(x => numberedName(x.entity.id) == transform.Find("RemoveTarget").GetComponent<Dropdown>().options[transform.Find("RemoveTarget").GetComponent<Dropdown>().value].text).FirstOrDefault();
    if(row != null && row.entity.id != entity.id) {
      Guid id = row.entity.id;
      if(entity.targets.Contains(id)) {
        entity.targets.Remove(id);
      }
      RefreshTargets();
    }
  }
  public void ClearAllTargets() {
    entity.targets.Clear();
    RefreshTargets();
  }

  public void SaveLocally() {
    // Any type other than exactly PC is saved as an NPC.
    if(entity.type == "PC") {
      BattleHelperManager.instance.SavePC(entity);
    }
    else {
      BattleHelperManager.instance.SaveNPC(entity);
    }

    ClosePopup();
  }
  public void RemoveFromEncounter() {
    BattleHelperManager.instance.RemoveEntityInCurrentEncounter(entity);
    ClosePopup();
  }
}
