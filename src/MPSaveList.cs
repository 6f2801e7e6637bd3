/*
 * Popup for saving the current encounter as a named list. Awake snapshots the encounter's entities
 * and turn count. Start shows the list's name and a compact JSON form of it, and Save stores the
 * list under the typed name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class MPSaveList : ModularPopup
{
    public EntityList list;

    public void Awake()
    {
        list = new EntityList();
        list.list = BattleHelperManager.instance.currentEncounter.Select(x => x.entity).ToList();
        list.roundNumber = BattleHelperManager.instance.turnCount;
    }

    public void Start()
    {
        if(list != null)
        {
            transform.Find("Name").GetComponent<InputField>().text = list.Name;
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Formatting = Formatting.None;
            // Null members are omitted and no indentation is added, which keeps the raw text on
            // one line.
            settings.NullValueHandling = NullValueHandling.Ignore;
            transform.Find("RawCode").GetComponent<InputField>().text = JsonConvert.SerializeObject(list.GetNoImages(), settings);
        }
    }

    public void Save()
    {
        list.Name = transform.Find("Name").GetComponent<InputField>().text;
        // An empty name is saved as "Encounter".
        if(list.Name == string.Empty)
        {
            list.Name = "Encounter";
        }
        BattleHelperManager.instance.SaveList(list);
        BattleHelperManager.instance.ReOrderEncounter(false, false);
        ClosePopup();
    }

}
