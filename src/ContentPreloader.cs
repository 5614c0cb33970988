/*
 * Collects the thumbnails of every live collection and of its video, image and gallery items, then
 * waits for ImageManager to load them. A HashSet drops repeated thumbnail values, so the logged
 * count is of distinct values, and items of other types add nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ContentPreloader : MonoBehaviour {

    public IEnumerator PreloadContent(Firebase.ContentList contentList)
    {
        HashSet<string> images = new HashSet<string>();
        foreach (Firebase.LiveCollection lc in contentList.live_collections)
        {
            Firebase.Collection playlist = FirebaseManager.instance.getCollection(lc.id);
            // The collection's own thumbnail is added as well as those of its items.
            images.Add(playlist.getThumbnail());

            foreach (Firebase.Content content in playlist.content)
            {
                switch (content.type)
                {
                    case Strings.VIDEO:
                        Firebase.Video video = FirebaseManager.instance.getVideo(content.id);
                        images.Add(video.getThumbnail());
                        break;
                    case Strings.IMAGE:
                        Firebase.Image image = FirebaseManager.instance.getImage(content.id);
                        images.Add(image.getThumbnail());
                        break;
                    case Strings.GALLERY:
                        Firebase.Gallery gallery = FirebaseManager.instance.getGallery(content.id);
                        images.Add(gallery.getThumbnail());
                        break;
                    default:
                        break;
                }

                
            }
        }

        // Yielding on the nested coroutine makes this coroutine finish only after loadImages
        // finishes, so callers can yield on it.
        yield return StartCoroutine(ImageManager.instance.loadImages(images));
        print("preload commplete. Loaded " + images.Count + " images");
    }
}
