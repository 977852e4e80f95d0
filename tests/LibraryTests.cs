using System.IO;
using System.Linq;
using Mirror;
using StandIn;
using UnityEngine;
using Xunit;

public class LibraryTests : GameTest
{
    // A child with a mesh renderer and a plain material, as a label surface of the art.
    static Renderer Surface(GameObject parent, string name, bool active = true)
    {
        var child = Child(parent, name, typeof(MeshFilter), typeof(MeshRenderer));
        child.SetActive(active);
        var renderer = child.GetComponent<Renderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
        return renderer;
    }

    // A medium type of the database, as the editor fills it: a prefab with GameMedium and its
    // label surface; the generic one also prints the medium type on its generic label.
    static GameObject AddMedium(string id, bool generic = false)
    {
        GameObject prefab = Engine.BuildAsset(() =>
        {
            var go = new GameObject(id, typeof(NetworkIdentity), typeof(GameMedium));
            Surface(go, "media_label");
            if (generic)
            {
                Surface(go, "Generic_Label", false);
                go.AddComponent<GenericMedia>();
            }
            return go;
        });
        MediumDatabase.Instance.media.Add(new MediumData { id = id, Prefab = prefab });
        return prefab;
    }

    // The generic console of the system database: it takes any medium type and prints the system
    // it plays on its generic label and its media slot.
    static void AddGenericSystem()
    {
        GameObject prefab = Engine.BuildAsset(() =>
        {
            var go = new GameObject("Generic", typeof(NetworkIdentity), typeof(Rigidbody), typeof(Selectable), typeof(GameSystem));
            Surface(go, "Generic_Label", false);
            var socket = Child(go, "MediaSocket", typeof(Rigidbody), typeof(Socket)).GetComponent<Socket>();
            socket.socketType = Socket.SocketType.Media;
            socket.isFemale = true;
            socket.typeData = "Generic";
            go.AddComponent<GenericSystem>();
            return go;
        });
        SystemDatabase.Instance.systems.Add(new SystemData { id = "Generic", Prefab = prefab });
    }

    // Brings a game's medium into the room as a loaded room does.
    static GameMedium Spawn(string path)
    {
        GameMedium medium = GamesManager.GetMedium(path);
        Assert.NotNull(medium);
        NetworkServer.Spawn(medium.gameObject);
        return medium;
    }

    static bool HasLabel(string id, Renderer renderer, int resolution)
        => LabelData.UpdateRenderer(id, renderer, resolution, false);

    [Fact]
    public void GamesAreFoundAndEachMediumGetsItsLabel()
    {
        WriteText("Games/SNES/media.txt", "core = \"snes9x_libretro\"\nextensions = \"sfc|smc\"\n");
        WriteText("Games/SNES/Star Fox.sfc", "rom one");
        WriteText("Games/SNES/readme.doc", "not a game");
        WritePng("Games/SNES/Labels/Star Fox.png", Color.red);
        WriteText("Games/Vectrex/Mine Storm.vec", "rom two");
        WriteText("Games/Vectrex/Mine Storm.txt", "name = \"Mine Storm II\"\n");

        Start();
        AddMedium("SNES");
        AddMedium("Generic", generic: true);
        AddGenericSystem();

        Assert.Equal(new[] { "Games\\SNES\\Star Fox.sfc", "Games\\Vectrex\\Mine Storm.vec" }, GamesManager.Games.Select(g => g.path).ToArray());
        Game starFox = GamesManager.FindGame("Games/SNES/Star Fox.sfc");
        Assert.Equal("cores\\snes9x_libretro.dll", starFox.corePath);
        Assert.Equal(GamesManager.ComputeCrc("Games/SNES/Star Fox.sfc"), starFox.crc);

        GameMedium cart = Spawn(starFox.path);
        GameMedium vectrex = Spawn("Games\\Vectrex\\Mine Storm.vec");
        // A console for the games of a folder, as a loaded room places it.
        var console = Object.Instantiate(SystemDatabase.FindSystem("Vectrex").Prefab).GetComponent<GameSystem>();
        console.systemName = "Vectrex";
        NetworkServer.Spawn(console.gameObject);
        Renderer cartLabel = cart.transform.Find("media_label").GetComponent<Renderer>();
        RunUntil(() => HasLabel(starFox.path, cartLabel, GameMedium.Resolution));

        // The label image, and for the game without one its title, fill the media labels.
        Assert.Equal("SNES/Star Fox", cart.name);
        Assert.Equal("Vectrex/Mine Storm II", vectrex.name);
        Assert.EndsWith("/Label Metallic", cartLabel.sharedMaterial.shader.name);
        Assert.IsType<Texture2DArray>(cartLabel.sharedMaterial.GetTexture("_TextureArray"));
        Assert.True(HasLabel(starFox.path, cartLabel, GameMedium.Resolution));
        Assert.True(HasLabel(vectrex.path, vectrex.transform.Find("media_label").GetComponent<Renderer>(), GameMedium.LabelTextResolution));
        // The generic medium prints its medium type.
        Renderer generic = vectrex.transform.Find("Generic_Label").GetComponent<Renderer>();
        Assert.True(generic.gameObject.activeSelf);
        Assert.True(HasLabel("medium: Vectrex", generic, 512));
        // The generic console prints the system it plays and takes its media.
        Assert.Equal("Vectrex(Generic)", console.name);
        Assert.Equal("Vectrex", console.GetComponentInChildren<Socket>().typeData);
        Assert.True(HasLabel("system: Vectrex", console.transform.Find("Generic_Label").GetComponent<Renderer>(), 512));
        // The host shares the label image with its guests.
        Assert.True(File.Exists("Saved Data/Cache/Games/SNES/Labels/Star Fox.png"));
    }

    // Each medium shows its own label image: its renderer's _TextureIndex names a slice of the array
    // on its material that holds the image's pixels, also when the labels have grown the array past
    // its first depth (32 slices, the first for the loading icon).
    [Fact]
    public void EachMediumShowsItsOwnLabelImageAlsoPastTheArraysDepth()
    {
        Color32 Colour(int i) => new Color32((byte)(i * 7), 0, (byte)(255 - i * 7), 255);
        for (int i = 0; i < 33; i++)
        {
            WriteText($"Games/SNES/{i}.sfc", "rom " + i);
            WritePng($"Games/SNES/Labels/{i}.png", Colour(i));
        }
        Start();
        AddMedium("SNES");
        Renderer[] labels = Enumerable.Range(0, 33).Select(i => Spawn($"Games/SNES/{i}.sfc").transform.Find("media_label").GetComponent<Renderer>()).ToArray();
        var block = new MaterialPropertyBlock();
        int Slice(Renderer r) { r.GetPropertyBlock(block); return (int)block.GetFloat("_TextureIndex"); }
        Assert.True(RunUntil(() => labels.All(r => Slice(r) > 0)));

        for (int i = 0; i < labels.Length; i++)
        {
            var array = (Texture2DArray)labels[i].sharedMaterial.GetTexture("_TextureArray");
            Assert.Equal(64, array.depth);
            Assert.Equal(new[] { Colour(i) }, array.GetPixels(Slice(labels[i])).Select(p => (Color32)p).Distinct());
        }
    }
}
