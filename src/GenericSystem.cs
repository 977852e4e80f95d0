/*
 * Labels a generic console with its system name. Start polls once per frame until the GameSystem
 * reports a name other than empty or "Generic". It then retypes the first female media socket
 * still typed "Generic" to that name, renames the object, registers a "system: " label and shows
 * the label child. LoadLabel hands the title and the lazily found label renderer on for drawing.
 */
using System.Collections;
using UnityEngine;


public class GenericSystem : MonoBehaviour, ILabelRenderer
{
    [System.NonSerialized]
    public string title;

    private int resolution = 512;

    Transform _label;
    Renderer _labelRenderer;
    public Renderer LabelRenderer
    {
        get
        {
            if (_labelRenderer == null)
            {
                if (_label == null)
                {
                    _label = transform.Find("Generic_Label");
                }

                if (_label == null)
                {
                    return null;
                }

                _labelRenderer = _label.GetComponent<Renderer>();
                return _labelRenderer ? _labelRenderer : null;
            }

            return _labelRenderer;
        }
    }

    IEnumerator Start()
    {
        GameSystem gameSystem = GetComponent<GameSystem>();

        while (true)
        {
            if (gameSystem)
            {
                title = gameSystem.systemName;
            }

            // The placeholder name "Generic" does not count as a real name, so polling continues
            // past it.
            if (!string.IsNullOrEmpty(title) && title != "Generic")
            {
                break;
            }

            yield return null;
        }

        // Only the first matching socket is retyped, and the object is renamed only if one
        // matches.
        foreach (Socket s in GetComponentsInChildren<Socket>())
        {
            if (s.socketType == Socket.SocketType.Media && s.isFemale)
            {
                if (s.typeData == "Generic")
                {
                    s.typeData = title;
                    transform.name = title + "(Generic)";
                    break;
                }
            }
        }

        LabelTextRendererManager.AddLabelRenderer("system: " + title, resolution, this);
        _label.gameObject.SetActive(true);
    }

    public void LoadLabel()
    {
        LabelTextRendererManager.LoadLabel(title, LabelRenderer, resolution, LabelTextRenderer.LabelType.GenericSystem);
    }

}
