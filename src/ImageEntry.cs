/*
 * Pairs an optional image id with that image's raw bytes.
 */
using UnityEngine;
using System;

[Serializable]
public class ImageEntry {

    public Guid? id;
    public byte[] Image;

    public ImageEntry() { }
}
