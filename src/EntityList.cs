/*
 * Holds an encounter: its entity list, name and round number under a Guid. Copy wraps the same
 * list in a new encounter, and GetNoImages builds a separate list of entity copies that keep their
 * ids but have every image field cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[Serializable]
public class EntityList
{
    public Guid id;
    public List<Entity> list = new List<Entity>();
    public string Name = "Encounter";
    public int? roundNumber = 0;

    public EntityList()
    {
        id = GetNextGeneratedID();
    }

    public static Guid GetNextGeneratedID()
    {
        return Guid.NewGuid();
    }

    /// <summary>
    /// Shares the source's list object and gets a new id; roundNumber is not copied, so it keeps
    /// the default of 0.
    /// </summary>
    public static EntityList Copy(EntityList l)
    {
        return new EntityList() { list = l.list, Name = l.Name };
    }

    public EntityList GetNoImages()
    {
        EntityList newlist = new EntityList();
        // Restores the id the constructor just replaced; each entity's id is restored the same way
        // after Entity.Copy gives it a new one.
        newlist.id = id; 
        newlist.Name = Name;
        newlist.roundNumber = roundNumber;
        newlist.list = new List<Entity>();

        foreach (Entity e in list)
        {
            Entity newe = Entity.Copy(e);
            newe.id = e.id;
            newe.ImageID = null;
            newe.Image = null;
            newe.ImageWidth = 0;
            newe.ImageHeight = 0;
            newlist.list.Add(newe);
        }

        return newlist;
    }
}
