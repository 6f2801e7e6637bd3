/*
 * Serializable holder for a list of PC entities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Party
{
    public List<Entity> PCs = new List<Entity>();
}
