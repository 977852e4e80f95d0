/*
 * Drives a VCR front panel. While the system is on it shows the network video's playback time;
 * otherwise it shows the TimeManager clock with a colon that blinks each second, in 24-hour or
 * 12-hour form with AM/PM. Cached hours, minutes and seconds make each text field update only when
 * its value changes.
 */
using UnityEngine;
using TMPro;

public class VCRDisplay : MonoBehaviour
{
    public bool _12HoursMode = false;

    public GameObject play, am, pm;
    public TextMeshProUGUI hourText;
    public TextMeshProUGUI hoursText;
    public TextMeshProUGUI minutesText;
    public GameObject colon;

    public GameObject playIcon;

    public GameSystemState systemState;
    public NetworkVideo networkVideo;

    /// <summary>
    /// -1 means nothing shown yet, so the next Update rewrites each field.
    /// </summary>
    private int hours = -1, minutes = -1, seconds = -1;

    void Update()
    {
        if (systemState != null)
        {
            // The play indicator follows the power state; each switch clears the cache so the
            // other mode redraws every field.
            if (systemState.IsOn != play.activeSelf)
            {
                play.SetActive(systemState.IsOn);
                playIcon.SetActive(systemState.IsOn);

                hours = -1;
                minutes = -1;
                seconds = -1;
            }
        }

        if (play.activeSelf)
        {
            if (colon.activeSelf != true)
                colon.SetActive(true);

            if (am.activeSelf != false)
                am.SetActive(false);

            if (pm.activeSelf != false)
                pm.SetActive(false);

            // In playback, hoursText shows minutes and minutesText shows seconds, with hourText
            // holding the leading hour.
            System.TimeSpan time = System.TimeSpan.FromSeconds((double)networkVideo.time);
            if (hours != time.Hours)
            {
                // Keeps one hour digit: 1:02:03 shows "1:" before "02" and "03", and the digit is
                // hidden at zero hours.
                hours = time.Hours % 10;
                hourText.text = hours.ToString("0:");
                hourText.gameObject.SetActive(hours > 0);
            }

            if (minutes != time.Minutes)
            {
                minutes = time.Minutes;
                hoursText.text = minutes.ToString("00");
            }

            if (seconds != time.Seconds)
            {
                seconds = time.Seconds;
                minutesText.text = seconds.ToString("00");
            }
        }
        else // show the TimeManager clock display
        {
            if (hourText.gameObject.activeSelf)
                hourText.gameObject.SetActive(false);

            // The colon is lit during even seconds of the system clock.
            bool displayColon = System.DateTime.Now.Second % 2 == 0;
            if (colon.activeSelf != displayColon)
                colon.SetActive(displayColon);

            if (hours != TimeManager.TimeSpan.Hours)
            {
                hours = TimeManager.TimeSpan.Hours;
                if (_12HoursMode)
                {
                    // Adding the span to DateTime's default value lets "hh" and "tt" give a
                    // 12-hour hour and the AM/PM marker.
                    System.DateTime dateTime = default(System.DateTime) + TimeManager.TimeSpan;
                    hoursText.text = dateTime.ToString("hh");

                    bool isAm = dateTime.ToString("tt").Equals("AM");
                    am.SetActive(isAm);
                    pm.SetActive(!isAm);
                }
                else
                {
                    hoursText.text = hours.ToString("00");
                }
            }

            if (minutes != TimeManager.TimeSpan.Minutes)
            {
                minutes = TimeManager.TimeSpan.Minutes;
                minutesText.text = minutes.ToString("00");
            }
        }
    }
}
