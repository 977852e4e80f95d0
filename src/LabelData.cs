/*
 * Packs label images into one Texture2DArray per supported resolution and points renderers at
 * them. For each resolution it keeps the array, a map from label id to slice index, the last slice
 * used, and clones of the renderers' materials switched to label shaders that sample the array.
 * Slice 0 always holds the loading icon. Renderers share the clone and pick their slice through a
 * _TextureIndex property-block value. InitArrays creates a resolution's state lazily, and arrays
 * grow as labels are added.
 */
using System.Collections.Generic;
using UnityEngine;


public class LabelData
{
    /// <summary>
    /// Initial slice count of each array and its growth step.
    /// </summary>
    const int BLOCK_SIZE = 32;
    /// <summary>
    /// Resolutions passed to these methods must be one of these values, since they are located with
    /// IndexOf.
    /// </summary>
    static int[] resolutions = { 128, 256, 512, 1024, 2048 };
    const TextureFormat textureFormat = TextureFormat.ARGB32;

    static Texture2DArray[] TextureArrays = new Texture2DArray[resolutions.Length];
    static Dictionary<string, int>[] Labels = new Dictionary<string, int>[resolutions.Length];
    static int[] lastIndex = new int[resolutions.Length];
    static Dictionary<Material, Material>[] materialMapping = new Dictionary<Material, Material>[resolutions.Length];

    static MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

    static bool initedStatic = false;

    public static Texture2D loadingIcon = null;

    static Shader labelMetallic;
    static Shader labelSpecular;

    [RuntimeInitializeOnLoadMethod]
    static void StaticInit()
    {
        // Guarded so that InitArrays can also call it safely before the load-time call.
        if (initedStatic) return;
        initedStatic = true;
        loadingIcon = Resources.Load<Texture2D>("Textures/loading_media");
        labelMetallic = Shader.Find("EmuVR/Label Metallic");
        labelSpecular = Shader.Find("EmuVR/Label Specular");
    }

    /// <summary>
    /// Because each array slot is set to null, the next use of a resolution rebuilds it through
    /// InitArrays.
    /// </summary>
    public static void Reset()
    {
        for (int i = 0; i < resolutions.Length; i++)
        {
            // The arrays and the cloned materials are destroyed with the references to them.
            Object.Destroy(TextureArrays[i]);
            if (materialMapping[i] != null)
                foreach (Material material in materialMapping[i].Values)
                    Object.Destroy(material);
            TextureArrays[i] = null;
            Labels[i] = null;
            lastIndex[i] = 0;
        }
    }

    /// <summary>
    /// If the id is already stored, points the renderer at it and returns true; otherwise leaves
    /// the renderer alone.
    /// </summary>
    public static bool CheckLabel(string id, Renderer renderer, int resolution, bool preload = false)
    {
        int resIndex = System.Array.IndexOf(resolutions, resolution);
        InitArrays(resIndex);

        if (Labels[resIndex] != null && Labels[resIndex].ContainsKey(id))
        {
            UpdateRenderer(id, renderer, resolutions[resIndex], false);
            return true;
        }
        return false;
    }


    public static void AddLabel(string id, RenderTexture renderTexture, Renderer renderer, bool preload = false)
    {

        int resIndex = System.Array.IndexOf(resolutions, renderTexture.width);
        InitArrays(resIndex);

        if (Labels[resIndex] != null && Labels[resIndex].ContainsKey(id))
        {
            UpdateRenderer(id, renderer, resolutions[resIndex], preload);
            return;
        }

        // Slices start at 1 because 0 holds the loading icon. With 32 slices, the label given
        // index 32 exceeds depth-1 (31), so the array grows to 64 before the copy.
        Labels[resIndex].Add(id, ++lastIndex[resIndex]);

        if (lastIndex[resIndex] > TextureArrays[resIndex].depth - 1)
        {
            ExpandTextureArray(resIndex);
        }

        Graphics.CopyTexture(renderTexture, 0, TextureArrays[resIndex], lastIndex[resIndex]);

        UpdateRenderer(id, renderer, renderTexture.width, preload);
    }

    /// <summary>
    /// Builds a larger array, copies every old slice across and destroys the old one. Every cloned
    /// material is then repointed, because each still referenced the old array.
    /// </summary>
    static void ExpandTextureArray(int resIndex)
    {
        Texture2DArray oldArray = TextureArrays[resIndex];
        TextureArrays[resIndex] = new Texture2DArray(resolutions[resIndex], resolutions[resIndex],
            oldArray.depth + BLOCK_SIZE, textureFormat, true);

        for (int i = 0; i < oldArray.depth; i++)
        {
            Graphics.CopyTexture(oldArray, i, TextureArrays[resIndex], i);
        }

        Object.Destroy(oldArray);

        foreach (var material in materialMapping[resIndex])
        {
            material.Value.SetTexture("_TextureArray", TextureArrays[resIndex]);
        }
    }

    /// <summary>
    /// A material seen for the first time is cloned. CD Iridescent keeps its shader and enables the
    /// array keyword; names containing "Specular" get the specular label shader, and others get the
    /// metallic one. With preload, the clone is registered and the id checked but the renderer is
    /// left unchanged. Returns whether the id is stored.
    /// </summary>
    public static bool UpdateRenderer(string id, Renderer renderer, int resolution, bool preload = false)
    {
        int resIndex = System.Array.IndexOf(resolutions, resolution);
        InitArrays(resIndex);

        if (materialMapping[resIndex].ContainsKey(renderer.sharedMaterial))
        {
            if (!preload)
            {

                renderer.sharedMaterial = materialMapping[resIndex][renderer.sharedMaterial];
            }
        }
        else
        {
            if (materialMapping[resIndex] == null)
            {
                materialMapping[resIndex] = new Dictionary<Material, Material>();
            }

            Material mat = new Material(renderer.sharedMaterial);

            if(mat.shader.name == "EmuVR/CD Iridescent")
            {
                mat.EnableKeyword("_ENABLE_TEXTURE_ARRAY_ON");
            }
            else if (mat.shader.name.Contains("Specular"))
            {
                mat.shader = labelSpecular;
            }
            else
            {
                mat.shader = labelMetallic;
            }
            mat.enableInstancing = true;


            mat.SetTexture("_TextureArray", TextureArrays[resIndex]);


            materialMapping[resIndex].Add(renderer.sharedMaterial, mat);

            if (!preload)
            {
                renderer.sharedMaterial = mat;
            }

        }


        // The slice index goes into the renderer's property block, so the shared material stays
        // the same across labels.
        if (Labels[resIndex] != null && Labels[resIndex].ContainsKey(id))
        {
            if (!preload)
            {
                renderer.GetPropertyBlock(materialPropertyBlock);
                materialPropertyBlock.SetFloat("_TextureIndex", Labels[resIndex][id]);
                renderer.SetPropertyBlock(materialPropertyBlock);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// The array slot is the marker, so Labels and materialMapping are recreated with it.
    /// </summary>
    public static void InitArrays(int resIndex)
    {
        if (!initedStatic)
        {
            StaticInit();
        }

        if (TextureArrays[resIndex] == null)
        {
            Labels[resIndex] = new Dictionary<string, int>();
            materialMapping[resIndex] = new Dictionary<Material, Material>();
            TextureArrays[resIndex] = new Texture2DArray(resolutions[resIndex], resolutions[resIndex], BLOCK_SIZE, textureFormat, true);
            CopyLoadingIcon(resIndex);
        }
    }


    /// <summary>
    /// Returns a new square, mipmapped RenderTexture that the caller owns. A source more than 50 px
    /// larger than twice the target first goes through a temporary 2× texture. At 512, a 2048-wide
    /// source passes through 1024×1024, while a 1060-wide one is copied directly.
    /// </summary>
    public static RenderTexture Blit(Texture texture, int resolution, Material material = null)
    {
        RenderTexture renderTexture = new RenderTexture(resolution, resolution, 0);
        renderTexture.useMipMap = true;
        renderTexture.autoGenerateMips = false;

        int afterResize = resolution * 2;
        RenderTexture tempTexture = null;

        if (texture.width > afterResize + 50 || texture.height > afterResize + 50)
        {
            tempTexture = RenderTexture.GetTemporary(afterResize, afterResize, 0);
            Graphics.Blit(texture, tempTexture);
            texture = tempTexture;
        }

        if (material != null)
        {
            Graphics.Blit(texture, renderTexture, material);
        }
        else
        {
            Graphics.Blit(texture, renderTexture);
        }


        if (tempTexture != null)
        {
            RenderTexture.ReleaseTemporary(tempTexture);
        }


        renderTexture.GenerateMips();

        return renderTexture;
    }


    /// <summary>
    /// Renders the loading icon at this resolution into slice 0 and registers it under the id
    /// "loading".
    /// </summary>
    static void CopyLoadingIcon(int resIndex)
    {
        RenderTexture renderTexture = new RenderTexture(resolutions[resIndex], resolutions[resIndex], 0);
        renderTexture.useMipMap = true;
        renderTexture.autoGenerateMips = false;

        Graphics.Blit(loadingIcon, renderTexture);

        renderTexture.GenerateMips();

        Graphics.CopyTexture(renderTexture, 0, TextureArrays[resIndex], 0);
        Object.Destroy(renderTexture);
        Labels[resIndex].Add("loading", 0);
    }
}
