/*
 * Base row widget that shows one entity's name, HP, AC and initiative, and opens the popups that
 * edit it. Repopulate redraws every text from the bound entity, numbering duplicate names by their
 * order in the current encounter. It then hands off to the PC or NPC subclass for extra name
 * styling. Each Open method opens a named popup through ModularPopupManager, puts the same
 * numbered name in its title, and gives the popup this row's entity.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RowController : MonoBehaviour
{
    public GameObject ENTITY_OPTIONS_PREFAB;
    public static float height = 48f;
    public static float modHeight = 24f;

    public Entity entity;

    /// <summary>
    /// Blue marks PCs and red marks all other types; the subclasses lighten these colours when a
    /// stored entity is already in the encounter.
    /// </summary>
    public static Color blue = new Color(102f / 255f, 204f / 255f, 1f, 1f);
    public static Color red = new Color(1f, 102f / 255f, 76.5f / 255f, 1f);

    protected Text Name;
    private Text HP;
    private Text AC;
    private Text Initiative;

    public void Awake()
    {
        Name = transform.Find("Name").GetComponent<Text>();
        HP = transform.Find("HP").GetComponent<Text>();
        AC = transform.Find("AC").GetComponent<Text>();
        Initiative = transform.Find("Initiative").GetComponent<Text>();
    }

    /// <summary>
    /// When copy is true, the row holds the caller's Entity itself, so edits made through this row
    /// reach that object. When copy is false, it works on a copy from Entity.Copy.
    /// </summary>
    public void PopulateFromEntity(Entity e, bool copy = false)
    {
        if (copy)
        {
            entity = e;
        } else
        {
            entity = Entity.Copy(e);
        }

        Repopulate();
    }

    public void Repopulate()
    {
        int AmountRepeated = 0;
        try{
            // Gets the entity's position among encounter entities sharing its name. With three
            // "Goblin" entries, the third gets 2 and shows as "Goblin(2)", while the first stays
            // plain. An entity not in the encounter gets -1 and also stays plain.
            AmountRepeated = BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x.Name == this.entity.Name).ToList().IndexOf(this.entity);
        }catch{
            // If the lookup throws, the row keeps its old texts and no subclass hook runs.
            return;
        }

        if(AmountRepeated > 0)
        {
            this.Name.text = this.entity.Name + "(" + AmountRepeated.ToString() + ")";
        }else{
            this.Name.text = this.entity.Name;
        }

        if(this.entity.type == "PC"){
            this.Name.color = blue;
        }else{
            this.Name.color = red;
        }

        // The HP text ends up as "HP/HPMax" when both are set, "-/HPMax" with only a maximum, the
        // bare HP with only a current value, and "-/-" with neither.
        if(this.entity.HP != null){
            this.HP.text = this.entity.HP.ToString();
        }else{
            this.HP.text = "-/-";
        }
        if(this.entity.HP != null && this.entity.HPMax != null){
            this.HP.text = this.entity.HP.ToString() + "/" + this.entity.HPMax.ToString();
        }
        if(this.entity.HP == null && this.entity.HPMax != null){
            this.HP.text = "-/" + this.entity.HPMax.ToString();
        }
        // The last colour set wins: first the status colour, then light grey for Normal status,
        // then red when both HP values are set and HP is 0 or below.
        this.HP.color = Entity.StatusColor(this.entity.StatusEffect);
        if(this.entity.StatusEffect == StatusEffect.Normal)
        {
            this.HP.color = new Color(200f / 255f, 200f / 255f, 200f / 255f);
        }
        if(this.entity.HP != null && this.entity.HPMax != null && this.entity.HP <= 0)
        {
            this.HP.color = Color.red;
        }

        if(this.entity.AC != null){
            this.AC.text = this.entity.AC.ToString();
        }else{
            this.AC.text = "-";
        }

        this.Initiative.text = this.entity.Initiative.ToString();

        // These are exact type checks, so only these two classes get their hook; PostRepopulate
        // runs after the colour above and overwrites it.
        if(this.GetType() == typeof(RowPCController))
        {
            ((RowPCController)this).PostRepopulate();
        }
        if(this.GetType() == typeof(RowNPCController))
        {
            ((RowNPCController)this).PostRepopulate();
        }
    }

    public void OpenOptions()
    {
        // LatestPopup is read right after Popup, so it must be the popup just opened and must
        // carry an MPEntityOptions component.
        ModularPopupManager.instance.Popup("MPEntityOptions");
        MPEntityOptions MP = ModularPopupManager.instance.LatestPopup.GetComponent<MPEntityOptions>();
        //Get Number Repeated
        string name = string.Empty;
        // Uses the same duplicate numbering as Repopulate, so the title names the row the way the
        // list shows it.
        int AmountRepeated = BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x.Name == entity.Name).ToList().IndexOf(entity);
        if(AmountRepeated > 0)
        {
            name = entity.Name + "(" + AmountRepeated.ToString() + ")";
        }else{
            name = entity.Name;
        }
        MP.SetTitle("Options for \"" + name + "\"");
        MP.entity = entity;
    }

    public void OpenEditName()
    {
        ModularPopupManager.instance.Popup("MPEditName");
        MPEditName MP = ModularPopupManager.instance.LatestPopup.GetComponent<MPEditName>();
        //Get Number Repeated
        string name = string.Empty;
        int AmountRepeated = BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x.Name == entity.Name).ToList().IndexOf(entity);
        if(AmountRepeated > 0)
        {
            name = entity.Name + "(" + AmountRepeated.ToString() + ")";
        }else{
            name = entity.Name;
        }
        MP.SetTitle("Edit Name of \"" + name + "\"");
        MP.entity = entity;
    }

    public void OpenEditHP()
    {
        ModularPopupManager.instance.Popup("MPEditHP");
        MPEditHP MP = ModularPopupManager.instance.LatestPopup.GetComponent<MPEditHP>();
        //Get Number Repeated
        string name = string.Empty;
        int AmountRepeated = BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x.Name == entity.Name).ToList().IndexOf(entity);
        if(AmountRepeated > 0)
        {
            name = entity.Name + "(" + AmountRepeated.ToString() + ")";
        }else{
            name = entity.Name;
        }
        MP.entity = entity;
        // A null HP or HPMax prints as nothing here, giving for example "Currently at /10".
        MP.SetTitle("Edit HP of \"" + name + "\"\nCurrently at " + entity.HP + "/" + entity.HPMax);
    }

    public void OpenEditAC()
    {
        ModularPopupManager.instance.Popup("MPEditAC");
        MPEditAC MP = ModularPopupManager.instance.LatestPopup.GetComponent<MPEditAC>();
        //Get Number Repeated
        string name = string.Empty;
        int AmountRepeated = BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x.Name == entity.Name).ToList().IndexOf(entity);
        if(AmountRepeated > 0)
        {
            name = entity.Name + "(" + AmountRepeated.ToString() + ")";
        }else{
            name = entity.Name;
        }
        MP.SetTitle("Edit AC of \"" + name + "\"");
        MP.entity = entity;
    }

    public void OpenEditInitiative()
    {
        ModularPopupManager.instance.Popup("MPEditInitiative");
        MPEditInitiative MP = ModularPopupManager.instance.LatestPopup.GetComponent<MPEditInitiative>();
        //Get Number Repeated
        string name = string.Empty;
        int AmountRepeated = BattleHelperManager.instance.currentEncounter.Select(x => x.entity).Where(x => x.Name == entity.Name).ToList().IndexOf(entity);
        if(AmountRepeated > 0)
        {
            name = entity.Name + "(" + AmountRepeated.ToString() + ")";
        }else{
            name = entity.Name;
        }
        MP.SetTitle("Edit Initiative for \"" + name + "\"\n");
        MP.entity = entity;
    }
}
