/*
 * Keeps one global, static treatment side shared by all callers; it starts as NONE.
 */
using UnityEngine;

namespace DoubleRaschel
{
    public static class TREATMENT
    {
        public enum TREATEMENT_SIDE
        {
            NONE,
            FRONT,
            BACK
        }

        public static TREATEMENT_SIDE sideState = TREATEMENT_SIDE.NONE;
    }
}
