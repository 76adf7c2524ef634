/*
 * Makes a renderer's emission flicker by sampling Perlin noise over time and mapping it into the
 * min to max range, written either as a float property or as a scaled copy of the starting
 * emission colour.
 */
using UnityEngine;

namespace GALVOTIA.Games.AgentSimulator
{
    public class FlickerMaterial : MonoBehaviour
    {
        private Renderer renderer;
        public bool flickerEmission = false;
        public float emissionMin = -10;
        public float emissionMax = 10;
        public float frequency = 1;
        public float phase;
        private Color baseEmissionColor;


        void Start()
        {
            // Reading material gives this renderer its own material instance, so the flicker does
            // not change other objects sharing the asset.
            renderer = GetComponent<Renderer>();
            if (renderer && renderer.material.HasProperty("_EmissionColor"))
            {
                baseEmissionColor = renderer.material.GetColor("_EmissionColor");
            }
        }

        void Update()
        {
            if (renderer && flickerEmission)
            {
                // phase picks the noise row, so objects with different phases flicker out of step;
                // Lerp clamps, so with the defaults noise 0.5 gives intensity 0.
                float perlin = Mathf.PerlinNoise(Time.time * frequency, phase);
                float emissionIntensity = Mathf.Lerp(emissionMin, emissionMax, perlin);
                if (renderer.material.HasProperty("_EmissionIntensity"))
                {
                    renderer.material.SetFloat("_EmissionIntensity", emissionIntensity);
                }
                else if (renderer.material.HasProperty("_EmissionColor"))
                {
                    Color emissionColor = baseEmissionColor;
                    emissionColor *= emissionIntensity;
                    renderer.material.SetColor("_EmissionColor", emissionColor);
                }
                renderer.material.EnableKeyword("_EMISSION");
            }
        }
    }
}
