/*
 * Empty property attribute that only marks a field and holds no data.
 */
using UnityEngine;

public class SingleLayerAttribute : PropertyAttribute { }
