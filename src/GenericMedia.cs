/*
 * Labels a media object with its game's media title. Start polls once per frame until the attached
 * GameMedium reports a non-empty title, then registers this object with LabelTextRendererManager
 * under a "medium: " key and shows the label child. LabelRenderer lazily finds the "Generic_Label"
 * child and caches its renderer, and LoadLabel passes the stored title and that renderer on for
 * drawing.
 */
using System.Collections;
using UnityEngine;


public class GenericMedia : MonoBehaviour, ILabelRenderer
{
    private int resolution = 512;

    string title;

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
                // Returns null when the child has no Renderer.
                return _labelRenderer ? _labelRenderer : null;
            }

            return _labelRenderer;
        }
    }

    IEnumerator Start()
    {
        GameMedium gameMedium = GetComponent<GameMedium>();

        while (true)
        {
            title = gameMedium?.game?.media;

            if (!string.IsNullOrEmpty(title))
            {
                break;
            }

            yield return null;
        }

        LabelTextRendererManager.AddLabelRenderer("medium: " + title, resolution, this);

        _label.gameObject.SetActive(true);
    }

    public void ResetLabel()
    {
        string newTitle = GetComponent<GameMedium>().game.media;
        // Does nothing until Start has set a title, or when the title is unchanged.
        if (!string.IsNullOrEmpty(title) && title != newTitle)
        {
            title = newTitle;
            LabelTextRendererManager.AddLabelRenderer("medium: " + title, resolution, this);
            _label.gameObject.SetActive(true);
        }
    }

    public void LoadLabel()
    {

        LabelTextRendererManager.LoadLabel(title, LabelRenderer, resolution, LabelTextRenderer.LabelType.GenericCart);


    }
}
