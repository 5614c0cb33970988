/*
 * Drives a settings panel that opens and closes by easing its local scale toward a goal set by
 * SetActive, starting collapsed at (0, 0.3, 0). On Start it shows the app version, wires a
 * "download only on wifi" checkbox whose state is stored in PlayerPrefs and pushed to
 * DownloadManager, and hooks version clicks so the tenth tap reveals a hidden channel picker. A
 * coroutine wires the picker's three tab buttons one frame later. Each tab click selects that tab,
 * logs analytics and reloads FirebaseManager on the matching channel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;

public class SettingsController : MonoBehaviour
{
    /// <summary>
    /// The offsets are per-frame scale steps recomputed in Update, the goals are the target scale
    /// set by SetActive, and speed is the easing rate.
    /// </summary>
    private float offsetX;
    private float offsetY;
    private float offsetZ;
    private float goalY;
    private float goalX;
    private float goalZ;
    private float speed;
    /// <summary>
    /// Only the tenth click reveals the picker, because the check is for exactly 10, so later
    /// clicks only log analytics.
    /// </summary>
    private int taps = 0;

    /// <summary>
    /// Static, so once the picker is unlocked it stays visible for later instances of this
    /// controller in the same run.
    /// </summary>
    private static bool showChannelSwitching = false;

    private TabButton btnDev;
    private TabButton btnDraft;
    private TabButton btnProd;

    private void Start()
    {
        var versionCanvasTrans = GameObject.Find("VersionCanvas").transform;
        GameObject versionText = versionCanvasTrans.Find("Version").gameObject;

        versionText.GetComponent<TMP_Text>().SetText("v"+Application.version);

        setupWifiCheckbox();

        GameObject channelSwitching = GameObject.Find("ChannelSwitching");
        SetupVersionClicking(versionText, channelSwitching);

        // The goals and speed default to zero, so every offset in Update is 0 and the panel stays
        // at this scale until SetActive is called.
        transform.localScale = new Vector3(0f, 0.3f, 0f);
        StartCoroutine(setupChannelSwitching(channelSwitching.transform));
    }

    public bool GetActive()
    {
        // True only after SetActive(true), since only that branch sets goalX to 1; this reflects
        // the target, not the current scale.
        return goalX == 1f;
    }

    public void SetActive(bool active)
    {
        if(active)
        {
            goalX = 1f;
            goalY = 1f;
            goalZ = 1f;
            // Closing eases at twice the rate of opening.
            speed = 10f;
        }else
        {
            goalX = 0;
            goalY = 0.3f;
            goalZ = 0f;
            speed = 20f;
        }
    }

    private void setupWifiCheckbox()
    {
        Transform checkboxCanvas = GameObject.Find("DownloadOnlyOnWifiCanvas").transform;
        GameObject checkmark = checkboxCanvas.Find("Checkmark").gameObject;
        GameObject checkbox = checkboxCanvas.Find("Checkbox").gameObject;

        checkbox.layer = 5;

        // A missing key reads as 0, so wifi-only starts off; a stored on-state is applied to
        // DownloadManager at startup.
        checkmark.SetActive(PlayerPrefs.GetInt("WifiSetting") != 0);
        if (checkmark.activeSelf)
        {
            DownloadManager.instance.enableDownloadOverWifiOnly();
        }

        EventTrigger trigger = checkbox.AddComponent<EventTrigger>();
        SfxPlayer.setupSounds(checkbox.gameObject);

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) =>
        {
            // Flipping the checkmark comes first, so its new state drives the saved value and the
            // DownloadManager call.
            bool active = !checkmark.activeSelf;
            checkmark.SetActive(active);

            AnalyticsHelper.WifiSettingChanged(active);

            PlayerPrefs.SetInt("WifiSetting", active ? 1 : 0);

            if (checkmark.activeSelf)
            {
                DownloadManager.instance.enableDownloadOverWifiOnly();
            }
            else
            {
                DownloadManager.instance.disableDownloadOverWifiOnly();
            }

        });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((eventData) =>
        {
            // Tints the checkbox while hovered, and the exit handler restores white.
            checkbox.GetComponent<Renderer>().material.SetColor("_Color", Colors.primaryLight);
        });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((eventData) =>
        {
            checkbox.GetComponent<Renderer>().material.SetColor("_Color", Color.white);
        });
        trigger.triggers.Add(entry);
    }

    IEnumerator setupChannelSwitching(Transform tabContainer)
    {
        // Wiring runs one frame after Start. The click entries are added to existing EventTrigger
        // components through GetComponent, so each tab must already carry one.
        yield return null;

        btnDev = tabContainer.Find("DEV").GetComponent<TabButton>();
        btnDraft = tabContainer.Find("DRAFT").GetComponent<TabButton>();
        btnProd = tabContainer.Find("PROD").GetComponent<TabButton>();

        // Selection mirrors the current channel, with DRAFT mapped to the staging channel and PROD
        // to the release channel; if the channel matches none of them, no tab is selected.
        btnDev.setSelected(FirebaseManager.channel == FirebaseManager.CHANNEL_DEV);
        btnDraft.setSelected(FirebaseManager.channel == FirebaseManager.CHANNEL_STAGING);
        btnProd.setSelected(FirebaseManager.channel == FirebaseManager.CHANNEL_RELEASE);


        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.ChannelSelected(AnalyticsHelper.CHANNEL_DEV);
            btnDev.setSelected(true);
            btnDraft.setSelected(false);
            btnProd.setSelected(false);
            FirebaseManager.Reload(FirebaseManager.CHANNEL_DEV);
        });
        btnDev.GetComponent<EventTrigger>().triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.ChannelSelected(AnalyticsHelper.CHANNEL_DRAFT);
            btnDev.setSelected(false);
            btnDraft.setSelected(true);
            btnProd.setSelected(false);
            FirebaseManager.Reload(FirebaseManager.CHANNEL_STAGING);
        });
        btnDraft.GetComponent<EventTrigger>().triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.ChannelSelected(AnalyticsHelper.CHANNEL_PUBLISH);
            btnDev.setSelected(false);
            btnDraft.setSelected(false);
            btnProd.setSelected(true);
            FirebaseManager.Reload(FirebaseManager.CHANNEL_RELEASE);
        });
        btnProd.GetComponent<EventTrigger>().triggers.Add(entry);

        // The tabs are wired before this line, so a picker that is hidden here still works once
        // the tenth version tap shows it.
        tabContainer.gameObject.SetActive(showChannelSwitching);
    }

    void SetupVersionClicking(GameObject obj, GameObject tabContainer)
    {
        EventTrigger trigger = obj.AddComponent<EventTrigger>();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((eventData) =>
        {
            AnalyticsHelper.VersionClicked();

            taps++;
            if (taps == 10)
            {
                AnalyticsHelper.ChannelSwitchingActivated();
                showChannelSwitching = true;
                tabContainer.SetActive(true);
            }
        });

        trigger.triggers.Add(entry);
    }

    void Update()
    {
        // Each frame covers the fraction deltaTime × speed of the remaining gap. For example,
        // opening from x = 0 at speed 10 with a 0.016 s frame moves 0.16, reaching x = 0.16, and
        // the next step is 0.84 × 0.16 ≈ 0.134, so the scale approaches the goal without landing
        // on it exactly.
        offsetX = (goalX - transform.localScale.x) * Time.deltaTime * speed;
        offsetY = (goalY - transform.localScale.y) * Time.deltaTime * speed;
        offsetZ = (goalZ - transform.localScale.z) * Time.deltaTime * speed;

        transform.localScale = new Vector3(transform.localScale.x + offsetX, transform.localScale.y + offsetY, transform.localScale.z + offsetZ);
    }
}
