using System.IO;
using UnityEngine;
using Xunit;

public class CustomTextureTests : GameTest
{
    // A room surface as the scene holds it: a renderer with its art material, hidden until its
    // custom image is loaded, and the loader that names the image.
    static T Surface<T>(string name, bool visible = false) where T : Component
    {
        var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        var renderer = go.GetComponent<Renderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
        renderer.enabled = visible;
        return go.AddComponent<T>();
    }

    // The room's poster and floor with loaders for their images under Games/Custom.
    internal static void Surfaces()
    {
        var poster = Surface<CustomTextureLoader>("Poster");
        poster.path = "Games/Custom/poster";
        poster.uvMultiplier = new Vector2(1, 3);
        var wood = Surface<CustomMaterialLoader>("Wood", visible: true);
        wood.path = "Games/Custom/wood";
        wood.material = new Material(Shader.Find("Custom/Surface")) { name = "Wood" };
    }

    // The poster's image with its tiling, and the wood's image with its normal and roughness maps.
    internal static void WriteImages(string folder)
    {
        WritePng(Path.Combine(folder, "Games/Custom/poster.png"), Color.green);
        WriteText(Path.Combine(folder, "Games/Custom/poster.txt"), "tiling_x = \"2\"\noffset_y = \"0.5\"\n");
        WritePng(Path.Combine(folder, "Games/Custom/wood.jpg"), Color.yellow);
        WritePng(Path.Combine(folder, "Games/Custom/wood_normal.png"), Color.blue);
        WritePng(Path.Combine(folder, "Games/Custom/wood_roughness.png"), Color.gray);
    }

    // The poster's image, once it is shown.
    internal static RenderTexture PosterImage()
    {
        Renderer poster = GameObject.Find("Poster").GetComponent<Renderer>();
        return poster.enabled ? poster.sharedMaterial.mainTexture as RenderTexture : null;
    }

    [Fact]
    public void TheRoomsSurfacesShowTheirImageFiles()
    {
        WriteImages(".");
        Start(room: () => RegisterRoom(Surfaces));
        Renderer posterRenderer = GameObject.Find("Poster").GetComponent<Renderer>(), woodRenderer = GameObject.Find("Wood").GetComponent<Renderer>();
        RunUntil(() => PosterImage() != null && woodRenderer.sharedMaterial.GetTexture("_RoughnessMap") != null);

        // The image, with the tiling of its .txt file times the multiplier, is the surface's texture.
        Assert.Equal(1024, PosterImage().width);
        Assert.All(Pixels(PosterImage()), c => Assert.Equal(Color.green, c));
        Assert.Equal(new Vector4(2, 3, 0, 0.5f), posterRenderer.sharedMaterial.GetVector("_MainTex_ST"));
        // The material is a copy of the template with the base image and the maps that exist.
        Material wood = woodRenderer.sharedMaterial;
        Assert.Equal("Wood(Clone)", wood.name);
        Assert.Equal(Color.yellow, Pixels((RenderTexture)wood.GetTexture("_MainTex"))[0]);
        Assert.Equal(Color.blue, Pixels((RenderTexture)wood.GetTexture("_NormalTex"))[0]);
        Assert.True(wood.IsKeywordEnabled("_ROUGHNESS"));
        Assert.False(wood.IsKeywordEnabled("_EMISSIVE"));
        Assert.Null(wood.GetTexture("_GlossinessMap"));
        // The host shares the images with its guests.
        Assert.True(File.Exists("Saved Data/Cache/Games/Custom/poster.png"));
        Assert.True(File.Exists("Saved Data/Cache/Games/Custom/poster.txt"));
    }
}
