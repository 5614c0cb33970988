/*
 * Shared palette of yellow and gray shades. Color32 channels of 0-255 convert to floats of 0-1, so
 * 216 becomes about 0.847.
 */
using UnityEngine;

public struct Colors {
    // yellow
    public static readonly Color primary = new Color32(216, 158, 17, 255);
    public static readonly Color primaryLight = new Color32(255, 207, 76, 255);
    public static readonly Color primaryDark = new Color32(162, 112, 00, 255);

    // gray
    public static readonly Color secondary = new Color32(153, 153, 153, 255);
    public static readonly Color secondaryLight = new Color32(202, 202, 202, 255);
    public static readonly Color secondaryDark = new Color32(107, 107, 107, 255);
}
