/*
 * Popup for editing an entity's AC, flat-footed and touch values. Start fills the three input
 * fields from the assigned entity. ConfirmEditAC writes back each field that parses as an integer,
 * asks BattleHelperManager to reorder the encounter, and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MPEditAC : ModularPopup
{


    public Entity entity;

    public void Start()
    {
        if (entity != null)
        {
            transform.Find("AC").GetComponent<InputField>().text = entity.AC.ToString();
            transform.Find("FlatFooted").GetComponent<InputField>().text = entity.FlatFooted.ToString();
            transform.Find("Touch").GetComponent<InputField>().text = entity.Touch.ToString();
        }

    }
    public void SetTitle(string text)
    {
        transform.Find("Title").GetComponent<Text>().text = text;

    }


    public void ConfirmEditAC()
    {
        // A field that fails to parse, such as a blank one or "12a", leaves its stored value
        // unchanged.
        int nNum;

        if (int.TryParse(transform.Find("AC").GetComponent<InputField>().text, out nNum))
        {
            entity.AC = nNum;
        }

        if (int.TryParse(transform.Find("FlatFooted").GetComponent<InputField>().text, out nNum))
        {
            entity.FlatFooted = nNum;
        }

        if (int.TryParse(transform.Find("Touch").GetComponent<InputField>().text, out nNum))
        {
            entity.Touch = nNum;
        }

        BattleHelperManager.instance.ReOrderEncounter(false, false);
        ClosePopup();
    }

}
