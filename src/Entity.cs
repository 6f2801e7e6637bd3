/*
 * Holds one combatant's stats, portrait bytes, status effect and target list, and maps each status
 * effect to a display color. Copy builds a new entity through the constructor, so the copy gets a
 * fresh id and records the source's id in PreviousID. The copy keeps that fresh id unless a caller
 * restores it, as EntityList.GetNoImages does.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class Entity
{
    public string Name;
    public int Initiative;
    public int InitiativeMod;
    /// <summary>
    /// HP and the AC values are nullable, so a stat can be unset rather than zero; MPEditAC shows a
    /// null as an empty field.
    /// </summary>
    public int? HP;
    public int? HPMax;
    public int? AC;
    public int? FlatFooted;
    public int? Touch;

    
    /// <summary>
    /// Set by Copy to the id of the entity copied from; stays null on an entity made only by the
    /// constructor.
    /// </summary>
    public Guid? PreviousID;
    public Guid? ImageID;
    public byte[] Image;
    public int ImageWidth;
    public int ImageHeight;
    public StatusEffect StatusEffect;
    /// <summary>
    /// Given a new random Guid in the constructor, so each constructed entity gets its own id.
    /// </summary>
    public Guid id;
    public String type;

    /// <summary>
    /// Ids of the entities this one targets; starts empty.
    /// </summary>
    public List<Guid> targets = new List<Guid>();
    public Entity(String t)
    {
        type = t;
        id = GetNextGeneratedID();
    }

    public static Guid GetNextGeneratedID()
    {
        return Guid.NewGuid();
    }

    /// <summary>
    /// Field-by-field copy in which only id and PreviousID differ from the source: id is new and
    /// PreviousID points back at the source.
    /// </summary>
    public static Entity Copy(Entity entity)
    {
        Entity temp = new Entity(entity.type);
        // Assigns the reference, so the copy and the source share one targets list and edits to
        // one show in both.
        temp.targets = entity.targets;
        // Keeps the copy's list non-null even when the source's is null.
        if (temp.targets == null)
        {
            temp.targets = new List<Guid>();
        }
        temp.StatusEffect = entity.StatusEffect;
        temp.type = entity.type;
        temp.Name = entity.Name;
        temp.Initiative = entity.Initiative;
        temp.InitiativeMod = entity.InitiativeMod;
        temp.HP = entity.HP;
        temp.HPMax = entity.HPMax;
        temp.AC = entity.AC;
        temp.FlatFooted = entity.FlatFooted;
        temp.Touch = entity.Touch;
        
        temp.PreviousID = entity.id;
        temp.ImageID = entity.ImageID;
        temp.Image = entity.Image;
        temp.ImageWidth = entity.ImageWidth;
        temp.ImageHeight = entity.ImageHeight;
       
        return temp;
    }

    /// <summary>
    /// Any status without a case stays black, while Normal maps to a near-black grey.
    /// </summary>
    public static Color StatusColor(StatusEffect se)
    {
        Color statusColor = Color.black;
        switch (se)
        {
            case StatusEffect.Blinded:
                statusColor = Color.gray;
                break;
            case StatusEffect.Bloodied:
                statusColor = Color.red;
                break;
            case StatusEffect.Confused:
                statusColor = Color.yellow;
                break;
            case StatusEffect.Dazed:
                statusColor = new Color(0.8f, 0.7f, 0.0f, 1.0f);
                break;
            case StatusEffect.Dazzled:
                statusColor = new Color(0.5f, 0.9f, 0.1f, 1.0f);
                break;
            case StatusEffect.Disabled:
                statusColor = Color.grey;
                break;
            case StatusEffect.Entangled:
                statusColor = new Color(0.6f, 1.0f, 0.4f, 1.0f);
                break;
            case StatusEffect.Fatigued:
                statusColor = Color.cyan;
                break;
            case StatusEffect.Helpless:
                statusColor = Color.magenta;
                break;
            case StatusEffect.KnockedDown:
                statusColor = Color.blue;
                break;
            case StatusEffect.Normal:
                statusColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
                break;
            case StatusEffect.Paralyzed:
                statusColor = new Color(0.9f, 0.9f, 0.2f, 1.0f);
                break;
            case StatusEffect.Poisoned:
                statusColor = Color.green;
                break;
            case StatusEffect.Prone:
                statusColor = new Color(0.4f, 1.0f, 0.4f, 1.0f);
                break;
            case StatusEffect.Stunned:
                statusColor = new Color(0.7f, 0.7f, 0.5f, 1.0f);
                break;
            case StatusEffect.Unconscious:
                statusColor = new Color(0.3f, 0.3f, 0.4f, 1.0f);
                break;
        }

        return statusColor;
    }
}
