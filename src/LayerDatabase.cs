using UnityEngine;

// The project's physics layers that the code sets and tests; an asset in
// Resources/Databases/LayerDatabase, loaded on first use so that it is there for any Awake.
public class LayerDatabase : DatabaseAsset
{
    // Layers the cables collide with; the scenery on them gets rope colliders.
    public LayerMask CableCollision;
    public int SocketMale = -1;
    public int SocketFemale = -1;
    // Copies of a plugged medium's colliders kept on the socket.
    public int GhostSocketColliders = -1;

    public static LayerDatabase Instance
    {
        get
        {
            LayerDatabase database = Load<LayerDatabase>();
            database.FillUnset();
            return database;
        }
    }

    // Entries left unset take the project layer of their own name; cables then collide with the
    // Default layer.
    void FillUnset()
    {
        if (SocketMale < 0) SocketMale = LayerMask.NameToLayer("SocketMale");
        if (SocketFemale < 0) SocketFemale = LayerMask.NameToLayer("SocketFemale");
        if (GhostSocketColliders < 0) GhostSocketColliders = LayerMask.NameToLayer("GhostSocketColliders");
        if (CableCollision == 0) CableCollision = LayerMask.GetMask("Default");
    }
}
