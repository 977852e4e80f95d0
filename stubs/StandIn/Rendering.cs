// The stand-in engine's cameras and mouse (not Unity names): each frame's render pass, visibility messages and the mouse position.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    public static partial class Engine
    {
        // The renderers in some enabled camera's view at the last render.
        static readonly HashSet<Renderer> visible = new HashSet<Renderer>();

        // Moves the mouse to a point of the screen, in pixels from its bottom left corner.
        public static void MoveMouse(Vector2 position) => Input.mousePositionValue = position;

        // After LateUpdate: the enabled cameras render by depth; a renderer that comes into some
        // camera's view gets OnBecameVisible, one that has left them all OnBecameInvisible.
        static partial void Render()
        {
            var seen = new HashSet<Renderer>();
            foreach (Camera camera in Camera.allCameras.Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth))
                seen.UnionWith(camera.RenderView());
            foreach (Renderer r in visible.Where(r => !seen.Contains(r)).ToArray())
            {
                visible.Remove(r);
                if (r) r.gameObject.SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
            }
            foreach (Renderer r in seen.Where(r => visible.Add(r)).ToArray())
                r.gameObject.SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
        }

        static partial void ResetRendering()
        {
            visible.Clear();
            ResetGUI();
        }
    }
}
