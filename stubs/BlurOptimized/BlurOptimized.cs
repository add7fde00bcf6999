// Part of the engine stand-in: the blur image effect. Nothing is rendered; it keeps its blur size.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
        public float blurSize;
    }
}
