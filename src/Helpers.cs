/*
 * Static helpers that lay panels out on an arc about the parent's origin, plus a file cache and
 * two platform queries. arrangePanels puts content panels into one or two rows, and
 * arrangeStoryPanels places story panels by their order field. Both rotate each panel about Y by a
 * step from computeAngle so that neighbours sit side by side at a common distance. Every layout
 * call builds a fresh UIParms, so the field defaults are the values used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Helpers : MonoBehaviour
{
    [Serializable]
    public class UIParms
    {
        public float distance = 4.5f;
        public float panel_x_padding = 0.075f;
        public float panel_scale = 1.1f;
        public float panel_scale_small = 1.0f;
        public float panel_y = -0.1f;
        public float story_panel_y = -0.15f;
        public float panel_y_padding = 0.075f;
    }

    /// <summary>
    /// Step between story panels in degrees, kept in a static field by arrangeStoryPanels so that
    /// other code can read it.
    /// </summary>
    public static float angleBetweenPanels;
    public static string viewingTab = "STORIES";
    public static string delayedDeleteContentId;

    public static void arrangePanels(List<GameObject> panels)
    {
        Helpers.UIParms UIParms = new Helpers.UIParms();
        if (panels.Count <= 3)
        {
            //One row
            arrangeRow(panels, computeAngle(1.25f, UIParms.panel_scale, UIParms.distance, UIParms.panel_x_padding),
                UIParms.panel_scale, UIParms.panel_y, UIParms.distance);
        }
        else
        {
            // Rounds up, so the first row takes the extra panel: 5 panels give rows of 3 and 2.
            int nPanelsInRow = (panels.Count % 2 == 0) ? panels.Count/2 : (panels.Count + 1)/2;

            List<GameObject> firstRow = new List<GameObject>();
            List<GameObject> secondRow = new List<GameObject>();

            for (int i = 0; i < nPanelsInRow; i++)
            {
                firstRow.Add(panels[i]);
            }
            for (int i = nPanelsInRow; i < panels.Count; i++)
            {
                secondRow.Add(panels[i]);
            }

            // With the defaults this is 0.0375 + 0.3125 = 0.35, which puts the rows at y 0.25 and
            // −0.45 around panel_y.
            float yOffset = UIParms.panel_y_padding * 0.5f + UIParms.panel_scale_small * 0.3125f;
            print("yOffset=" + yOffset);
            arrangeRow(firstRow, computeAngle(1.25f, UIParms.panel_scale_small, UIParms.distance, UIParms.panel_x_padding),
                UIParms.panel_scale_small, UIParms.panel_y + yOffset, UIParms.distance);
            arrangeRow(secondRow, computeAngle(1.25f, UIParms.panel_scale_small, UIParms.distance, UIParms.panel_x_padding),
                UIParms.panel_scale_small, UIParms.panel_y - yOffset, UIParms.distance);
        }
    }

    public static void arrangeStoryPanels(List<GameObject> panels)
    {
        UIParms UIParms = new UIParms();
        float angle;
        int orderCount = panels.Count;
        angleBetweenPanels = computeAngle(0.7333f, UIParms.panel_scale,
            UIParms.distance, UIParms.panel_x_padding);

        if (orderCount % 2 == 0)
        {
            angle = -angleBetweenPanels / 2 - angleBetweenPanels * ((orderCount - 2) / 2);
        }
        else
        {
            angle = -angleBetweenPanels * ((orderCount - 1) / 2);
        }

        // Slot i takes the panel whose order equals i. The angle advances only when a panel is
        // placed, so a missing order leaves no gap. When two panels share an order, only the first
        // one found is placed.
        for (int i = 0; i < panels.Count; i++)
        {
            GameObject panel = null;
            foreach (var i_panel in panels)
            {
                if (i_panel.GetComponentInChildren<StoryPanelController>().order == i)
                {
                    panel = i_panel;
                    break;
                }
            }
            if (panel == null)
            {
                continue;
            }

            try
            {
                // Panels without a ContentPanelController throw here; their children are then
                // moved out to the distance directly.
                panel.GetComponent<ContentPanelController>().distance = UIParms.distance;
            }
            catch (Exception)
            {
                foreach (Transform child in panel.transform)
                {
                    child.localPosition = new Vector3(0, 0, UIParms.distance);
                }
            }

            panel.transform.localEulerAngles = new Vector3(0, angle, 0);
            panel.transform.localPosition = new Vector3(0, UIParms.story_panel_y, 0);
            panel.transform.localScale = new Vector3(UIParms.panel_scale, UIParms.panel_scale, 1);
            angle += angleBetweenPanels;
        }
    }

    private static float computeAngle(float panelWidth, float panelScale, float distance, float padding)
    {
        // Half the scaled width; the result is the angle the whole panel spans at that distance
        // plus the angle of the padding.
        float width = panelScale * panelWidth * 0.5f;

        // With width 1.25, scale 1.1, distance 4.5 and padding 0.075: 2*atan(0.6875/4.5) +
        // atan(0.075/4.5) ≈ 0.320 rad ≈ 18.3°.
        return Mathf.Rad2Deg * (2 * Mathf.Atan(width / distance) + Mathf.Atan(padding / distance));
    }

    private static void arrangeRow(List<GameObject> panels, float angleBetweenPanels, float panelScale,
        float panelY, float panelDistance)
    {
        float angle;
        int orderCount = panels.Count;

        // Centres the fan on 0: four panels at step a sit at −1.5a, −0.5a, 0.5a and 1.5a, and
        // three sit at −a, 0 and a.
        if (orderCount % 2 == 0)
        {
            angle = -angleBetweenPanels / 2 - angleBetweenPanels * ((orderCount - 2) / 2);
        }
        else
        {
            angle = -angleBetweenPanels * ((orderCount - 1) / 2);
        }

        foreach (GameObject panel in panels)
        {
            try
            {
                panel.GetComponent<ContentPanelController>().distance = panelDistance;
            }
            catch (Exception)
            {
                foreach (Transform child in panel.transform)
                {
                    child.localPosition = new Vector3(0, 0, panelDistance);
                }
            }

            // Rotating the parent while its children sit at local z = distance puts each panel on
            // a circle of that radius.
            panel.transform.localEulerAngles = new Vector3(0, angle, 0);
            panel.transform.localPosition = new Vector3(0, panelY, 0);
            panel.transform.localScale = new Vector3(panelScale, panelScale, 1);
            angle += angleBetweenPanels;
        }
    }

    //Image caching
    public static void saveToCache(string filename, Texture2D texture)
    {
        DirectoryInfo cacheDir = new DirectoryInfo(Application.persistentDataPath + "/cache");
        if (!cacheDir.Exists)
        {
            cacheDir.Create();
        }

        // Writes the texture re-encoded as PNG, overwriting any file of the same name.
        File.WriteAllBytes(cacheDir.FullName + "/" + filename, texture.EncodeToPNG());
    }

    public static string checkCache(string filename)
    {
        DirectoryInfo cacheDir = new DirectoryInfo(Application.persistentDataPath + "/cache");
        if (!cacheDir.Exists)
        {
            cacheDir.Create();
        }
        // Exact, case-sensitive name match over every file in the folder; returns null when none
        // matches.
        FileInfo[] info = cacheDir.GetFiles();

        foreach (FileInfo file in info)
        {
            if (file.Name == filename)
            {
                return file.FullName;
            }
        }

        return null;
    }

    public static bool hasInternet()
    {
        // Reports only whether a network route is available, not whether a request will succeed.
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public static int GetSDKLevel()
    {
        // Takes the fifth space-separated token of the OS string and the piece after its first
        // hyphen; for example, "Android OS 8.0.0 / API-26 (…)" gives 26.
        return int.Parse(SystemInfo.operatingSystem.Split(' ')[4].Split('-')[1]);
    }
}
