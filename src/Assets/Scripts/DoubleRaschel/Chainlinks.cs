/*
 * Groups all chainlinks with shared course and chainlink counts, both starting at zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
    public class Chainlinks
    {
        public List<Chainlink> list_Chainlink = new List<Chainlink>();
        public int courseCount = 0;
        public int chainlinkCount = 0;
    }
}
