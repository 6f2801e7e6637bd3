// The two scenes and the prefabs, built in code with just the objects the scripts find by name:
// Unity would load them from its scene and prefab files, which are not written here. Missing art
// is a blank texture.
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>Canvas height at which the canvas scale factor is 1.</summary>
    const float ReferenceHeight = 1920f;
    /// <summary>The vertical gap between a popup's children.</summary>
    const float FieldGap = 60f;

    /// <summary>
    /// Only these two names can be loaded; the builders run inside Engine.Frame with Awake held
    /// back, so each scene is whole before any script wakes.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("PreMainScene", BuildPreMainScene);
        Engine.RegisterScene("MainScene", BuildMainScene);
    }

    /// <summary>What a canvas scaler does: the canvas fills the screen, scaled to its height.</summary>
    public static void Fit(Canvas canvas)
    {
        // Scale follows height only: 1080x1920 gives 1 with the canvas centre at (540, 960);
        // 768x1024 gives about 0.533 and centre (384, 512), so a label at local y 900 sits near
        // world y 512 + 480 = 992.
        float scale = Screen.height / ReferenceHeight;
        canvas.scaleFactor = scale;
        // The transform is scaled as well because the stub Canvas does nothing with scaleFactor;
        // children's world positions, which show sorts by, follow this scale.
        canvas.transform.localScale = new Vector3(scale, scale, 1f);
        canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f);
    }

    static GameObject Make(string name, Transform parent, float y = 0f)
    {
        // With no parent the object stays a scene root, or an asset when made inside
        // Engine.BuildAssets.
        GameObject g = new GameObject(name);
        if (parent != null)
        {
            // Parenting comes first and y is then set as a local position, so it is relative to
            // the parent whatever the parent's scale.
            g.transform.SetParent(parent, false);
        }
        g.transform.localPosition = new Vector3(0f, y);
        return g;
    }

    static T Make<T>(string name, Transform parent, float y = 0f) where T : Component
    {
        return Make(name, parent, y).AddComponent<T>();
    }

    static Text Label(string name, Transform parent, string text, float y = 0f)
    {
        Text label = Make<Text>(name, parent, y);
        label.text = text;
        return label;
    }

    /// <summary>A child below the ones its parent already holds.</summary>
    static T Field<T>(Transform parent, string name) where T : Component
    {
        // Positions follow call order: a child added here sits at -60 times the children already
        // present, so the third lands at -120; children added by other means count too.
        return Make<T>(name, parent, -FieldGap * parent.childCount);
    }

    static void BuildPreMainScene()
    {
        GameObject start = Make("PreMainScene", null);
        start.AddComponent<PreMainScene>();
        Label("NewEncounter", start.transform, "New Encounter", -100f);
        Label("Tutorial", start.transform, "Tutorial", -200f);
    }

    static void BuildMainScene()
    {
        // The canvas is fitted as it is made, to the Screen size at that moment.
        Canvas canvas = Make<Canvas>("Canvas", null);
        Fit(canvas);
        Transform overlay = Make("Overlay", Make("OverlayMask", canvas.transform).transform, 800f).transform;
        Make<Image>("HorizontalDivider (1)", overlay);
        Make<Image>("HorizontalDivider (2)", overlay, -100f);
        Make<Image>("HorizontalDivider (2) Tablet", overlay, -70f);
        Label("RoundCounter", Make("Foreground", canvas.transform).transform, "Round 0", 900f);
        // ModularPopup starts empty; Program.Show lists whatever is placed under it as the popup.
        Make("ModularPopup", canvas.transform);

        Animation die = Make<Animation>("RollingDie", null);
        BattleHelperManager manager = Make<BattleHelperManager>("BattleHelperManager", null);
        // These references are in place before any Awake runs, since the scene builder runs with
        // Awake held back.
        manager.RollingDieAnimation = die;
        manager.StartEncounterButton = Label("StartEncounterButton", canvas.transform, "Start Encounter", -900f).gameObject;
        manager.StopEncounterButton = Label("StopEncounterButton", canvas.transform, "Stop Encounter", -900f).gameObject;
        manager.PreviousButton = Label("PreviousButton", canvas.transform, "Previous", -950f).gameObject;
        manager.NextButton = Label("NextButton", canvas.transform, "Next", -950f).gameObject;
        ModularPopupManager popups = Make<ModularPopupManager>("ModularPopupManager", null);
        Make<BattleHelperAdManager>("BattleHelperAdManager", null);

        // Objects made in here are prefab assets: not scene roots and never awake; the manager
        // fields keep them for later instantiation.
        Engine.BuildAssets(() =>
        {
            manager.ROW_PREFAB = Row<RowController>("Row");
            manager.REPLACEMENT_ROW_TABLET_PREFAB = Row<RowController>("RowTablet");
            manager.ROW_PC_PREFAB = Row<RowPCController>("RowPC");
            manager.ROW_NPC_PREFAB = Row<RowNPCController>("RowNPC");
            manager.ROW_LIST_PREFAB = Row<RowListController>("RowList");
            // Label returns the Text on the Name child; going up to its parent hands back the
            // Target root as the prefab.
            manager.TARGET_PREFAB = Label("Name", Make("Target", null).transform, "").transform.parent.gameObject;
            manager.REPLACEMENT_TARGET_TABLET_PREFAB = Label("Name", Make("TargetTablet", null).transform, "").transform.parent.gameObject;
            manager.CREATURE_IMAGE_PREFAB = Portrait(Make("CreatureImage", null).transform).gameObject;
            manager.REPLACEMENT_CREATURE_IMAGE_TABLET_PREFAB = Portrait(Make("CreatureImageTablet", null).transform).gameObject;

            popups.MP_NEW_PC_PREFAB = NewCreature<MPNewPC>();
            popups.MP_NEW_NPC_PREFAB = NewCreature<MPNewNPC>();
            popups.MP_EDIT_NAME_PREFAB = EditName();
            // Children stack 60 apart in the order given: Title at 0, StatusEffect at -60, then
            // MaxHP, HP, GainHP and ReduceHP from -120 to -300.
            popups.MP_EDIT_HP_PREFAB = Popup<MPEditHP>("Title", "StatusEffect", "MaxHP", "HP", "GainHP", "ReduceHP");
            popups.MP_EDIT_AC_PREFAB = Popup<MPEditAC>("Title", "AC", "FlatFooted", "Touch");
            popups.MP_EDIT_INITIATIVE_PREFAB = Popup<MPEditInitiative>("Title", "Initiative", "InitiativeMod");
            // AddTarget and RemoveTarget end in Target, so Popup makes both Dropdowns.
            popups.MP_ENTITY_OPTIONS_PREFAB = Popup<MPEntityOptions>("Title", "AddTarget", "RemoveTarget");
            popups.MP_SAVE_LIST_PREFAB = Popup<MPSaveList>("Name", "RawCode");
            // Rows adds the list area after the fields, at y 300, so it takes no field slot.
            popups.MP_LOAD_LIST_PREFAB = Rows(Popup<MPLoadList>("RawCode"));
            popups.MP_LOAD_PC_PREFAB = Rows(Popup<MPLoadPC>());
            popups.MP_LOAD_NPC_PREFAB = Rows(Popup<MPLoadNPC>());
            popups.MP_ARE_YOU_SURE_YOU_WANT_TO_CLEAR_THE_LIST_PREFAB = Popup<MPAreYouSureYouWantToClearTheList>();
            popups.MP_ARE_YOU_SURE_YOU_WANT_TO_QUIT_PREFAB = Popup<MPAreYouSureYouWantToQuit>();
        });
    }

    /// <summary>A row: the turn highlight (off) on the root, then the four texts.</summary>
    static GameObject Row<T>(string name) where T : RowController
    {
        GameObject row = Make(name, null);
        // The row's own Image is the turn highlight; it starts disabled and Program.Show prints
        // the turn marker while it is on.
        row.AddComponent<Image>().enabled = false;
        row.AddComponent<T>();
        foreach (string text in new[] { "Name", "HP", "AC", "Initiative" })
        {
            Make<Text>(text, row.transform);
        }
        return row;
    }

    /// <summary>The portrait parts: outline, masked picture and the PC and NPC overlays.</summary>
    static Transform Portrait(Transform root)
    {
        Make("ImageMaskOutline", root);
        // The picture sits under ImageMask and starts as a blank 64x64 texture.
        Make<RawImage>("RawImage", Make("ImageMask", root).transform).texture = new Texture2D(64, 64);
        Make<RawImage>("ImageOverlayPC", root);
        Make<RawImage>("ImageOverlayNPC", root);
        return root;
    }

    /// <summary>
    /// A popup carrying T, with a child for each name: a Text for titles, a Dropdown for the
    /// dropdowns, an InputField for the rest (RawCode also carries SelectAll).
    /// </summary>
    static GameObject Popup<T>(params string[] children) where T : ModularPopup
    {
        // The popup object is named after its type, e.g. MPEditHP.
        GameObject popup = Make(typeof(T).Name, null);
        popup.AddComponent<T>();
        foreach (string name in children)
        {
            if (name == "Title")
            {
                Field<Text>(popup.transform, name);
            }
            else if (name == "StatusEffect" || name.EndsWith("Target"))
            {
                Field<Dropdown>(popup.transform, name);
            }
            else
            {
                InputField field = Field<InputField>(popup.transform, name);
                if (name == "RawCode")
                {
                    field.gameObject.AddComponent<SelectAll>();
                }
            }
        }
        return popup;
    }

    static GameObject NewCreature<T>() where T : ModularPopup
    {
        return Popup<T>("Name", "HPMax", "AC", "FlatFooted", "Touch", "InitiativeBonus");
    }

    static GameObject EditName()
    {
        GameObject popup = Popup<MPEditName>("Title", "Name");
        // The labels take slots after Name; Portrait's four children sit at 0 without a slot but
        // still count, so FileBrowser, made after eight children, lands at -480.
        Field<Text>(popup.transform, "LoadImageDesktop").text = "Load Image";
        Field<Text>(popup.transform, "LoadImagePhone").text = "Load Image";
        Portrait(popup.transform);
        Field<uFileBrowser.FileBrowser>(popup.transform, "FileBrowser");
        return popup;
    }

    /// <summary>The list area of a load popup: OverlayMask/Overlay with its two dividers.</summary>
    static GameObject Rows(GameObject popup)
    {
        // The list area sits at local y 300 on the popup, with the second divider 60 below the
        // first.
        Transform overlay = Make("Overlay", Make("OverlayMask", popup.transform, 300f).transform).transform;
        Make<Image>("HorizontalDivider (1)", overlay);
        Make<Image>("HorizontalDivider (2)", overlay, -FieldGap);
        return popup;
    }
}
