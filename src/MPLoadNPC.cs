/*
 * Lists locally saved NPCs as rows in a scrolling overlay, laid out the same way as MPLoadList.
 * The dividers are copies of a template, spaced by the gap between two template dividers, and both
 * dividers and rows are rebuilt whenever the screen resolution changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;


public class MPLoadNPC : ModularPopup {
  private List<RowNPCController> rows = new List<RowNPCController>();
  private List<GameObject> rulers = new List<GameObject>();
  private Transform locationOfRows;
  private RectTransform ruler;
  private RectTransform ruler2;
  private Resolution res;
  private float theHeight;

  public void Awake() {
    locationOfRows = transform.Find("OverlayMask").Find("Overlay");
    ruler = locationOfRows.Find("HorizontalDivider (1)").GetComponent<RectTransform>();
    ruler2 = ruler.parent.Find("HorizontalDivider (2)").GetComponent<RectTransform>();

    GenerateRulers();
    ruler.GetComponent<Image>().enabled = false;
    ruler2.GetComponent<Image>().enabled = false;
    theHeight = Mathf.Abs(ruler2.position.y - ruler.position.y);
    PopulateNPCs();
  }
  public void Update() {
    theHeight = Mathf.Abs(ruler2.position.y - ruler.position.y);

    // res starts as the default Resolution, so the first Update rebuilds everything with the
    // measured spacing. GenerateRulers runs before PopulateNPCs and so counts the rows from the
    // previous pass.
    if(res.width != Screen.currentResolution.width || res.height != Screen.currentResolution.height) {
      res = Screen.currentResolution;
      GenerateRulers();
      PopulateNPCs();
    }
  }

  public void GenerateRulers() {
    for(int i = rulers.Count - 1; i >= 0; i--) {
      Destroy(rulers[i]);
    }
    rulers.Clear();
    // Four more dividers than rows are drawn, with at least 12, while the content height below
    // counts only the rows, with the same minimum of 12. For example, 10 NPCs give 14 dividers
    // over a height of 12 rows.
    for(int i = 0; i < Mathf.Max(rows.Count + 4, 12); i++) {
      GameObject ruler3 = Instantiate(ruler.gameObject, ruler.parent);
      ruler3.GetComponent<Image>().enabled = true;
      ruler3.transform.position = new Vector3(ruler.position.x, locationOfRows.position.y - i * theHeight, 0);
      ruler3.transform.localScale = ruler.localScale;
      rulers.Add(ruler3);
    }
    float ppu = FindObjectOfType<Canvas>().scaleFactor;
    locationOfRows.GetComponent<RectTransform>().sizeDelta = new Vector2(locationOfRows.GetComponent<RectTransform>().sizeDelta.x, Mathf.Max(rows.Count, 12) * theHeight/ppu);
  }
  public void PopulateNPCs() {
    foreach(RowNPCController row in rows) {
      Destroy(row.gameObject);
    }
    rows.Clear();

    List<Entity> npcs = BattleHelperManager.instance.GetLocalNPCs();
    foreach(Entity npc in npcs) {
      RowNPCController row = Instantiate(BattleHelperManager.instance.ROW_NPC_PREFAB).GetComponent<RowNPCController>();
      row.transform.SetParent(locationOfRows, false);
      // Rows are stacked one spacing apart, in the order GetLocalNPCs returns them.
      row.transform.position = new Vector3(locationOfRows.position.x, locationOfRows.position.y - rows.Count * theHeight, 0);
      row.PopulateFromEntity(npc, true);
      rows.Add(row);
    }
  }
}
