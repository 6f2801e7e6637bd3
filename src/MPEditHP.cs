/*
 * Popup for editing an entity's HP, max HP and status effect. SetTitle also fills the status
 * dropdown and the HP fields from the entity, so entity must be assigned before it is called.
 * While the dropdown is open, Update tints each option in its status color. ConfirmEditHP writes
 * the values back, reorders the encounter and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class MPEditHP : ModularPopup
{
    public Entity entity;


    public void SetTitle(string text)
    {
        transform.Find("Title").GetComponent<Text>().text = text;


        string[] StatusEffectString = Enum.GetNames(typeof(StatusEffect));
        transform.Find("StatusEffect").GetComponent<Dropdown>().ClearOptions();
        transform.Find("StatusEffect").GetComponent<Dropdown>().AddOptions(StatusEffectString.ToList());

        // The options are the enum names in declaration order, so the index of the entity's status
        // name is the option to select.
        transform.Find("StatusEffect").GetComponent<Dropdown>().value = StatusEffectString.ToList().IndexOf(entity.StatusEffect.ToString());

        if (entity.HPMax != null)
            transform.Find("MaxHP").GetComponent<InputField>().text = entity.HPMax.ToString();
        if (entity.HP != null)
            transform.Find("HP").GetComponent<InputField>().text = entity.HP.ToString();

    }

    public void Update()
    {
        if (entity != null)
        {
            // This child exists only while the dropdown is open; each option is found by its
            // generated name, "Item <index>: <name>".
            if (transform.Find("StatusEffect").Find("Dropdown List") != null)
            {
                string[] StatusEffectString = Enum.GetNames(typeof(StatusEffect));
                foreach (string s in StatusEffectString)
                {
                    transform.Find("StatusEffect").Find("Dropdown List").Find("Viewport").Find("Content").Find("Item " + StatusEffectString.ToList().IndexOf(s) + ": " + s).Find("Item Label").GetComponent<Text>().color = Entity.StatusColor((StatusEffect)Enum.Parse(typeof(StatusEffect), s));
                }
            }

        }

    }

    public void ConfirmEditHP()
    {
        entity.StatusEffect = (StatusEffect)Enum.Parse(typeof(StatusEffect), transform.Find("StatusEffect").GetComponent<Dropdown>().options[transform.Find("StatusEffect").GetComponent<Dropdown>().value].text);

        int nNum;

        if (int.TryParse(transform.Find("MaxHP").GetComponent<InputField>().text, out nNum))
        {
            entity.HPMax = nNum;
        }

        // Only one HP change applies: a gain first, else a reduction, else an absolute HP. With
        // GainHP "5" and ReduceHP "3", HP 10 becomes 15 and the reduction is ignored.
        if (int.TryParse(transform.Find("GainHP").GetComponent<InputField>().text, out nNum))
        {
            entity.HP += nNum;
        }
        else if (int.TryParse(transform.Find("ReduceHP").GetComponent<InputField>().text, out nNum))
        {
            entity.HP -= nNum;
        }
        else if (int.TryParse(transform.Find("HP").GetComponent<InputField>().text, out nNum))
        {
            entity.HP = nNum;
        }

        BattleHelperManager.instance.ReOrderEncounter(false, false);
        ClosePopup();
    }

}
