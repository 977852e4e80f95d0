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

    [Fact]
    public void ImageFilesBecomeTexturesAndMaterials()
    {
        WritePng("Custom/poster.png", Color.green);
        WriteText("Custom/poster.txt", "tiling_x = \"2\"\noffset_y = \"0.5\"\n");
        WritePng("Custom/wood.jpg", Color.yellow);
        WritePng("Custom/wood_normal.png", Color.blue);
        Start();

        var poster = Surface<CustomTextureLoader>("Poster");
        poster.path = "Custom/poster";
        poster.uvMultiplier = new Vector2(1, 3);
        poster.StartCoroutine(poster.Load());
        var template = new Material(Shader.Find("Custom/Surface")) { name = "Floor" };
        var floor = Surface<CustomMaterialLoader>("Floor", visible: true);
        floor.path = "Custom/wood";
        floor.material = template;
        floor.StartCoroutine(floor.Load());
        Renderer posterRenderer = poster.GetComponent<Renderer>(), floorRenderer = floor.GetComponent<Renderer>();
        RunUntil(() => posterRenderer.enabled && floorRenderer.sharedMaterial.GetTexture("_NormalTex") != null);

        // The image, with the tiling of its .txt file times the multiplier, is the surface's texture.
        Assert.True(posterRenderer.enabled);
        Assert.IsType<RenderTexture>(posterRenderer.sharedMaterial.mainTexture);
        Assert.Equal(1024, posterRenderer.sharedMaterial.mainTexture.width);
        Assert.All(Pixels((RenderTexture)posterRenderer.sharedMaterial.mainTexture), c => Assert.Equal(Color.green, c));
        Assert.Equal(new Vector4(2, 3, 0, 0.5f), posterRenderer.sharedMaterial.GetVector("_MainTex_ST"));
        // The material is a copy of the template with the base image and the maps that exist.
        Material floorMaterial = floorRenderer.sharedMaterial;
        Assert.NotSame(template, floorMaterial);
        Assert.Same(template.shader, floorMaterial.shader);
        Assert.IsType<RenderTexture>(floorMaterial.GetTexture("_MainTex"));
        Assert.Equal(Color.yellow, Pixels((RenderTexture)floorMaterial.GetTexture("_MainTex"))[0]);
        Assert.Equal(Color.blue, Pixels((RenderTexture)floorMaterial.GetTexture("_NormalTex"))[0]);
        Assert.Null(floorMaterial.GetTexture("_GlossinessMap"));
        Assert.Null(template.GetTexture("_MainTex"));
        // The host shares the images with its guests.
        Assert.True(File.Exists("Saved Data/Cache/Custom/poster.png"));
        Assert.True(File.Exists("Saved Data/Cache/Custom/poster.txt"));
    }
}
