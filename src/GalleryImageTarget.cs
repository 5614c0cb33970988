/*
 * Fits a loaded texture onto a gallery panel: the longer side is scaled to 3.5 units with the
 * aspect ratio kept, the panel is lowered by half the height it lost, and the texture becomes the
 * material's main texture.
 */
using UnityEngine;

public class GalleryImageTarget : ImageManager.IImageTarget
{
    private const float MAX_IMAGE_DIMENS = 3.5f;
    private const float ELEVATION = 0.5f;

    private GameObject imagePanel;
    private Material target;

    public GalleryImageTarget(GameObject imagePanel, Material material)
    {
        target = material;
        this.imagePanel = imagePanel;
    }

    public void SetTexture(Texture texture)
    {
        var width = texture.width;
        float scaledWidth;
        var height = texture.height;
        float scaledHeight;

        // Square images take the else branch and become 3.5 by 3.5; 1920×1080 gives 3.5 by
        // 1.96875.
        if (width > height)
        {
            scaledWidth = MAX_IMAGE_DIMENS;
            scaledHeight = MAX_IMAGE_DIMENS * height / width;
        }
        else
        {
            scaledWidth = MAX_IMAGE_DIMENS * width/height;
            scaledHeight = MAX_IMAGE_DIMENS;
        }

        imagePanel.transform.localScale = new Vector3(scaledWidth, scaledHeight, 1);
        var oldPosition = imagePanel.transform.localPosition;

        // For 1920×1080, y = 0.5 − (3.5 − 1.96875)/2 = −0.265625, so a centred panel's bottom edge
        // stays at 0.5 − 1.75 whatever its height.
        imagePanel.transform.localPosition = new Vector3(
            oldPosition.x, ELEVATION - (MAX_IMAGE_DIMENS - scaledHeight) * 0.5f , oldPosition.z);

        target.mainTexture = texture;
    }
}
