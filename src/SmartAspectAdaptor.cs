using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// ExecuteAlways makes Update resize in the editor too.
/// </summary>
[RequireComponent(typeof(Image))]
[ExecuteAlways]
public class SmartAspectAdaptor : MonoBehaviour
{
    private Image _image;
    private RectTransform _rectTransform;

    void Awake()
    {
        _image = GetComponent<Image>();
        _rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        // Runs every frame, so manual size edits are overwritten.
        UpdateSize();
    }

    public void UpdateSize()
    {
        if (_image == null || _image.sprite == null) return;

        // 1. Get the Sprite's original ratio
        float spriteWidth = _image.sprite.rect.width;
        float spriteHeight = _image.sprite.rect.height;
        
        // 2. Get the Container's current area
        float containerWidth = _rectTransform.rect.width;
        float containerHeight = _rectTransform.rect.height;

        // 3. Core logic: Determine if scaling is needed
        //    Condition: The image is wider than the container or taller than the container
        bool isLargerThanContainer = (spriteWidth > containerWidth || spriteHeight > containerHeight);

        // Both branches call SetNativeSize; branch A then scales the result down to fit.
        if (isLargerThanContainer)
        {
            // [Branch A: Scale Down to Fit Inside]
            _image.preserveAspect = true;
            // The native size is then scaled down, keeping its ratio, to fit the container's area
            // rather than overflowing it.
            _image.SetNativeSize();
            float fitScale = Mathf.Min(containerWidth / spriteWidth, containerHeight / spriteHeight);
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, spriteWidth * fitScale);
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, spriteHeight * fitScale);
        }
        else
        {
            // [Branch B: Disable Aspect Ratio & Restore Original Ratio]
            // First, set mode to Simple (or ignore Aspect Ratio)
            // This ensures SetNativeSize is calculated based on the sprite's "raw pixels,"
            // rather than being modified by preserveAspect's side effects.
            _image.preserveAspect = false;
            
            // Then force "restore original resolution"
            _image.SetNativeSize();
        }
    }
}
