/*
 * Holds yarns in a list that starts empty for each new instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
    public class Yarns
    {
        public List<Yarn> yarnList = new List<Yarn>();
    }
}
