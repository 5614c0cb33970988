/*
 * Sends app usage events to Unity Analytics through static methods, so callers need no instance of
 * the component. ScreenView uses the library's standard screen-visit event, and every other method
 * sends a named custom event. Methods that carry parameters share one static dictionary. Each one
 * clears it, writes its own keys and passes it to Analytics.CustomEvent in the same call, so keys
 * from an earlier event are never sent with a later one. The string constants give callers fixed
 * parameter values; Autoplay, for example, passes CONTENT_TYPE_VIDEO to ContentSelected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsHelper : MonoBehaviour
{
    /// <summary>
    /// CONTENT_TYPE_VIDEO and SCREEN_VIDEO hold the same text, so the sent value alone does not
    /// tell a content type from a screen.
    /// </summary>
    public const string CONTENT_TYPE_IMAGE = "image";
    public const string CONTENT_TYPE_GALLERY = "gallery";
    public const string CONTENT_TYPE_VIDEO = "video";

    public const string SCREEN_MAIN_MENU = "main_menu";
    public const string SCREEN_STORY = "story";
    public const string SCREEN_VIDEO = "video";
    public const string SCREEN_GALLERY = "gallery";

    public const string CHANNEL_DEV = "dev";
    public const string CHANNEL_DRAFT = "draft";
    public const string CHANNEL_PUBLISH = "publish";

    public const string TAB_STORIES = "stories";
    public const string TAB_DOWNLOADS = "downloads";

    /// <summary>
    /// Scratch parameter map reused by every event that has parameters. Nothing resets it except
    /// the Clear at the top of each method, so any new method that sends it must clear it first or
    /// it will carry the previous event's keys.
    /// </summary>
    static Dictionary<string, object> dict = new Dictionary<string, object>();

    /// <summary>
    /// Uses the standard ScreenVisit event instead of CustomEvent, so screens show up under the
    /// library's built-in screen-visit event with the given name.
    /// </summary>
    static public void ScreenView(string screen)
    {
        AnalyticsEvent.ScreenVisit(screen);
    }

    static public void ContentSelected(string type, string id, string title, string storyId, string storyTitle)
    {
        dict.Clear();
        dict["content_id"] = id;
        dict["content_title"] = title;
        dict["story_id"] = storyId;
        dict["story_title"] = storyTitle;
        // The AnalyticsResult returned here is dropped, so a rejected or disabled send is not
        // visible to the caller.
        Analytics.CustomEvent("ContentSelected", dict);
    }

    static public void NextClicked(string currentContentId, string storyId, string nextContentId)
    {
        dict.Clear();
        dict["content_id"] = currentContentId;
        dict["story_id"] = storyId;
        dict["next_content_id"] = nextContentId;
        Analytics.CustomEvent("NextClicked", dict);
    }

    static public void StorySelected(string storyId)
    {
        dict.Clear();
        dict["story_id"] = storyId;
        Analytics.CustomEvent("StorySelected", dict);
    }

    static public void NoInternet(string action)
    {
        dict.Clear();
        dict["action"] = action;
        Analytics.CustomEvent("NoInternet", dict);
    }

    static public void ChannelSwitchingActivated()
    {
        // Events without parameters use the overload that takes no dictionary and leave the shared
        // one untouched.
        Analytics.CustomEvent("ChannelSwitchingActivated");
    }

    static public void ChannelSelected(string channel)
    {
        dict.Clear();
        dict["channel"] = channel;
        Analytics.CustomEvent("ChannelSelected", dict);
    }

    /// <summary>
    /// Sends the same four keys as DownloadClicked, so the two events differ only by their event
    /// name.
    /// </summary>
    static public void DownloadStarted(string contentId, string contentTitle, string storyId, string storyTitle)
    {
        dict.Clear();
        dict["content_id"] = contentId;
        dict["content_title"] = contentTitle;
        dict["story_id"] = storyId;
        dict["story_title"] = storyTitle;
        Analytics.CustomEvent("DownloadStarted", dict);
    }

    static public void DownloadQueued(string contentId)
    {
        dict.Clear();
        dict["content_id"] = contentId;
        Analytics.CustomEvent("DownloadQueued", dict);
    }

    static public void DownloadCancelled(string contentId)
    {
        dict.Clear();
        dict["content_id"] = contentId;
        Analytics.CustomEvent("DownloadCancelled", dict);
    }

    static public void DownloadCompleted(string contentId)
    {
        dict.Clear();
        dict["content_id"] = contentId;
        Analytics.CustomEvent("DownloadCompleted", dict);
    }

    static public void DownloadClicked(string contentId, string contentTitle, string storyId, string storyTitle)
    {
        dict.Clear();
        dict["content_id"] = contentId;
        dict["content_title"] = contentTitle;
        dict["story_id"] = storyId;
        dict["story_title"] = storyTitle;
        Analytics.CustomEvent("DownloadClicked", dict);
    }

    static public void DeleteContent(string contentId)
    {
        dict.Clear();
        dict["content_id"] = contentId;
        Analytics.CustomEvent("DeleteContent", dict);
    }

    static public void DeleteContentSuccess(string contentId, string contentTitle)
    {
        dict.Clear();
        dict["content_id"] = contentId;
        dict["content_title"] = contentTitle;
        Analytics.CustomEvent("DeleteContentSuccess", dict);
    }

    static public void RetryConnectionClicked()
    {
        Analytics.CustomEvent("RetryConnectionClicked");
    }

    static public void VersionClicked()
    {
        Analytics.CustomEvent("VersionClicked");
    }

    /// <summary>
    /// item_clicked is whatever text the caller passes, recorded next to the id and title of the
    /// content being shown.
    /// </summary>
    static public void GalleryNavigation(string itemClicked, string contentId, string contentTitle)
    {
        dict.Clear();
        dict["item_clicked"] = itemClicked;
        dict["content_id"] = contentId;
        dict["content_title"] = contentTitle;
        Analytics.CustomEvent("GalleryNavigation", dict);
    }

    static public void BackClicked(string screen)
    {
        dict.Clear();
        dict["screen"] = screen;
        Analytics.CustomEvent("BackClicked", dict);
    }

    static public void WifiSettingChanged(bool state)
    {
        dict.Clear();
        // The bool is boxed into the object map, so bool, float and string values all travel in
        // the same dictionary.
        dict["state"] = state;
        Analytics.CustomEvent("WifiSettingChanged", dict);
    }

    static public void MenuTabClicked(string tab)
    {
        dict.Clear();
        dict["tab"] = tab;
        Analytics.CustomEvent("MenuTabClicked", dict);
    }

    /// <summary>
    /// When called from Autoplay.OpenVideo, format is the display format string of the chosen
    /// representation.
    /// </summary>
    static public void VideoView(string contentId, string contentTitle, string format)
    {
        dict.Clear();
        dict["format"] = format;
        dict["content_id"] = contentId;
        dict["content_title"] = contentTitle;
        Analytics.CustomEvent("VideoView", dict);
    }

    static public void VideoPauseClicked()
    {
        Analytics.CustomEvent("VideoPauseClicked");
    }

    static public void VideoPlayClicked()
    {
        Analytics.CustomEvent("VideoPlayClicked");
    }

    static public void PlaybackControlsVisibility(bool show)
    {
        dict.Clear();
        dict["show"] = show;
        Analytics.CustomEvent("PlaybackControlsVisibility", dict);
    }

    /// <summary>
    /// Positions are sent as given, with no conversion. Unlike the other events' snake_case keys,
    /// these two are camelCase, so reports must query fromSeconds and toSeconds exactly.
    /// </summary>
    static public void VideoSeek(float fromInSeconds, float toInSeconds, string contentId)
    {
        dict.Clear();
        dict["fromSeconds"] = fromInSeconds;
        dict["toSeconds"] = toInSeconds;
        dict["content_id"] = contentId;
        Analytics.CustomEvent("VideoSeek", dict);
    }

    static public void VideoBuffering(string contentId)
    {
        dict.Clear();
        dict["content_id"] = contentId;
        Analytics.CustomEvent("VideoBuffering", dict);
    }

    static public void VideoStreamQualityChanged(string quality, string contentId, string contentTitle)
    {
        dict.Clear();
        dict["quality"] = quality;
        dict["content_id"] = contentId;
        dict["content_title"] = contentTitle;
        Analytics.CustomEvent("VideoStreamQualityChanged", dict);
    }

    /// <summary>
    /// percent is passed through as given, with no rounding or clamping here.
    /// </summary>
    static public void VideoFurthestWatched(float percent, string contentId)
    {
        dict.Clear();
        dict["percent"] = percent;
        dict["content_id"] = contentId;
        Analytics.CustomEvent("VideoFurthestWatched", dict);
    }
}
