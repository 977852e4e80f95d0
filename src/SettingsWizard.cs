/*
 * Prompts for Settings.RandomEvents: it removes itself if the stored value is already zero or
 * more, keeps the choice from SetValue, and saves it on Confirm.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;

public class SettingsWizard : MonoBehaviour
{
    private int value;

    void Awake()
    {
        // Without file permission only the warning shows, and value stays zero.
        if (Settings.NoFilePermission) {
            transform.Find("FilePermissionWarning").gameObject.SetActive(true);
            return;
        }
        value = Settings.RandomEvents;

        if (value >= 0) {
            Destroy(gameObject);
        }
    }

    public void SetValue(int value) {
        this.value = value;
    }

    public void Confirm() {
        Settings.RandomEvents = value;
        Destroy(gameObject);
    }
}
