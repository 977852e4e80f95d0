/*
 * Static table of subpixel mask textures for screen rendering, one per PixelMode, filled once in
 * the static constructor. Each mask is copied from Resources and has its mip levels faded toward
 * white, so a distant screen settles to a plain colour instead of a moiré pattern. It also builds
 * DistanceMip, a texture whose mip levels step from black to white. GetTiling packs a mode's
 * native resolution and tile scale into one Vector4.
 */
using UnityEngine;

public class Pixel
{
    public Texture2D Texture;
    private Vector2 tiles;
    private Vector2 nativeResolution;
    public bool subpixelStretch = false;

    static public Texture DistanceMip { get; private set; }

    /// <summary>
    /// Indexed by the enum value, and sized to the enum's count so every mode has a slot.
    /// </summary>
    private static Pixel[] pixels;
    static Pixel()
    {
        pixels = new Pixel[System.Enum.GetValues(typeof(PixelMode)).Length];

        pixels[(int)PixelMode.None] = new Pixel();
        pixels[(int)PixelMode.None].Texture = Resources.Load<Texture2D>("Textures/Pixels/None");
        pixels[(int)PixelMode.None].tiles = new Vector2(1, 1);
        pixels[(int)PixelMode.None].nativeResolution = new Vector2(1, 1);

        pixels[(int)PixelMode.TV_SlotMask] = new Pixel();
        // Instantiate copies the asset, so the mip fading below changes the copy and not the
        // loaded texture.
        pixels[(int)PixelMode.TV_SlotMask].Texture = FadeMipsToColor(Object.Instantiate(Resources.Load<Texture2D>("Textures/Pixels/TV_SlotMask")));
        pixels[(int)PixelMode.TV_SlotMask].tiles = new Vector2(2, 2);
        pixels[(int)PixelMode.TV_SlotMask].nativeResolution = new Vector2(800, 600);

        pixels[(int)PixelMode.TV_ApertureGrille] = new Pixel();
        pixels[(int)PixelMode.TV_ApertureGrille].Texture = FadeMipsToColor(Object.Instantiate(Resources.Load<Texture2D>("Textures/Pixels/TV_ApertureGrille")));
        pixels[(int)PixelMode.TV_ApertureGrille].tiles = new Vector2(1, 1);
        pixels[(int)PixelMode.TV_ApertureGrille].nativeResolution = new Vector2(800, 600);

        pixels[(int)PixelMode.Monitor_ShadowMask] = new Pixel();
        pixels[(int)PixelMode.Monitor_ShadowMask].Texture = FadeMipsToColor(Object.Instantiate(Resources.Load<Texture2D>("Textures/Pixels/Monitor_ShadowMask")));
        pixels[(int)PixelMode.Monitor_ShadowMask].tiles = new Vector2(1, 0.5f);
        pixels[(int)PixelMode.Monitor_ShadowMask].nativeResolution = new Vector2(1024f, 768f);

        pixels[(int)PixelMode.LCD] = new Pixel();
        pixels[(int)PixelMode.LCD].Texture = FadeMipsToColor(Object.Instantiate(Resources.Load<Texture2D>("Textures/Pixels/LCD")));
        pixels[(int)PixelMode.LCD].tiles = new Vector2(1, 1);
        pixels[(int)PixelMode.LCD].nativeResolution = new Vector2(640f, 480f);
        pixels[(int)PixelMode.LCD].subpixelStretch = true;

        DistanceMip = CreateDistanceMip();
    }

    public static Pixel pixelFromMode(PixelMode pixelMode)
    {
        return pixels[(int)pixelMode];
    }

    static Texture2D FadeMipsToColor(Texture2D texture, Color? color = null, int skip = 1, int cut = 1)
    {
        Color composite = color ?? Color.white;

        // Level 0 is left unchanged; with 10 mips, skip 1 and cut 1, the divisor is 7, so level 1
        // gets 0, level 8 gets 1, and level 9's 8/7 is clamped to 1 by Color.Lerp.
        for (int i = skip; i < texture.mipmapCount; i++)
        {
            // lerp all mip pixels to color
            float lerp = (i - skip) / (texture.mipmapCount - skip - cut - 1f);
            Color[] pixels = texture.GetPixels(i);
            for (int j = 0; j < pixels.Length; j++)
                pixels[j] = Color.Lerp(pixels[j], composite, lerp);
            texture.SetPixels(pixels, i);
        }

        // Keeps the mips as written and makes the texture no longer readable, so GetPixels cannot
        // be used on it afterwards.
        texture.Apply(false, true);
        return texture;
    }

    static Texture2D CreateDistanceMip()
    {
        var size = 32;
        var colorCount = size * size;

        Texture2D texture = new Texture2D(size, size, TextureFormat.RGB24, true);
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 0;
        // A 32×32 texture has 6 levels, filled with greys 0, 0.2, … 1; the large bias pushes
        // sampling toward the small mips, so the sampled grey shows which level was chosen.
        texture.mipMapBias = 8f;

        for (int i = 0; i < texture.mipmapCount; i++)
        {
            float lerp = (float)i / ((float)texture.mipmapCount - 1f);
            Color[] pixels = new Color[colorCount];
            for (int j = 0; j < colorCount; j++)
            {
                pixels[j] = Color.Lerp(Color.black, Color.white, lerp);
            }
            texture.SetPixels(pixels, i);
        }

        texture.Apply(false, true);

        return texture;
    }

    public Vector4 GetTiling()
    {
        // LCD passes tiles through; the other modes use reciprocals, so the shadow mask's (1, 0.5)
        // becomes (1024, 768, 1, 2).
        if (subpixelStretch)
            return new Vector4(nativeResolution.x, nativeResolution.y, tiles.x, tiles.y);
        return new Vector4(nativeResolution.x, nativeResolution.y, 1f / tiles.x, 1f / tiles.y);
    }

    public override string ToString()
    {
        return Texture.ToString();
    }

    public enum PixelMode
    {
        None,
        TV_SlotMask,
        TV_ApertureGrille,
        Monitor_ShadowMask,
        LCD
    }
}
