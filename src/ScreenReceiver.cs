/*
 * Receives a texture shared over Spout under SharingName and feeds it to the screen's emission
 * map. Update keeps a native receiver alive, recreating it when it goes invalid, and on the first
 * texture pointer wraps it as an external Texture2D. Setting Texture allocates a render texture at
 * twice its size and notifies the ScreenController. OnWillRenderObject copies the shared texture
 * into that render texture once per frame, through a shared scanlines material when scanlines are
 * enabled.
 */
using System;
using Klak.Spout;
using UnityEngine;

public class ScreenReceiver : MonoBehaviour {
	/// <summary>
	/// Receiver that went invalid, kept until the next texture is created or another receiver goes
	/// invalid, then disposed through a plugin event.
	/// </summary>
	IntPtr previousReceiver = IntPtr.Zero;

	private static Material scanlinesMaterial = null;

	private RenderTexture renderTexture;
	private bool hasRendered;
	private bool isDestroying;

	public ScreenController screenController;

	string _sharingName = "Empty Dummy EmuVR";
	public string SharingName {
		get { return _sharingName; }
		set {
			// Assigning the same name is ignored; a new name disposes the current receiver so that
			// Update reconnects under it.
			if (_sharingName == value) {
				return;
			}

			_sharingName = value;
			ResetReceiver();
		}
	}

	[NonSerialized]
	public bool receiving;
	IntPtr receiver;

	Texture2D _texture;
	public Texture2D Texture {
		get { return _texture; }
		set {
			_texture = value;
			var r = GetComponent<Renderer>();

			if (r && Application.isPlaying && !isDestroying) {
				RenderTexture.ReleaseTemporary(renderTexture);
				// The render texture is twice the shared size, e.g. 640x480 becomes 1280x960.
				renderTexture = RenderTexture.GetTemporary(value.width * 2, value.height * 2, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
				renderTexture.wrapMode = TextureWrapMode.Clamp; // force
				renderTexture.filterMode = FilterMode;
				r.material.SetTexture("_EmissionMap", renderTexture);
				screenController.OnTextureShareChange(value);
			}
		}
	}

	private FilterMode _filterMode = FilterMode.Trilinear;
	public FilterMode FilterMode {
		get { return _filterMode; }
		set {
			_filterMode = value;
			if (renderTexture) {
				renderTexture.filterMode = value;
			}
		}
	}

	private TextureWrapMode _wrapMode = TextureWrapMode.Clamp;
	public TextureWrapMode WrapMode {
		get { return _wrapMode; }
		set {
			_wrapMode = value;
			if (renderTexture) {
				renderTexture.wrapMode = value;
			}
		}
	}

	void Start() {
		if (scanlinesMaterial == null) {
			scanlinesMaterial = new Material(Shader.Find("EmuVR/Scanlines"));
			scanlinesMaterial.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	void Update() {
		// Check if the receiver is still available.
		if (receiver != IntPtr.Zero && !PluginEntry.CheckValid(receiver)) {
			// The dead receiver is kept so it is disposed only after a new texture arrives; one
			// kept from before is disposed now.
			if (previousReceiver != IntPtr.Zero) {
				Util.IssuePluginEvent(PluginEntry.Event.Dispose, previousReceiver);
			}
			previousReceiver = receiver;
			receiver = IntPtr.Zero;
			receiving = false;
			screenController.OnTextureShareStop(Texture);
		}

		// If the receiver is not available, find one and connect to it.
		if (receiver == IntPtr.Zero) {
			receiver = PluginEntry.CreateReceiver(SharingName);
			if (receiver == IntPtr.Zero) {
				return;
			}
		}

		// Ask the native plugin to update the shared texture.
		Util.IssuePluginEvent(PluginEntry.Event.Update, receiver);

		// Get the shared texture pointer.
		if (receiver != IntPtr.Zero) {
			IntPtr ptr = PluginEntry.GetTexturePointer(receiver);
			// receiving limits texture creation to once per connection; it is cleared when the
			// receiver goes invalid or is reset.
			if (ptr != IntPtr.Zero && !receiving) {
				receiving = true;
				CreateNewTexture(ptr);
			}
		}

		// Cleared each frame so the blit in OnWillRenderObject runs only for the first camera that
		// renders this object.
		hasRendered = false;
	}

	void CreateNewTexture(IntPtr ptr) {
		if (ptr != IntPtr.Zero) {
			// fire event
			Texture = Texture2D.CreateExternalTexture(
				PluginEntry.GetTextureWidth(receiver), PluginEntry.GetTextureHeight(receiver), TextureFormat.RGBA32, false, true, ptr
			);

			screenController.OnTextureShareStart(Texture);

			if (previousReceiver != IntPtr.Zero) {
				Util.IssuePluginEvent(PluginEntry.Event.Dispose, previousReceiver);
				previousReceiver = IntPtr.Zero;
			}
		}
	}

	public void ResetReceiver() {
		if (receiver != IntPtr.Zero) {
			Util.IssuePluginEvent(PluginEntry.Event.Dispose, receiver);
			receiver = IntPtr.Zero;
			receiving = false;
		}
	}

	void OnWillRenderObject() {
		if (screenController && screenController.tvOn) {
			if (hasRendered) {
				return;
			}

			hasRendered = true;
			if (screenController.receivingTexture && screenController.Scanlines) {
				Graphics.Blit(Texture, renderTexture, scanlinesMaterial);
			} else {
				Graphics.Blit(Texture, renderTexture);
			}
		}
	}

	void OnDestroy() {
		// Set first so that clearing Texture below skips the setter's reallocation, which would
		// otherwise read the width of a null texture.
		isDestroying = true;
		if (receiver != IntPtr.Zero) {
			Util.IssuePluginEvent(PluginEntry.Event.Dispose, receiver);
			receiver = IntPtr.Zero;
		}
		if (Texture != null) {
			Texture = null;
		}
		if (renderTexture != null) {
			RenderTexture.ReleaseTemporary(renderTexture);
			renderTexture = null;
		}
	}
}
