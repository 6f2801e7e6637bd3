/*
 * Keeps an encounter's rows in initiative order on a UI overlay and saves the encounter, PCs,
 * NPCs, lists, parties, mobs and images as JSON strings in PlayerPrefs. Awake takes the row height
 * from the gap between two divider images, then loads images and the saved encounter. Any entity
 * that arrives with inline Image bytes has them moved into an ImageEntry under a new Guid, stored
 * under "images", and keeps only its ImageID. ReOrderEncounter sorts rows by descending Initiative
 * and lays out image, row and target slots, and GenerateRulers draws dividers on the same slots.
 * Update keeps the buttons in line with encounterActive, and HighlightNext and HighlightPrevious
 * step the highlighted row and the round count.
 */
using UnityEngine.Advertisements;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class BattleHelperManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first manager; any later one destroys its own game object.
    /// </summary>
    public static BattleHelperManager instance;
    /// <summary>
    /// Row, target and creature image prefabs used by AddEntityToCurrentEncounter and
    /// ReOrderEncounter; the REPLACEMENT_..._TABLET prefabs are used instead when tabletMode is
    /// set.
    /// </summary>
    public GameObject ROW_PREFAB;
    public GameObject ROW_PC_PREFAB;
    public GameObject ROW_NPC_PREFAB;
    public GameObject ROW_LIST_PREFAB;
    public GameObject TARGET_PREFAB;
    public GameObject CREATURE_IMAGE_PREFAB;
    public GameObject REPLACEMENT_ROW_TABLET_PREFAB;
    public GameObject REPLACEMENT_TARGET_TABLET_PREFAB;
    public GameObject REPLACEMENT_CREATURE_IMAGE_TABLET_PREFAB;

    public Animation RollingDieAnimation;

    /// <summary>
    /// Multiplies RowController.height into RowController.modHeight, the slot height used for
    /// layout; Awake resets it to 1, so the inspector value does not carry over.
    /// </summary>
    public float viewScale = .75f;

    /// <summary>
    /// Set in Awake when the screen diagonal exceeds 6.5 inches; it chooses the tablet divider and
    /// the tablet prefabs.
    /// </summary>
    public bool tabletMode;

    /// <summary>
    /// Round number shown as "Round n". It goes up when HighlightNext wraps past the last row and
    /// down when HighlightPrevious wraps below the first; StopEncounter resets it to 0.
    /// </summary>
    public int turnCount;
    /// <summary>
    /// Position in currentEncounter of the highlighted row.
    /// </summary>
    public int indexOfEncounter;
    /// <summary>
    /// Drives which buttons Update shows and gates HighlightNext and HighlightPrevious; Update
    /// clears it through StopEncounter once the encounter is empty.
    /// </summary>
    public bool encounterActive;

    /// <summary>
    /// Parent of rows, target lines and creature images; its position is the top slot (slot 0) that
    /// every laid-out item is measured down from.
    /// </summary>
    private Transform locationOfRows;


    //rulers to contain the Entities
    private RectTransform ruler;
    /// <summary>
    /// The vertical gap between ruler and ruler2 defines one row's height and is re-read every
    /// frame.
    /// </summary>
    private RectTransform ruler2;

    /// <summary>
    /// Resolution seen last; a change makes Update redo the layout.
    /// </summary>
    private Resolution res;

    public GameObject NextButton;
    public GameObject PreviousButton;
    public GameObject StartEncounterButton;
    public GameObject StopEncounterButton;

    /// <summary>
    /// Rows as laid out; after ReOrderEncounter they are sorted by descending Initiative, and
    /// indexOfEncounter indexes this order.
    /// </summary>
    public List<RowController> currentEncounter = new List<RowController>();
    /// <summary>
    /// In-memory image store, written whole to the "images" key by AddImage and ConsolodateImages;
    /// GetImageFromID searches it.
    /// </summary>
    public List<ImageEntry> images = new List<ImageEntry>();
    /// <summary>
    /// When false, neither ReOrderEncounter nor GenerateRulers gives target lines any slots.
    /// </summary>
    public bool showTargets = true;

    /// <summary>
    /// Visible divider clones made by GenerateRulers; all of them are destroyed each time it runs
    /// again.
    /// </summary>
    private List<GameObject> rulers = new List<GameObject>();

    private void Awake()
    {
        if (instance == null || instance == this)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // Expects a canvas child path OverlayMask/Overlay; Transform.Find returns null if it is
        // missing, and the chained call then throws.
        locationOfRows = FindObjectOfType<Canvas>().transform.Find("OverlayMask").Find("Overlay");

        ruler = GameObject.Find("HorizontalDivider (1)").GetComponent<RectTransform>();
        ruler2 = ruler.parent.Find("HorizontalDivider (2)").GetComponent<RectTransform>();
        // The tablet divider is hidden even on phones, where it is never picked as ruler2.
        ruler.parent.Find("HorizontalDivider (2) Tablet").GetComponent<Image>().enabled = false;
        // Example: a 1080x1920 screen at 400 dpi is 2.7 by 4.8 inches, a diagonal of about 5.5, so
        // phone mode is kept.
        if (DeviceDiagonalSizeInInches() > 6.5f)
        {
            ruler2 = ruler.parent.Find("HorizontalDivider (2) Tablet").GetComponent<RectTransform>();
            tabletMode = true;
        }

        //hide the rulers ultimately
        ruler.GetComponent<Image>().enabled = false;
        // Only the positions of the two dividers are used; the visible lines come from the clones
        // GenerateRulers makes.
        ruler2.GetComponent<Image>().enabled = false;

        // Example: dividers at y 900 and 860 give a height of 40 world units per row.
        RowController.height = Mathf.Abs(ruler2.position.y - ruler.position.y);
        viewScale = 1f;
        RowController.modHeight = RowController.height * viewScale;

        // The encounter is still empty here, so this only sizes the overlay to its 12-row minimum.
        GenerateRulers();

        res = Screen.currentResolution;

        // Start state with no encounter running; from here on Update keeps the buttons matched to
        // encounterActive.
        NextButton.SetActive(false);
        PreviousButton.SetActive(false);
        StartEncounterButton.SetActive(true);
        StopEncounterButton.SetActive(false);

        // Loads once so the encounter's image ids are counted when images are consolidated. The
        // encounter is then cleared without saving and loaded again, this time from the rewritten
        // data. The stored images come first, so that moving inline bytes into them keeps the rest.
        LoadImages();
        LoadEncounter();

        ConsolodateImages();
        ClearCurrentEncounter(true);
        LoadEncounter();
    }

    public void RollDie()
    {
        // QueueMode.PlayNow with PlayMode.StopAll starts the roll at once, even while an earlier
        // roll is still playing.
        RollingDieAnimation.PlayQueued("RollingDie", QueueMode.PlayNow, PlayMode.StopAll);
    }

    public static float DeviceDiagonalSizeInInches()
    {
        // Pixels divided by dots per inch give inches; if Screen.dpi reports 0, the float
        // divisions give infinity, which exceeds the 6.5-inch tablet threshold.
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

        Debug.Log("Getting device inches: " + diagonalInches);

        return diagonalInches;
    }

    public void Update()
    {
        // Recomputed every frame, so the layout follows the dividers if the canvas moves or
        // rescales them.
        RowController.height = Mathf.Abs(ruler2.position.y - ruler.position.y);
        RowController.modHeight = RowController.height * viewScale;

        // A new resolution moves the dividers, so images are resized and the rows and dividers are
        // placed again.
        if ((res.width != Screen.currentResolution.width) || (res.height != Screen.currentResolution.height))
        {
            res = Screen.currentResolution;
            ReOrderEncounter(true);
            GenerateRulers();
        }

        // An active encounter whose last row was removed is stopped, which resets the round count.
        if (currentEncounter.Any() == false)
        {
            if (encounterActive == true)
            {
                StopEncounter();
            }
        }

        // The activeSelf checks stop SetActive from being called every frame when nothing changed.
        if (encounterActive == true)
        {
            if (StartEncounterButton.activeSelf == true)
            {
                StartEncounterButton.SetActive(false);
            }
            if (StopEncounterButton.activeSelf == false)
            {
                StopEncounterButton.SetActive(true);
            }
            // Moving the stop button to the last sibling keeps it drawn above the other UI
            // elements under the same parent.
            if (StopEncounterButton.transform.GetSiblingIndex() != StopEncounterButton.transform.parent.childCount - 1)
            {
                StopEncounterButton.transform.SetAsLastSibling();
            }
            if (NextButton.activeSelf == false)
            {
                NextButton.SetActive(true);
            }
            if (PreviousButton.activeSelf == false)
            {
                PreviousButton.SetActive(true);
            }
        }
        else
        {
            if (StartEncounterButton.activeSelf == false)
            {
                StartEncounterButton.SetActive(true);
            }
            if (StopEncounterButton.activeSelf == true)
            {
                StopEncounterButton.SetActive(false);
            }
            if (NextButton.activeSelf == true)
            {
                NextButton.SetActive(false);
            }
            if (PreviousButton.activeSelf == true)
            {
                PreviousButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Counts slots exactly as ReOrderEncounter does: three for a creature image, one for the row
    /// and, when showTargets is set, one per target. Example: an entity with an image and one
    /// target puts dividers at slots 0, 3 and 4; a second entity with no image or targets puts one
    /// at slot 5, leaving iter at 6.
    /// </summary>
    public void GenerateRulers()
    {
        for (int i = rulers.Count - 1; i >= 0; i--)
        {
            Destroy(rulers[i]);
        }
        rulers.Clear();

        int iter = 0;
        foreach(var entity in currentEncounter)
        {

            // Drops targets whose ids no longer match an entity in the encounter, for which
            // numberedName returns its marker string.
            entity.entity.targets = entity.entity.targets.Where(x => x != null && numberedName(x) != "eRrOrZ").ToList();
            if (GetImageFromID(entity.entity.ImageID) != null)
            {
                GameObject r = Instantiate(ruler.gameObject, ruler.parent);
                r.GetComponent<Image>().enabled = true;
                r.transform.position = new Vector3(ruler.position.x, ruler.position.y - iter * RowController.modHeight);
                r.transform.localScale = ruler.localScale;
                rulers.Add(r);
                iter +=3;
            }

            {
                GameObject r = Instantiate(ruler.gameObject, ruler.parent);
                r.GetComponent<Image>().enabled = true;
                r.transform.position = new Vector3(ruler.position.x, ruler.position.y - iter++ * RowController.modHeight);
                r.transform.localScale = ruler.localScale;
                rulers.Add(r);
            }
            
            {
                if(showTargets)
                    foreach (var targ in entity.entity.targets)
                    {
                        GameObject r = Instantiate(ruler.gameObject, ruler.parent);
                        r.GetComponent<Image>().enabled = true;
                        r.transform.position = new Vector3(ruler.position.x, ruler.position.y - iter++ * RowController.modHeight);
                        r.transform.localScale = ruler.localScale;
                        rulers.Add(r);
                    }
            }
        }
        float scaleFactor = FindObjectOfType<Canvas>().scaleFactor;
        // Dividing by the canvas scale factor turns world height into canvas units; with iter 6
        // the overlay is still 12 slots tall, because of the minimum.
        locationOfRows.GetComponent<RectTransform>().sizeDelta = new Vector2(locationOfRows.GetComponent<RectTransform>().sizeDelta.x, Mathf.Max((iter), 12) * RowController.modHeight / scaleFactor);
    }

    public void ShowHideTargets()
    {
        showTargets = !showTargets;
        // ReOrderEncounter also saves the encounter and rebuilds the dividers.
        ReOrderEncounter();
        GenerateRulers();
    }

    /// <summary>
    /// Returns null for a null id or an id with no entry; if ids repeat, the first entry's bytes
    /// are returned.
    /// </summary>
    public byte[] GetImageFromID(Guid? id)
    {
        if(id != null && images.Where(x => x.id == id).Any())
            return images.Where(x => x.id == id).First().Image;
        return null;
    }

    /// <summary>
    /// Reads the "lists" key, or starts empty when it is missing. Each entity whose Image bytes are
    /// inline gets them stored at once through AddImage under a new Guid and keeps only that
    /// ImageID. The rewritten lists are only returned here; they reach PlayerPrefs when a caller
    /// such as SaveList writes them.
    /// </summary>
    public List<EntityList> GetLocalLists()
    {
        List<EntityList> Lists = new List<EntityList>();

        string savedLists = PlayerPrefs.GetString("lists");
        if (savedLists != null && savedLists != string.Empty)
        {
            Lists = JsonConvert.DeserializeObject<List<EntityList>>(savedLists);
        }

        foreach (Entity e in Lists.SelectMany(x => x.list))
        {
            if (e.Image != null)
            {
                ImageEntry ie = new ImageEntry();
                ie.id = System.Guid.NewGuid();
                ie.Image = e.Image;
                e.Image = null;
                AddImage(ie);

                e.ImageID = ie.id;
            }
        }

        List<Guid?> imgIDs = Lists.SelectMany(x => x.list).Select(x => x.ImageID).Where(x => x != null).ToList();
        // An ImageID not found in memory causes a reload of the stored images.
        if (imgIDs.Where(y => !images.Where(x => x.id == y).Any()).Any())
        {
            LoadImages();
        }

        // Drops null entries that the JSON array may contain.
        return Lists.Where(x => x != null).ToList();
    }

    /// <summary>
    /// Replaces the in-memory images only when the stored list has entries; a missing or empty key
    /// keeps what is already loaded.
    /// </summary>
    public void LoadImages()
    {
        List<ImageEntry> savedImages = new List<ImageEntry>();

        string savedImgs = PlayerPrefs.GetString("images");
        if (savedImgs != null && savedImgs != string.Empty)
        {
            savedImages = JsonConvert.DeserializeObject<List <ImageEntry>>(savedImgs);
        }

        if(savedImages != null && savedImages.Any())
            images = savedImages;
    }

    public void AddImage(ImageEntry ie)
    {
        // An id already present is ignored; otherwise the whole list is serialized and saved
        // again, leaving null fields out.
        if (!images.Where(x => x.id == ie.id).Any()) {
            images.Add(ie);

            PlayerPrefs.SetString("images", JsonConvert.SerializeObject(images, new JsonSerializerSettings()
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore
            }));
            PlayerPrefs.Save();
        }

    }

    //This method removes any unused Images that are no longer saved anywhere
    public void ConsolodateImages()
    {
        // Writes the encounter with ImageIDs in place of inline bytes, so the id collection below
        // sees the same data that is stored.
        SaveEncounter();

        List<Entity> pcs = GetLocalPCs();
        foreach (var pc in pcs)
        {
            // SavePC removes the entry and appends it, so saving every entry in loaded order
            // leaves the stored order unchanged: [a,b,c] becomes [b,c,a], then [c,a,b], then
            // [a,b,c]. The ids that GetLocalPCs gave inline images are written back at the same
            // time.
            SavePC(pc);
        }

        List<Entity> npcs = GetLocalNPCs();
        foreach (var npc in npcs)
        {
            SaveNPC(npc);
        }

        List<EntityList> lists = GetLocalLists();
        foreach (var l in lists)
        {
            SaveList(l);
        }

        // Collects every image id still referenced by the encounter, the saved lists, PCs and
        // NPCs, as re-saved above. Any image not in this set is dropped below.
        List<Guid?> imgIDs = currentEncounter.Select(x => x.entity.ImageID).ToList();

        imgIDs.AddRange(GetLocalLists().SelectMany(x => x.list.Select(y => y.ImageID)));
        imgIDs.AddRange(GetLocalPCs().Select(x => x.ImageID));
        imgIDs.AddRange(GetLocalNPCs().Select(x => x.ImageID));

        // Keeps only the images whose id is in the collected set; ids handed out during the
        // re-saves above but not kept by any entity are dropped here.
        images = images.Where(x => imgIDs.Contains(x.id)).ToList();
        PlayerPrefs.SetString("images", JsonConvert.SerializeObject(images, new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();
    }

    public void SaveList(EntityList l)
    {
        // Deleting first makes this a replace by id: a saved list with the same id is removed and
        // the new one goes to the end.
        DeleteList(l);
        List<EntityList> localLists = GetLocalLists();

        localLists.Add(l);

        PlayerPrefs.SetString("lists", JsonConvert.SerializeObject(localLists, new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();
    }


	public void DeleteList(EntityList l)
    {
        List<EntityList> LocalLists = GetLocalLists();

        // Removes every stored list with the matching id; a list that was never stored leaves the
        // data as it was, apart from the re-serialization.
        LocalLists = LocalLists.Where(x => x.id != l.id).ToList();

        PlayerPrefs.SetString("lists", JsonConvert.SerializeObject(LocalLists, new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Same read and inline-image migration as GetLocalLists, but for the "pcs" key.
    /// </summary>
    public List<Entity> GetLocalPCs()
    {
        List<Entity> PCs = new List<Entity>();

        string savedPCs = PlayerPrefs.GetString("pcs");
        if (savedPCs != null && savedPCs != string.Empty)
        {
            PCs = JsonConvert.DeserializeObject<List<Entity>>(savedPCs);
        }

        foreach (Entity e in PCs)
        {
            if (e.Image != null)
            {
                ImageEntry ie = new ImageEntry();
                ie.id = System.Guid.NewGuid();
                ie.Image = e.Image;
                e.Image = null;
                AddImage(ie);

                e.ImageID = ie.id;
            }
        }

        List<Guid?> imgIDs = PCs.Select(x => x.ImageID).Where(x => x != null).ToList();
        if (imgIDs.Where(y => !images.Where(x => x.id == y).Any()).Any())
        {
            LoadImages();
        }

        return PCs.Where(x => x != null).ToList();
    }

    public void SavePC(Entity pc)
    {
        // Replace by id: any stored PC with the same id is removed, then this one is appended.
        DeletePC(pc);
        List<Entity> localPCs = GetLocalPCs();

        localPCs.Add(pc);

        PlayerPrefs.SetString("pcs", JsonConvert.SerializeObject(localPCs, new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();
    }

    public void DeletePC(Entity pc)
    {
        List<Entity> PCs = GetLocalPCs();

        PCs = PCs.Where(x => x.id != pc.id).ToList();

        PlayerPrefs.SetString("pcs", JsonConvert.SerializeObject(PCs, new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Parties get no image migration; a missing key yields an empty list.
    /// </summary>
    public List<Party> GetLocalParties()
    {
        List<Party> Parties = new List<Party>();

        string savedParties = PlayerPrefs.GetString("parties");
        if (savedParties != null && savedParties != string.Empty)
        {
            Parties = JsonConvert.DeserializeObject<List<Party>>(savedParties);
        }
            
        return Parties.Where(x=>x !=null).ToList();
    }

    public void SaveParty(Party party)
    {
        // Union keeps the stored parties and adds this one unless Party's equality matches it to
        // one already there; Union also drops duplicates among the stored parties.
        PlayerPrefs.SetString("parties", JsonConvert.SerializeObject(GetLocalParties().ToList().Union(new Party[] { party }.ToList()).ToList(), new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Same read and inline-image migration as GetLocalPCs, but for the "npcs" key.
    /// </summary>
    public List<Entity> GetLocalNPCs()
    {
        List<Entity> NPCs = new List<Entity>();

        string savedNPCs = PlayerPrefs.GetString("npcs");
        if (savedNPCs != null && savedNPCs != string.Empty)
        {
            NPCs = JsonConvert.DeserializeObject<List<Entity>>(savedNPCs);
        }

        foreach (Entity e in NPCs)
        {
            if (e.Image != null)
            {
                ImageEntry ie = new ImageEntry();
                ie.id = System.Guid.NewGuid();
                ie.Image = e.Image;
                e.Image = null;
                AddImage(ie);

                e.ImageID = ie.id;
            }
        }

        List<Guid?> imgIDs = NPCs.Select(x => x.ImageID).Where(x => x != null).ToList();
        if (imgIDs.Where(y => !images.Where(x => x.id == y).Any()).Any())
        {
            LoadImages();
        }

        return NPCs.Where(x => x != null).ToList();
    }

    public void SaveNPC(Entity npc)
    {
        // Replace by id, as in SavePC.
        DeleteNPC(npc);
        List<Entity> localNPCs = GetLocalNPCs();

        localNPCs.Add(npc);

        PlayerPrefs.SetString("npcs", JsonConvert.SerializeObject(localNPCs, new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();
    }

    public void DeleteNPC(Entity npc)
    {
        List<Entity> NPCs = GetLocalNPCs();

        NPCs = NPCs.Where(x => x.id != npc.id).ToList();

        PlayerPrefs.SetString("npcs", JsonConvert.SerializeObject(NPCs, new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();
    }

    public List<Mob> GetLocalMobs()
    {
        List<Mob> Mobs = new List<Mob>();

        string savedMobs = PlayerPrefs.GetString("mobs");
        if (savedMobs != null && savedMobs != string.Empty)
        {
            Mobs = JsonConvert.DeserializeObject<List<Mob>>(savedMobs);
        }

        return Mobs.Where(x => x != null).ToList();
    }

    public void SaveMob(Mob mob)
    {
        // Same Union merge as SaveParty, for the "mobs" key.
        PlayerPrefs.SetString("mobs", JsonConvert.SerializeObject(GetLocalMobs().ToList().Union(new Mob[] { mob }.ToList()).ToList(), new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();
    }

    public void AddEntityToCurrentEncounter(Entity entity, bool copy = false)
    {
        RowController rc;
        if (tabletMode)
        {
            rc = Instantiate(REPLACEMENT_ROW_TABLET_PREFAB).GetComponent<RowController>();
        }
        else
        {
            rc = Instantiate(ROW_PREFAB).GetComponent<RowController>();
        }
        rc.transform.SetParent(locationOfRows, false);
        // A first guess using the unscaled height, below the existing rows; ReOrderEncounter moves
        // the row to its sorted slot straight away.
        rc.transform.position = new Vector3(locationOfRows.position.x, locationOfRows.position.y - (currentEncounter.Count() * RowController.height));


        //This moves the Image into an image entry and keeps only its ID on the entity.
        if (entity.Image != null)
        {
            ImageEntry ie = new ImageEntry();
            ie.id = System.Guid.NewGuid();
            ie.Image = entity.Image;
            entity.Image = null;
            AddImage(ie);

            entity.ImageID = ie.id;
        }

        // The entity's image is already reduced to an ImageID before the row takes it, so the row
        // never holds inline bytes.
        rc.PopulateFromEntity(entity, copy);

        currentEncounter.Add(rc);
        // Passing true creates and sizes this row's creature image, and the re-sort also saves the
        // encounter.
        ReOrderEncounter(true);
    }

    public void RemoveEntityInCurrentEncounter(Entity entity)
    {
        // Matches by reference, so an equal-looking copy of the entity does not match; every row
        // holding this entity leaves the list.
        RowController r = currentEncounter.Where(x => x.entity == entity).FirstOrDefault();

        currentEncounter = currentEncounter.Where(x => x.entity != entity).ToList();

        if (r != null)
        {
            Destroy(r.gameObject);
        }

        // A creature image left behind by the removed row matches no remaining row and is
        // destroyed during the re-sort.
        ReOrderEncounter();
    }

    public void RollForEncounterNPCInitiative()
    {
        foreach (var row in currentEncounter)
        {
            if (row.entity.type == "NPC")
            {
                // Range with int arguments excludes the upper bound, so the roll is 1 to 20; for
                // example, a roll of 14 with InitiativeMod 3 gives 17.
                row.entity.Initiative = UnityEngine.Random.Range(1, 21) + row.entity.InitiativeMod;
                row.Repopulate();
            }
        }
        ReOrderEncounter();
    }

    public void RollForEncounterPCInitiative()
    {
        foreach (var row in currentEncounter)
        {
            if (row.entity.type == "PC")
            {
                row.entity.Initiative = UnityEngine.Random.Range(1, 21) + row.entity.InitiativeMod;
                row.Repopulate();
            }
        }
        ReOrderEncounter();
    }

    public void ReOrderEncounter(bool refreshImages = false, bool dontSave = false)
    {
        // Unity's overloaded null check also treats destroyed rows as null, so this removes them
        // too.
        currentEncounter = currentEncounter.Where(x => x != null).ToList(); // clean out the null creatures first
        // Negating the key gives descending Initiative; OrderBy is stable, so tied rows keep their
        // current order.
        List<RowController> rowsSortedByInitiative = currentEncounter.OrderBy(x => -x.entity.Initiative).ToList();
        currentEncounter = rowsSortedByInitiative;

        // Target lines are always rebuilt from scratch below, so all existing ones are destroyed
        // first.
        var indicators = GameObject.FindGameObjectsWithTag("EntityTarget");
        for (int i = indicators.Length - 1; i >= 0; i--)
        {
            Destroy(indicators[i].gameObject);
        }

        // Each creature image matched to a row is taken out of this array; whatever is left at the
        // end belongs to no imaged row and is destroyed.
        var creatureGraphics = GameObject.FindGameObjectsWithTag("CreatureImage");
        int i_placement = 0;

        foreach(var row in rowsSortedByInitiative)
        {
            if (row.entity != null && row.entity.targets == null)
            {
                row.entity.targets = new List<Guid>();
            }

            row.entity.targets = row.entity.targets.Where(x => x != null && numberedName(x) != "eRrOrZ").ToList();


            // A row with an image takes three slots for the picture and then its own slot.
            // Example: the first row with an image puts the picture at slot 0, the row at 3 and
            // two targets at 4 and 5, so the next row starts at slot 6.
            if (GetImageFromID(row.entity.ImageID) != null)
            {
                // Creature images are linked to rows only by this name, which includes the entity
                // id.
                GameObject creatureGraphic = creatureGraphics.Where(x => x != null && x.name == "creatureImage " + row.entity.id.ToString()).FirstOrDefault();

                // With refreshImages the graphic is created if missing, resized, recoloured and
                // given a fresh texture; without it, an existing graphic is only moved.
                if (refreshImages)
                {
                    if (creatureGraphic == null) {
                        if(tabletMode)
                        {
                            creatureGraphic = Instantiate(REPLACEMENT_CREATURE_IMAGE_TABLET_PREFAB);
                        }
                        else
                        {
                            creatureGraphic = Instantiate(CREATURE_IMAGE_PREFAB);
                        }
                        creatureGraphic.transform.SetParent(locationOfRows, false);
                    }

                    creatureGraphic.transform.position = new Vector3(0, locationOfRows.position.y - (i_placement * RowController.modHeight));
                    // Index 0 draws the picture behind the rows and targets under the same parent.
                    creatureGraphic.transform.SetSiblingIndex(0);
                    creatureGraphic.name = "creatureImage " + row.entity.id.ToString();
                    creatureGraphic.tag = "CreatureImage";

                    float scaleFactor = FindObjectOfType<Canvas>().scaleFactor;
                    // The frame is four slot heights square; for example, modHeight 40 with canvas
                    // scale 2 gives 80 canvas units per side.
                    creatureGraphic.transform.Find("ImageMaskOutline").GetComponent<RectTransform>().sizeDelta = new Vector2((RowController.modHeight * 4) / scaleFactor, (RowController.modHeight * 4) / scaleFactor);
                    creatureGraphic.transform.Find("ImageMask").GetComponent<RectTransform>().sizeDelta = new Vector2((RowController.modHeight * 4) / scaleFactor, (RowController.modHeight * 4) / scaleFactor);
                    creatureGraphic.transform.Find("ImageOverlayPC").GetComponent<RectTransform>().sizeDelta = new Vector2((RowController.modHeight * 4) / scaleFactor, (RowController.modHeight * 4) / scaleFactor);
                    creatureGraphic.transform.Find("ImageOverlayNPC").GetComponent<RectTransform>().sizeDelta = new Vector2((RowController.modHeight * 4) / scaleFactor, (RowController.modHeight * 4) / scaleFactor);

                    creatureGraphic.transform.Find("ImageOverlayPC").gameObject.SetActive(false);
                    creatureGraphic.transform.Find("ImageOverlayNPC").gameObject.SetActive(true);

                    // The NPC overlay in red is the default; a PC row switches to the blue PC
                    // overlay instead.
                    creatureGraphic.transform.Find("ImageOverlayNPC").GetComponent<RawImage>().color = RowController.red;

                    if (row.entity.type == "PC")
                    {
                        creatureGraphic.transform.Find("ImageOverlayPC").GetComponent<RawImage>().color = RowController.blue;
                        creatureGraphic.transform.Find("ImageOverlayPC").gameObject.SetActive(true);
                        creatureGraphic.transform.Find("ImageOverlayNPC").gameObject.SetActive(false);
                    }

                    // The starting size is replaced by LoadImage with the decoded image's own
                    // size.
                    Texture2D tex = new Texture2D(row.entity.ImageWidth, row.entity.ImageHeight);
                    try
                    {
                        tex.LoadImage(GetImageFromID(row.entity.ImageID));

                        // The width follows the picture's aspect ratio; for example, a 600x300
                        // image gives ratio 2, so the picture is eight slot heights wide and four
                        // tall.
                        float texRatio = (float)tex.width / tex.height;
                        // Destroys the previous texture so repeated refreshes do not keep old
                        // textures in memory; the prefab's shared texture is an asset and is kept.
                        DestroyImmediate(creatureGraphic.transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture);
                        creatureGraphic.transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture = tex;
                        creatureGraphic.transform.Find("ImageMask").Find("RawImage").GetComponent<RectTransform>().sizeDelta = new Vector2((RowController.modHeight * 4 * texRatio) / scaleFactor, (RowController.modHeight * 4) / scaleFactor);
                    }
                    catch
                    {
                        Debug.Log("no Image");
                        //no image data, just use any default image
                    }
                }
                else
                {
                    if(creatureGraphic != null)
                    {
                        creatureGraphic.transform.position = new Vector3(0, locationOfRows.position.y - (i_placement * RowController.modHeight));
                        creatureGraphic.transform.SetSiblingIndex(0);
                    }
                }

                if (creatureGraphic != null)
                {
                    creatureGraphics = creatureGraphics.Where(x => x != creatureGraphic).ToArray();
                }
                i_placement += 3;
            }
            else
            {
                // A row that no longer has an image loses its old graphic at once.
                if (creatureGraphics.Where(x => x != null && x.name == "creatureImage " + row.entity.id.ToString()).Any())
                {
                    GameObject[] graphicsToDestroy = creatureGraphics.Where(x => x.name == "creatureImage " + row.entity.id.ToString()).ToArray();
                    for (int i_graph = graphicsToDestroy.Length - 1; i_graph >= 0; i_graph--)
                    {
                        DestroyImmediate(graphicsToDestroy[i_graph].gameObject, true);
                    }
                }
            }

            // The row takes the next slot after any image slots.
            row.transform.position = new Vector3(locationOfRows.position.x, locationOfRows.position.y - (i_placement++ * RowController.modHeight));

            if (showTargets)
            {
                foreach (var entry in row.entity.targets)
                {
                    GameObject target;
                    if (tabletMode)
                    {
                        target = Instantiate(REPLACEMENT_TARGET_TABLET_PREFAB);
                    }
                    else
                    {
                        target = Instantiate(TARGET_PREFAB);
                    }
                    target.transform.SetParent(locationOfRows, false);
                    // Each target takes one slot right after its row; the label is the target's
                    // numbered name.
                    target.transform.position = new Vector3(locationOfRows.position.x, locationOfRows.position.y - (i_placement++ * RowController.modHeight));
                    target.tag = "EntityTarget";
                    target.transform.Find("Name").GetComponent<Text>().text = numberedName(entry);
                }
            }
        }

        // Graphics not matched to any row, such as those of removed entities, are destroyed here.
        for (int i_unusedGraphic = creatureGraphics.Length - 1; i_unusedGraphic >= 0; i_unusedGraphic--)
        {
            DestroyImmediate(creatureGraphics[i_unusedGraphic].gameObject, true);
        }

        foreach (RowController r in currentEncounter)
        {
            r.Repopulate();
        }

        // Awake's clear passes dontSave so the stored encounter is not overwritten before it is
        // loaded again.
        if (!dontSave)
        {
            SaveEncounter();
        }

        GenerateRulers();

        // Frees textures that are no longer referenced after the graphics above were destroyed.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Returns the entity's name with a suffix giving its position among same-named entities in the
    /// current order: three "Goblin" rows read "Goblin", "Goblin(1)" and "Goblin(2)". Re-sorting
    /// can therefore change the numbers. If the encounter is empty or the id is absent, the marker
    /// string is returned, which callers use to drop stale targets.
    /// </summary>
    public string numberedName(Guid id)
    {
        if (currentEncounter == null || currentEncounter.Any() == false)
        {
            return "eRrOrZ";
        }

        string str = "eRrOrZ";

        Entity ent = currentEncounter.Select(x => x.entity).Where(x => x.id == id).FirstOrDefault();
        if (ent != null)
        {
            List<Entity> tempList = currentEncounter.Where(x => x != null).Select(x => x.entity).Where(x => x.Name == ent.Name).ToList();

            int j = tempList.IndexOf(ent);
            if (j > 0)
            {
                str = ent.Name + "(" + j + ")";
            }
            else
            {
                str = ent.Name;
            }
        }

        return str;
    }

    /// <summary>
    /// Reads the "currentEncounter" key and moves inline images into entries as the Get methods do.
    /// Only entities typed "PC" or "NPC" get rows. Each add re-sorts and saves, so once the loop
    /// ends the stored encounter holds just those entities.
    /// </summary>
    void LoadEncounter()
    {
        string savedEncounter = PlayerPrefs.GetString("currentEncounter");
        if (savedEncounter != null && savedEncounter != string.Empty)
        {
            List<Entity> Encounter = JsonConvert.DeserializeObject<List<Entity>>(savedEncounter);

            foreach (Entity e in Encounter)
            {
                if (e.Image != null)
                {
                    ImageEntry ie = new ImageEntry();
                    ie.id = System.Guid.NewGuid();
                    ie.Image = e.Image;
                    e.Image = null;
                    AddImage(ie);

                    e.ImageID = ie.id;
                }
            }

            foreach (Entity entity in Encounter)
            {
                if (entity.type == "PC")
                {
                    AddEntityToCurrentEncounter(entity, true);
                }
                else if (entity.type == "NPC")
                {
                    AddEntityToCurrentEncounter(entity, true);
                }
            }

            // Any row ImageID missing from memory triggers a reload of the stored images.
            List<Guid?> imgIDs = currentEncounter.Select(x => x.entity.ImageID).Where(x => x != null).ToList();
            if (imgIDs.Where(y => !images.Where(x => x.id == y).Any()).Any())
            {
                LoadImages();
            }
        }
        UpdateTurnCounter();
    }

    void SaveEncounter()
    {
        // Saved in current row order, with null fields left out.
        List<Entity> Encounter = currentEncounter.Select(x => x.entity).ToList();

        //save to player prefs and encode
        PlayerPrefs.SetString("currentEncounter", JsonConvert.SerializeObject(Encounter, new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        }));
        PlayerPrefs.Save();

    }

    /// <summary>
    /// DestroyImmediate removes the graphics and rows before ReOrderEncounter searches by tag; a
    /// deferred Destroy would leave them to be found again in the same frame.
    /// </summary>
    public void ClearCurrentEncounter(bool dontSave = false)
    {
        var creatureGraphics = GameObject.FindGameObjectsWithTag("CreatureImage");
        for (int i_graph = creatureGraphics.Length - 1; i_graph >= 0; i_graph--)
        {
            DestroyImmediate(creatureGraphics[i_graph].gameObject, true);
        }

        foreach (var row in currentEncounter)
        {
            DestroyImmediate(row.gameObject, true);
        }
        currentEncounter.Clear();

        Resources.UnloadUnusedAssets();

        // With no rows left, this destroys the target lines, saves an empty encounter unless
        // dontSave is set, and shrinks the overlay to its minimum.
        ReOrderEncounter(true, dontSave);

        // Resets the round count and clears the active state.
        StopEncounter();
    }

    public void StartEncounter()
    {
        // turnCount is not reset here; StopEncounter sets it to 0 beforehand.
        encounterActive = true;
        
        indexOfEncounter = 0;
        Highlight(indexOfEncounter);
    }

    public void StopEncounter()
    {
        turnCount = 0;
        UpdateTurnCounter();
        encounterActive = false;

        indexOfEncounter = 0;
        foreach (RowController r in currentEncounter)
        {
            // Each row's Image component serves as its highlight; turning them all off removes the
            // current-turn marker.
            if (r.GetComponent<Image>().enabled == true)
            {
                r.GetComponent<Image>().enabled = false;
            }
        }
    }

    public void UpdateTurnCounter()
    {
        // Expects a canvas child path Foreground/RoundCounter holding a Text.
        FindObjectOfType<Canvas>().transform.Find("Foreground").Find("RoundCounter").GetComponent<Text>().text = "Round " + turnCount;
    }

    public void HighlightNext()
    {
        if(encounterActive == true)
        {
            indexOfEncounter++;
            // Example: with 4 rows, moving on from index 3 reaches 4, which wraps to 0 and starts
            // the next round.
            if (currentEncounter.Count <= indexOfEncounter)
            {
                indexOfEncounter = 0;
                turnCount += 1;
                UpdateTurnCounter();
            }
            Highlight(indexOfEncounter);
        }
    }

    public void HighlightPrevious()
    {
        if (encounterActive == true)
        {
            indexOfEncounter--;
            // Stepping back past the first row goes to the last row and lowers the round by one;
            // the round can go below 0.
            if (indexOfEncounter < 0)
            {
                indexOfEncounter = currentEncounter.Count - 1;
                turnCount -= 1;
                UpdateTurnCounter();
            }
            Highlight(indexOfEncounter);
        }
    }

    void Highlight(int index)
    {
        // An index at or past the row count changes nothing.
        if (currentEncounter.Count > index)
        {
            if(currentEncounter[index].GetComponent<Image>().enabled == false)
            {
                currentEncounter[index].GetComponent<Image>().enabled = true;
            }
            foreach (RowController r in currentEncounter)
            {
                // IndexOf finds each row's position, so every row except the chosen one has its
                // highlight turned off.
                if (currentEncounter.IndexOf(r) != index)
                {
                    if (r.GetComponent<Image>().enabled == true)
                    {
                        r.GetComponent<Image>().enabled = false;
                    }
                }
            }
        }
    }
}
