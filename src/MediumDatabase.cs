using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The medium types (cartridges, discs, tapes) with their prefab and label look; an asset in
// Resources/Databases/MediumDatabase.
public class MediumDatabase : DatabaseAsset
{
    // Stands for any medium type that has no prefab of its own (see GenericMedia).
    const string GenericId = "Generic";

    // Draws a label image with the medium's overlay on top (_Overlay).
    public Material blitOverlay;
    public List<MediumData> media = new List<MediumData>();

    static Material plainBlit;

    public static MediumDatabase Instance => Load<MediumDatabase>();

    public static Material BlitOverlay
    {
        get
        {
            if (Instance.blitOverlay != null)
            {
                return Instance.blitOverlay;
            }
            // Without one set, labels are copied without an overlay.
            if (plainBlit == null)
            {
                plainBlit = new Material(Shader.Find("Hidden/BlitCopy"));
            }
            return plainBlit;
        }
    }

    public static IEnumerable<MediumData> MediumDataList => Instance.media.Where(m => m != null && m.Prefab != null);

    // The medium type with this id, else the generic one, else null.
    public static MediumData FindMedium(string id)
    {
        MediumData found = MediumDataList.FirstOrDefault(m => string.Equals(m.id, id, StringComparison.OrdinalIgnoreCase));
        return found ?? MediumDataList.FirstOrDefault(m => m.id == GenericId);
    }
}
