/*
 * A row in a scrolling list of level save slots. Each slot takes its number from its sibling
 * position, where position 0 is the default room and has no data buttons. Hovering shows the
 * slot's buttons, and leaving closes its dialogs after a short grace period. Save, Load and Clear
 * go through LevelSerializer and Settings.AutoLoadLevel, and the slot picks up auto-load changes
 * from any slot in LateUpdate. When an auto-loading slot is enabled, it scrolls itself into view
 * on the next frame.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SaveSlot : MonoBehaviour
{
    // Interface elements
    [SerializeField] private Text title;
    [SerializeField] private Image panelImage;
    [SerializeField] private RawImage thumbnail;
    [SerializeField] private RectTransform buttonsPanel;
    [SerializeField] private Button saveButton;
    [SerializeField] private Button loadButton;
    [SerializeField] private Button clearButton;
    [SerializeField] private RectTransform saveDialog;
    [SerializeField] private RectTransform loadDialog;
    [SerializeField] private RectTransform clearDialog;
    [SerializeField] private Image flash;
    [SerializeField] private AudioSource flashAudio;

    [SerializeField] private Color highlightColor;
    [SerializeField] private Color autoLoadColor;

    private RectTransform rectTransform;
    private ScrollRect scrollRect;
    private int slotIndex;
    private Color defaultColor;
    private bool shouldRecenter;

    private bool IsAutoLoading => Settings.AutoLoadLevel == slotIndex;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        scrollRect = GetComponentInParent<ScrollRect>();

        gameObject.AddListener(EventTriggerType.PointerEnter, data => { OnPointerEnter((PointerEventData)data); });
        gameObject.AddListener(EventTriggerType.PointerExit, data => { OnPointerExit((PointerEventData)data); });

        buttonsPanel.gameObject.SetActive(false);
        // The slot number comes only from hierarchy order, so reordering siblings changes which
        // save data a slot points at.
        slotIndex = transform.GetSiblingIndex();
        defaultColor = panelImage.color;

        RefreshSlot();

        if (slotIndex > 0)
        {
            ShowThumbnail(true);
        }
    }

    /// <summary>
    /// Holds the auto-load value seen at the last refresh, so a change made by another slot
    /// triggers a refresh here.
    /// </summary>
    private int prevAutoLoadLevel = -1;

    private void LateUpdate()
    {
        if (Settings.AutoLoadLevel != prevAutoLoadLevel) RefreshSlot();

        if (shouldRecenter)
        {
            // This flag is static, so only the first recenter of any slot forces a canvas update,
            // which makes layout rects valid before they are measured.
            if (firstRecenter)
            {
                firstRecenter = false;
                Canvas.ForceUpdateCanvases();
            }
            float diffY = rectTransform.rect.yMin - rectTransform.anchoredPosition.y -
                scrollRect.content.anchoredPosition.y;
            float dist = rectTransform.rect.yMax - rectTransform.anchoredPosition.y -
                scrollRect.content.anchoredPosition.y;
            // A negative diffY moves the content down by that amount. Otherwise, if the top offset
            // is greater than the viewport height, the content moves by the overflow.
            if (diffY < 0)
            {
                scrollRect.content.anchoredPosition += new Vector2(0f, diffY);
            }
            else if (dist > scrollRect.viewport.rect.height)
            {
                scrollRect.content.anchoredPosition += new Vector2(0f, dist - scrollRect.viewport.rect.height);
            }
            shouldRecenter = false;
        }
    }

    /// <summary>
    /// When enabled is null, the method asks LevelSerializer whether the slot has data. Save passes
    /// true and Clear passes false, so the query is skipped after those actions.
    /// </summary>
    void RefreshSlot(bool? enabled = null)
    {
        prevAutoLoadLevel = Settings.AutoLoadLevel;
        if (slotIndex > 0)
        {
            bool hasData = enabled ?? LevelSerializer.SlotHasData(slotIndex);
            loadButton.GetComponent<InteractableUIController>().SetInteractable(hasData);
            clearButton.GetComponent<InteractableUIController>().SetInteractable(hasData);
        }
        // For example, slot 3 set to auto-load shows "Slot 3 (Auto-load)".
        title.text = (slotIndex > 0 ? "Slot " + slotIndex : "Default Room") + (IsAutoLoading ? " (Auto-load)" : "");
        // The highlight color wins over the auto-load color, which wins over the default color.
        panelImage.color = buttonsPanel.gameObject.activeSelf ? highlightColor : (IsAutoLoading ? autoLoadColor : defaultColor);
    }

    public void SaveDialog()
    {
        saveDialog.gameObject.SetActive(true);
    }

    public void LoadDialog()
    {
        // Loading is offered only while the Mirror server is active.
        if (NetworkServer.active)
        {
            loadDialog.gameObject.SetActive(true);
        }
    }

    public void ClearDialog()
    {
        clearDialog.gameObject.SetActive(true);
    }

    public void CancelDialog(bool delay = false)
    {
        // Stopping coroutines first leaves only one pending close.
        if (delay)
        {
            StopAllCoroutines();
            StartCoroutine(CancelDialogCoroutine());
        }
        else
        {
            saveDialog.gameObject.SetActive(false);
            loadDialog.gameObject.SetActive(false);
            clearDialog.gameObject.SetActive(false);
            flash.enabled = false;
        }
    }

    private IEnumerator CancelDialogCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        // Re-entering within 0.5 seconds makes the buttons panel active again, so the dialogs stay
        // open.
        if (!buttonsPanel.gameObject.activeSelf) CancelDialog();
    }

    public void Save()
    {
        CancelDialog();
        // The flash is enabled after CancelDialog, because CancelDialog turns it off. It then
        // fades from full to zero over 0.5 seconds, ignoring time scale.
        flash.enabled = true;
        flash.canvasRenderer.SetAlpha(1);
        flash.CrossFadeAlpha(0, 0.5f, true);
        flashAudio.Play();

        Settings.AutoLoadLevel = slotIndex;
        LevelSerializer.Instance.Save(slotIndex);
        ShowThumbnail(true);
        RefreshSlot(true);
    }

    public void Load()
    {
        CancelDialog();
        // Dialogs close even when not on the server, but nothing loads.
        if (!NetworkServer.active) return;
        Settings.AutoLoadLevel = slotIndex;
        GameManager.ReloadLevel(true);
    }

    public void Clear()
    {
        CancelDialog();
        if (IsAutoLoading)
        {
            // Clearing the auto-load slot falls back to slot 0, the default room.
            Settings.AutoLoadLevel = 0;
        }
        LevelSerializer.Instance.Clear(slotIndex);
        LevelSerializer.thumbnails[slotIndex] = null;
        ShowThumbnail(false);
        RefreshSlot(false);
    }

    public void ShowThumbnail(bool show)
    {
        if (show)
        {
            // When there is no cached texture, the thumbnail is left as it was.
            if (LevelSerializer.thumbnails[slotIndex] != null)
            {
                thumbnail.texture = LevelSerializer.thumbnails[slotIndex];
                thumbnail.enabled = true;
            }
        }
        else
        {
            thumbnail.enabled = false;
            thumbnail.texture = null;
        }
    }

    private void OnEnable()
    {
        if (IsAutoLoading)
        {
            shouldRecenter = true;
        }
    }

    private void OnDisable()
    {
        // Dialogs and highlight are reset so the slot comes back unhighlighted.
        CancelDialog();
        SetHighlight(false);
    }

    private void SetHighlight(bool highlighted)
    {
        buttonsPanel.gameObject.SetActive(highlighted);
        panelImage.color = highlighted ? highlightColor :
                           IsAutoLoading ? autoLoadColor :
                           defaultColor;
    }

    /// <summary>
    /// Shared by every slot.
    /// </summary>
    private static bool firstRecenter = true;

    public void OnPointerEnter(PointerEventData data)
    {
        SetHighlight(true);
    }

    public void OnPointerExit(PointerEventData data)
    {
        StopAllCoroutines();
        // Closing is delayed and conditional. The highlight is removed at once, so the coroutine's
        // check sees the panel as inactive unless the pointer returns.
        CancelDialog(true);
        SetHighlight(false);
    }
}
