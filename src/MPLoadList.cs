/*
 * Lists the locally saved encounter lists as rows in a scrolling overlay, with divider lines
 * copied from a template, and can also load an encounter from pasted JSON. Row spacing is the
 * measured gap between two template dividers. Update rebuilds the dividers and rows whenever the
 * screen resolution differs from the one last seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;


public class MPLoadList : ModularPopup {
  private List<RowListController> rows = new List<RowListController>();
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

    // theHeight is still 0 here, so these first copies all sit at the top. The first Update
    // rebuilds them, because res starts as the default Resolution and so differs from the
    // screen's.
    GenerateRulers();
    ruler.GetComponent<Image>().enabled = false;
    ruler2.GetComponent<Image>().enabled = false;
    theHeight = Mathf.Abs(ruler2.position.y - ruler.position.y);
    PopulateLists();
  }
  public void Update() {
    theHeight = Mathf.Abs(ruler2.position.y - ruler.position.y);

    if(res.width != Screen.currentResolution.width || res.height != Screen.currentResolution.height) {
      res = Screen.currentResolution;
      GenerateRulers();
      PopulateLists();
    }
  }

  public void GenerateRulers() {
    for(int i = rulers.Count - 1; i >= 0; i--) {
      Destroy(rulers[i]);
    }
    rulers.Clear();
    for(int i = 0; i < Mathf.Max(rows.Count, 12); i++) {
      GameObject ruler3 = Instantiate(ruler.gameObject, ruler.parent);
      ruler3.GetComponent<Image>().enabled = true;
      ruler3.transform.position = new Vector3(ruler.position.x, locationOfRows.position.y - i * theHeight, 0);
      ruler3.transform.localScale = ruler.localScale;
      rulers.Add(ruler3);
    }
    float ppu = FindObjectOfType<Canvas>().scaleFactor;
    // Content height in canvas units is the row count, at least 12, times the spacing divided by
    // the scale factor; for example, 5 rows with spacing 60 and scale 2 give 12 * 60 / 2 = 360.
    locationOfRows.GetComponent<RectTransform>().sizeDelta = new Vector2(locationOfRows.GetComponent<RectTransform>().sizeDelta.x, Mathf.Max(rows.Count, 12) * theHeight/ppu);
  }
  public void LoadRaw() {
    string raw = transform.Find("RawCode").GetComponent<InputField>().text;
    EntityList ents = JsonConvert.DeserializeObject<EntityList>(raw);
    // JSON that parses to null leaves the encounter untouched and the popup open; otherwise the
    // current encounter is replaced by the listed entities in their order.
    if(ents != null) {
      BattleHelperManager.instance.ClearCurrentEncounter(false);

      foreach(Entity ent in ents.list) {
        BattleHelperManager.instance.AddEntityToCurrentEncounter(ent, true);
      }
      BattleHelperManager.instance.ReOrderEncounter(true, false);
      ClosePopup();
    }
  }

  public void PopulateLists() {
    foreach(RowListController row in rows) {
      Destroy(row.gameObject);
    }
    rows.Clear();

    List<EntityList> lists = BattleHelperManager.instance.GetLocalLists();
    foreach(EntityList list in lists) {
      RowListController row = Instantiate(BattleHelperManager.instance.ROW_LIST_PREFAB).GetComponent<RowListController>();
      row.transform.SetParent(locationOfRows, false);
      // Each row goes one spacing below the previous one, using the count of rows placed so far.
      row.transform.position = new Vector3(locationOfRows.position.x, locationOfRows.position.y - rows.Count * theHeight, 0);
      row.PopulateFromList(list, true);
      rows.Add(row);
    }
  }
}
