// Stand-in for UnityEngine.Experimental.Rendering.Universal.PixelPerfectCamera (URP 2D).
// Keeps its settings only; it does not snap or resize the camera, as nothing is rendered.
namespace UnityEngine.Experimental.Rendering.Universal
{
    public class PixelPerfectCamera : MonoBehaviour
    {
        [SerializeField] private int m_AssetsPPU = 100;

        /// <summary>The pixels-per-unit the art was made for.</summary>
        public int assetsPPU
        {
            get => m_AssetsPPU;
            set => m_AssetsPPU = value;
        }
    }
}
