/*
 * Form popup that turns six text fields into a new PC entity and puts it in the current encounter.
 * The field references are looked up by child name in Start, which must run before CreatePC is
 * used.
 */
using UnityEngine;
using UnityEngine.UI;

public class MPNewPC : ModularPopup
{
    private InputField Name;
    private InputField HPMax;
    private InputField AC;
    private InputField FlatFooted;
    private InputField Touch;
    private InputField InitiativeBonus;

    public void Start()
    {
        Name = transform.Find("Name").GetComponent<InputField>();
        HPMax = transform.Find("HPMax").GetComponent<InputField>();
        AC = transform.Find("AC").GetComponent<InputField>();
        FlatFooted = transform.Find("FlatFooted").GetComponent<InputField>();
        Touch = transform.Find("Touch").GetComponent<InputField>();
        InitiativeBonus = transform.Find("InitiativeBonus").GetComponent<InputField>();
    }

    public void CreatePC()
    {
        //Is Valid?
        if(Name.text == string.Empty || Name.text == null)
        {
            //No Name
            return;
        }

        // Only a non-empty name gets here; otherwise CreatePC returns and the popup stays open.
        Entity E = new Entity("PC");
        E.Name = Name.text;

        int IHPMax;
        // Blank or unparsable text skips the matching stat and keeps the constructor's value. A
        // valid HP such as "30" sets both HP and HPMax, so the PC begins at 30/30.
        if(int.TryParse(HPMax.text, out IHPMax))
        {
            E.HP = IHPMax;
            E.HPMax = IHPMax;
        }

        int IAC;
        if(int.TryParse(AC.text, out IAC))
        {
            E.AC = IAC;
        }

        int IFlatFooted;
        if(int.TryParse(FlatFooted.text, out IFlatFooted))
        {
            E.FlatFooted = IFlatFooted;
        }

        int ITouch;
        if(int.TryParse(Touch.text, out ITouch))
        {
            E.Touch = ITouch;
        }

        int IInitiativeBonus;
        if(int.TryParse(InitiativeBonus.text, out IInitiativeBonus))
        {
            E.InitiativeMod = IInitiativeBonus;
        }

        BattleHelperManager.instance.AddEntityToCurrentEncounter(E, false);

        ClosePopup();
    }
}
