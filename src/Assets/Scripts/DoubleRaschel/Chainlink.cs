/*
 * Holds an ordered list of courses and returns one by wrapping any integer index into range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
   public class Chainlink
    {
        public int index;
        public int autocalc;
        public List<Course> courseList = new List<Course>();
        public Course GetCourseClamp(int index)
        {
            // With 4 courses, index 5 gives 1, and -1 gives -1 % 4 = -1, then +4 = 3. An empty
            // list throws on the modulo.
            index = index % courseList.Count;
            if (index < 0)
                index += courseList.Count;
            return courseList[index];
        }
    }
}
