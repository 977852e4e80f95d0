using System.Collections.Generic;
using UnityEngine;

// A prop made of parts that move on their own (e.g. a pile of boxes); a saved room keeps each
// part's place, matched by name.
public class CompoundObject : MonoBehaviour
{
    public List<Transform> children = new List<Transform>();
}
