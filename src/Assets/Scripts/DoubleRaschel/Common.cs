/*
 * Shared settings. The const values are fixed at compile time, while the static ones can change at
 * run time and affect every reader, such as the thickness scale that HEAD and LEG meshes use.
 */
using UnityEngine;

namespace DoubleRaschel
{
    static public class Common
    {

        public const int DOT_PER_CM = 41;
        public const int COUNT_SHEARING = 25;
        public const float TRANSPARENT_CORRECTION_FACTOR = 0.1f;
        public static int COUNT_REPEAT_X = 1;
        public static int COUNT_REPEAT_Y = 1;
        public static int PILE_HEIGHT = 10;
        public static float PILE_CORRECTION_FACTOR = 20f;
        public static bool IS_ONE_LOOP = false;
        public static float CORRECTION_FACTOR = 0.001f;
    }
}
