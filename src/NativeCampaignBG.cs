/*
 * Shows a native campaign at the "homeScreen" location and enables or disables this object's
 * background image, raw image and button to match the result. Each enable hides the visuals and
 * starts a fresh attempt, and a PSDK-ready event starts another. Until the first success in a run,
 * attempts repeat every 0.2 seconds; after that, each start tries once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TabTale.Plugins.PSDK;

public class NativeCampaignBG : MonoBehaviour
{
	public UnityEngine.UI.Image bgRt;

    private RawImage _rawImage;
    private Button _button;
    private int showAttempts = 0;
    /// <summary>
    /// Static, so one success turns off retrying for every instance and later enables.
    /// </summary>
    private static bool _firstPlay = true;

    private void OnEnable()
    {
        _rawImage = GetComponent<RawImage>();
        _button = GetComponent<Button>();

        Hide();
        Show();

        PsdkEventSystem.Instance.onPsdkReady += OnPsdkReady;
    }

    private void OnDisable()
    {
        PsdkEventSystem.Instance.onPsdkReady -= OnPsdkReady;
        Hide();
    }

    IEnumerator ShowVideoCampaignCoro()
    {
        yield return new WaitForSeconds(0.2f);
        if (_firstPlay)
        {
            // Counter runs 0 to 19, giving at most 20 attempts, about 4 seconds.
            if (showAttempts < 20)
            {
                if (!ShowLocation())
                {
                    showAttempts = showAttempts + 1;
                    StartCoroutine(ShowVideoCampaignCoro());
                }
                else
                {
                    _firstPlay = false;
                }
            }
        }
        else
        {
            if (!ShowLocation())
                Debug.Log("NativeCampaignBG::ShowVideoCampaignCoro: since video was played before, attempted to show only once and failed. Will only attempt again when scene is returned to.");
        }
    }

    bool ShowLocation()
    {
        bool shown = false;
        if (PSDKMgr.Instance != null && PSDKMgr.Instance.GetNativeCampaign() != null)
        {
            shown = PSDKMgr.Instance.GetNativeCampaign().Show("homeScreen");
        }

        if (shown)
        {
            Reveal();
        }
        else
        {
            Hide();
        }

        return shown;
    }

    void Reveal()
    {
		if (bgRt != null)
        	bgRt.enabled = true;
        if (_rawImage != null)
            _rawImage.enabled = true;
        if (_button != null)
            _button.enabled = true;
    }

    void Hide()
    {
        if (bgRt != null)
            bgRt.enabled = false;
        if (_rawImage != null)
            _rawImage.enabled = false;
        if (_button != null)
            _button.enabled = false;
    }

    void Show()
    {
        // Resetting here gives each start its own full set of retries.
        showAttempts = 0;
        StartCoroutine(ShowVideoCampaignCoro());
    }

    void OnPsdkReady()
    {
        Show();
    }
}
