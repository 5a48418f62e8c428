/*
 * Describes one yarn's physical and display properties. SLEG reads r, g and b as 0 to 255 channels
 * and subtracts transparency from full opacity. OctopusSet adds extra weight for heads whose yarn
 * material is spandex. Set_YarnMaterial maps only the exact string "SPANDEX" to spandex; any other
 * value, including "None" and null, gives YarnMaterial_None.
 */
using UnityEngine;

namespace DoubleRaschel
{
    public class Yarn
    {
        public float thickness;
        public int filaments;
        public int r;
        public int g;
        public int b;
        public float contraction;
        public float reflection;
        public float transparency;
        public YarnMaterial material;
        public YarnType type;

        public void Set_YarnMaterial(string value)
        {
            switch (value)
            {
                case "None":
                    material = YarnMaterial.YarnMaterial_None;
                    break;
                case "SPANDEX":
                    material = YarnMaterial.YarnMaterial_Spandex;
                    break;
                default:
                    material = YarnMaterial.YarnMaterial_None;
                    break;
            }
        }

        public void Set_YarnType(string value)
        {
            switch (value)
            {
                case "None":
                    type = YarnType.YarnType_None;
                    break;
                default:
                    type = YarnType.YarnType_None;
                    break;
            }
        }
    }
}
