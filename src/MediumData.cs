using System;
using UnityEngine;

// One medium type of MediumDatabase.
[Serializable]
public class MediumData
{
    // The medium type, as games name it (Game.media) and console sockets accept it.
    public string id;
    public GameObject Prefab;
    // Blitted over a label image; none leaves the image as it is.
    public Texture LabelOverlay;
    // Lays out the title text of games without a label image.
    public LabelTextRenderer LabelTextRenderer;
}
