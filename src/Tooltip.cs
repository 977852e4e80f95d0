/*
 * Shows a tooltip while the pointer is over this object's parent. Entering starts a delayed Show
 * coroutine that grows the content vertically, and leaving hides it at once. The static
 * lastHideTime lets a tooltip shown right after another one appear sooner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class Tooltip : MonoBehaviour
{
    public GameObject content;

    public TextMeshProUGUI text;

    private WaitForSeconds showWait = new WaitForSeconds(0.5f);
    private WaitForSeconds hideWait = new WaitForSeconds(0.1f);
    private Vector3 scale = Vector3.one;
    /// <summary>
    /// Shared by all tooltips.
    /// </summary>
    private static float lastHideTime;

    void Awake()
    {
        content.SetActive(false);
        transform.parent.gameObject.AddListener(EventTriggerType.PointerEnter, data => OnPointerEnter((PointerEventData)data));
        transform.parent.gameObject.AddListener(EventTriggerType.PointerExit, data => OnPointerExit((PointerEventData)data));
    }

    void OnDisable() {
        if (content.activeSelf) {
            StopAllCoroutines();
            content.SetActive(false);
        }
    }

    public void OnPointerEnter(PointerEventData data) {
        StopAllCoroutines();
        StartCoroutine(Show());
    }

    public void OnPointerExit(PointerEventData data) {
        lastHideTime = Time.realtimeSinceStartup;
        StopAllCoroutines();
        StartCoroutine(Hide());
    }

    IEnumerator Show() {
        // Example: leaving one tooltip at 10.00 s and entering another at 10.05 s gives 0.05, so
        // the wait is 0.1 s instead of 0.5 s.
        if (Time.realtimeSinceStartup - lastHideTime > 0.1f) {
            yield return showWait;
        } else {
            yield return hideWait;
        }

        scale.y = 0;
        content.transform.localScale = scale;
        content.SetActive(true);

        for (int i = 0; i < 7; ++i) {
            // The scale goes 1/7, 2/7 ... 7/7 over seven frames.
            scale.y = (i + 1) / 7f;
            content.transform.localScale = scale;
            yield return null;
        }
    }

    IEnumerator Hide() {
        content.SetActive(false);
        yield return null;
    }
}
