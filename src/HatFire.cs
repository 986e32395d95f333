using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>
    /// Sahnedeki sprite shader'ını taşır: "Yesilcam/Sprite" bulunamazsa SpecialFxVisual ve SuperDarken
    /// bunu kullanır.
    /// </summary>
    public class HatFire : MonoBehaviour
    {
        public Shader spriteShader;
    }
}
