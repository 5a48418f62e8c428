/*
 * Holds texture and display settings; the constructor sets width 54, CPC 20, zoom 4 and no fuzz.
 */
using UnityEngine;

namespace DoubleRaschel
{
    public class SimulationInfo
    {
        public float fTexWidth;         // TEXTURE.WIDTH
        public float fTexCPC;           // TEXTURE.CPC
        public float fTexZoom;          // FLAT.ZOOM
        public int nFuzz;               // 보풀.

        public SimulationInfo()
        {
            fTexWidth = 54.0f;
            fTexCPC = 20.0f;
            fTexZoom = 4.0f;
            nFuzz = 0;
        }
    }
}
