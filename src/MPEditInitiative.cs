/*
 * Popup for editing an entity's initiative and its modifier. Start copies both values into the
 * input fields. ConfirmEditInitiative stores each field that parses as an integer, reorders the
 * encounter and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MPEditInitiative : ModularPopup
{


    public Entity entity;

    public void Start () {
        if (entity != null) { 
            transform.Find("Initiative").GetComponent<InputField>().text = entity.Initiative.ToString();
            transform.Find("InitiativeMod").GetComponent<InputField>().text = entity.InitiativeMod.ToString();
        }

    }
    public void SetTitle(string text)
    {
        transform.Find("Title").GetComponent<Text>().text = text;

    }

    
    public void ConfirmEditInitiative()
    {
        int nNum;

        // A field that does not parse leaves that value as it was.
        if (int.TryParse(transform.Find("InitiativeMod").GetComponent<InputField>().text, out nNum))
        {
            entity.InitiativeMod = nNum;
        }

        if (int.TryParse(transform.Find("Initiative").GetComponent<InputField>().text, out nNum))
        {
            entity.Initiative = nNum;
        }

        BattleHelperManager.instance.ReOrderEncounter(false, false);
        ClosePopup();
    }

}
