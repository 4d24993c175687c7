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

        // Both branches call SetNativeSize; they differ only in preserveAspect.
        if (isLargerThanContainer)
        {
            // [Branch A: Scale Down to Fit Inside]
            _image.preserveAspect = true;
            // With preserveAspect on, the sprite draws letterboxed at its native size rather than
            // stretched.
            _image.SetNativeSize();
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
