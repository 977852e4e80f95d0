// Stand-in for UnityEngine.LayerMask (Unity engine, not available here): the members the game's scripts use.
namespace UnityEngine
{
    public partial struct LayerMask
    {
        // Unity's built-in layers; any other name gets the first free user layer (8..31) when first asked for.
        static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }

        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };


        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Names)
            {
                for (int i = 0; i < 32; i++)
                    if (s_Names[i] == layerName) return i;
                // Unity gives -1 for any name not set up as a layer. This stub instead claims a
                // free slot here and gives -1 only once slots 8 to 31 are all taken.
                for (int i = 8; i < 32; i++)
                {
                    if (s_Names[i] != null) continue;
                    s_Names[i] = layerName;
                    return i;
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
