/*
 * Plain record pairing a yarn with link, leg state and ratio.
 */
using UnityEngine;

namespace DoubleRaschel
{
    public class MLEG
    {
        public Yarn yarn;
        public POINT link;
        public LEG_STATE ls;
        public int ratio;
    }
}
