using UnityEngine;

namespace DoubleRaschel
{
    public class Environment
    {
        public ProjectType type;
        public int course;                          // 코스 간격.
        public int wpi;
        public float cpc;                         //  1인치당 코스 밀도 
        public float width;                       //  게지 폭. 스토리보드에서 TEXTURE.WIDTH와 같은 명칭.

        /// <summary>
        /// Only the project type comes from the caller; every other field starts at a fixed
        /// default.
        /// </summary>
        public Environment(ProjectType _type)
        {
            type = _type;
            course = 8;
            wpi = 28;
            cpc = 28.0f;
            width = 42.0f;
        }
    }
}
