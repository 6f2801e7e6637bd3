/*
 * Scene-wide factory for popups. Awake registers the single instance and finds the ModularPopup
 * container under a Canvas. Popup matches a type name, instantiates the matching prefab, centers
 * it in that container and stores it in LatestPopup. The edit popups read entity in Start, which
 * runs after Popup returns, so entity can be set through LatestPopup in between.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ModularPopupManager : MonoBehaviour {


    

    /// <summary>
    /// Prefabs are assigned in the Inspector, one per popup type. Each must carry the matching
    /// component, or GetComponent returns null and the following lines throw.
    /// </summary>
    public GameObject MP_ARE_YOU_SURE_YOU_WANT_TO_CLEAR_THE_LIST_PREFAB;
    public GameObject MP_ARE_YOU_SURE_YOU_WANT_TO_QUIT_PREFAB;
    public GameObject MP_LOAD_LIST_PREFAB;
    public GameObject MP_LOAD_NPC_PREFAB;
    public GameObject MP_LOAD_PC_PREFAB;
    public GameObject MP_NEW_NPC_PREFAB;
    public GameObject MP_NEW_PC_PREFAB;
    public GameObject MP_SAVE_LIST_PREFAB;
    public GameObject MP_ENTITY_OPTIONS_PREFAB;
    public GameObject MP_EDIT_NAME_PREFAB;
    public GameObject MP_EDIT_HP_PREFAB;
    public GameObject MP_EDIT_AC_PREFAB;
    public GameObject MP_EDIT_INITIATIVE_PREFAB;
    
    



    
    /// <summary>
    /// Parent of every popup, resolved once in Awake, so a Canvas with a ModularPopup child must
    /// exist when the manager wakes.
    /// </summary>
    Transform locationOfModularPopups;
    

    /// <summary>
    /// The most recently opened popup, typed as MonoBehaviour; cast it to the specific popup class
    /// to set fields such as entity.
    /// </summary>
    public MonoBehaviour LatestPopup;

    void Awake()
    {
        // The first manager claims the instance; a later one, while the first still exists, is
        // destroyed.
        if (instance == null || instance == this)
            instance = this;
        else
            Destroy(this.gameObject);

        // FindObjectOfType returns the first Canvas found, and Find searches only that canvas's
        // direct children.
        locationOfModularPopups = FindObjectOfType<Canvas>().transform.Find("ModularPopup");
    }
    public static ModularPopupManager instance;

    /// <summary>
    /// Type names are exact, case-sensitive matches against the popup class names; an unknown
    /// string opens nothing and leaves LatestPopup unchanged.
    /// </summary>
    public void Popup(string type)
    {
        if (type == "MPAreYouSureYouWantToClearTheList")
        {
        MPAreYouSureYouWantToClearTheList pop = Instantiate(MP_ARE_YOU_SURE_YOU_WANT_TO_CLEAR_THE_LIST_PREFAB).GetComponent<MPAreYouSureYouWantToClearTheList>();
            // Passing false makes the popup take the container's scale and layout instead of
            // keeping its world transform.
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPAreYouSureYouWantToQuit")
        {
        MPAreYouSureYouWantToQuit pop = Instantiate(MP_ARE_YOU_SURE_YOU_WANT_TO_QUIT_PREFAB).GetComponent<MPAreYouSureYouWantToQuit>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPLoadList")
        {
        MPLoadList pop = Instantiate(MP_LOAD_LIST_PREFAB).GetComponent<MPLoadList>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPLoadNPC")
        {
        MPLoadNPC pop = Instantiate(MP_LOAD_NPC_PREFAB).GetComponent<MPLoadNPC>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPLoadPC")
        {
        MPLoadPC pop = Instantiate(MP_LOAD_PC_PREFAB).GetComponent<MPLoadPC>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPNewNPC")
        {
        MPNewNPC pop = Instantiate(MP_NEW_NPC_PREFAB).GetComponent<MPNewNPC>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPNewPC")
        {
        MPNewPC pop = Instantiate(MP_NEW_PC_PREFAB).GetComponent<MPNewPC>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPSaveList")
        {
        MPSaveList pop = Instantiate(MP_SAVE_LIST_PREFAB).GetComponent<MPSaveList>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        } 
        else if (type == "MPEntityOptions")
        {
        MPEntityOptions pop = Instantiate(MP_ENTITY_OPTIONS_PREFAB).GetComponent<MPEntityOptions>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPEditName")
        {
        MPEditName pop = Instantiate(MP_EDIT_NAME_PREFAB).GetComponent<MPEditName>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPEditHP")
        {
        // MPEditHP's SetTitle reads entity, so entity has to be set through LatestPopup before
        // SetTitle is called.
        MPEditHP pop = Instantiate(MP_EDIT_HP_PREFAB).GetComponent<MPEditHP>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPEditAC")
        {
        MPEditAC pop = Instantiate(MP_EDIT_AC_PREFAB).GetComponent<MPEditAC>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }
        else if (type == "MPEditInitiative")
        {
        // Like MPEditAC, this popup fills its fields in Start only when entity is already set;
        // otherwise the fields keep their prefab text.
        MPEditInitiative pop = Instantiate(MP_EDIT_INITIATIVE_PREFAB).GetComponent<MPEditInitiative>();
            pop.transform.SetParent(locationOfModularPopups, false);
            pop.transform.localPosition = new Vector3(0, 0, 0);

            LatestPopup = pop;

        }

    }
}
