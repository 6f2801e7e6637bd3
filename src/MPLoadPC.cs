/*
 * Lists the locally stored PCs as rows in a popup, drawn over a stack of divider lines. Awake
 * reads the two template dividers to get the row spacing, hides them, and builds rulers and rows.
 * Update keeps that spacing current and rebuilds both whenever the screen resolution changes. Rows
 * and rulers share the spacing theHeight, so row i and ruler i both sit i spacings below the top
 * of the overlay.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class MPLoadPC : ModularPopup
{
    private Transform locationOfRows;
    private RectTransform ruler;
    private RectTransform ruler2;

    /// <summary>
    /// Starts as the default Resolution with zero width and height, so the first Update always sees
    /// a mismatch and rebuilds rulers and rows.
    /// </summary>
    private Resolution res;

    private float theHeight;

    private List<RowPCController> rows = new List<RowPCController>();
    private List<GameObject> rulers = new List<GameObject>();


    public void Awake()
    {
        locationOfRows = transform.Find("OverlayMask").Find("Overlay");
        ruler = locationOfRows.Find("HorizontalDivider (1)").GetComponent<RectTransform>();
        ruler2 = ruler.parent.Find("HorizontalDivider (2)").GetComponent<RectTransform>();

        GenerateRulers();

        ruler.GetComponent<Image>().enabled = false;
        ruler2.GetComponent<Image>().enabled = false;
        // GenerateRulers above ran while this spacing was still zero; the first Update rebuilds
        // with the measured gap between the two templates.
        theHeight = Mathf.Abs(ruler2.position.y - ruler.position.y);

        //Create PCs from History
        PopulatePCs();
    }
    public void Update()
    {
        // Recomputed every frame because the dividers' world positions move with layout and
        // resolution.
        theHeight = Mathf.Abs(ruler2.position.y - ruler.position.y);
        if (res.width != Screen.currentResolution.width || res.height != Screen.currentResolution.height)
        {
            res = Screen.currentResolution;
            GenerateRulers();
            PopulatePCs();
        }
    }

    public void GenerateRulers()
    {
        //Remove current rulers
        for (int i = rulers.Count - 1; i >= 0; i--)
        {
            Destroy(rulers[i]);
        }
        rulers.Clear();


        //Create new rulers
        for (int i = 0; i < Mathf.Max(rows.Count, 12); i++)
        {
            GameObject GO = Instantiate(ruler.gameObject, ruler.parent);
            GO.GetComponent<Image>().enabled = true;
            // At least 12 dividers are drawn even with fewer rows, each one spacing further down
            // from the overlay's top.
            GO.transform.position = new Vector3(ruler.position.x, locationOfRows.position.y - (i * theHeight), 0);
            GO.transform.localScale = ruler.localScale;
            rulers.Add(GO);
        }

        //Expand to fit new rulers
        float scale = FindObjectOfType<Canvas>().scaleFactor;
        // Dividing by the canvas scale factor turns the screen-space spacing into canvas units: 12
        // rulers at spacing 60 with scale 1.5 give a height of 480.
        locationOfRows.GetComponent<RectTransform>().sizeDelta = new Vector2(locationOfRows.GetComponent<RectTransform>().sizeDelta.x, Mathf.Max(rows.Count, 12) * theHeight / scale);
    }

    public void PopulatePCs()
    {
        //Remove current PCs
        foreach (RowPCController row in rows)
        {
            Destroy(row.gameObject);
        }
        rows.Clear();

        //Create new PCs
        List<Entity> PCsFromHistory = BattleHelperManager.instance.GetLocalPCs();
        foreach (Entity entity in PCsFromHistory)
        {
            RowPCController row = Instantiate(BattleHelperManager.instance.ROW_PC_PREFAB).GetComponent<RowPCController>();
            // worldPositionStays false keeps the prefab's local layout under the overlay; the
            // world position is then set rows.Count spacings down, lining up with the ruler of the
            // same index.
            row.transform.SetParent(locationOfRows, false);
            row.transform.position = new Vector3(locationOfRows.position.x, locationOfRows.position.y - (rows.Count * theHeight), 0);
            // Passing true makes the row keep this same Entity object instead of a copy.
            row.PopulateFromEntity(entity, true);
            rows.Add(row);
        }
    }
}
