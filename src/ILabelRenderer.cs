using UnityEngine;

// An object with a label that LabelTextRendererManager loads in turn.
public interface ILabelRenderer
{
    Renderer LabelRenderer { get; }

    void LoadLabel();
}
