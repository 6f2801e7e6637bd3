/*
 * Serializable group of NPC entities, starting with an empty list.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[System.Serializable]
public class Mob
{

    public List<Entity> NPCs = new List<Entity>();

    public Mob() { }
}
