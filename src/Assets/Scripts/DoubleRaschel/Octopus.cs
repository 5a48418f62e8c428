/*
 * OctopusData records a layer with current and next key coordinates. Octopus groups the legs,
 * heads and other parts at one position. Its Render_* methods take a part, search the matching
 * list by reference, and pass the geometry to that part's own mesh builder. A part that is not in
 * the list is ignored, and one listed twice is built twice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
    public class OctopusData
    {
        public int Layer;
        public int curKeyX;
        public int curKeyY;
        public int nextKeyX;
        public int nextKeyY;
    }
    public class Octopus : MonoBehaviour
    {
        public List<OctopusData> datas = new List<OctopusData>();
        public List<LEG> ListOfLeg = new List<LEG>();
        public List<MLEG> ListOfMLeg = new List<MLEG>();
        public List<SLEG> ListOfSLeg = new List<SLEG>();
        public List<HEAD> ListOfHead = new List<HEAD>();
        public float posX;
        public float posY;
        public bool used = false;
        public bool hasHead = false;

        public float head_wideness;

        public float plusX;
        public float plusY;
        public int tension;

        /// <summary>
        /// When set, Render_Head skips heads on layer 0, leaving their mesh filters as they were.
        /// </summary>
        public bool bRaised = false;

        /// <summary>
        /// Only heads already in ListOfHead are drawn, each through HEAD.Render, which appends to
        /// that head's stored control points.
        /// </summary>
        public void Render_Head(HEAD head, List<LINE3D> high, List<LINE3D> leftmid, List<LINE3D> rightmid, List<LINE3D> leftlow, List<LINE3D> rightlow, float head_stack)
        {
            for (int i = 0; i < ListOfHead.Count; ++i)
            {
                if (head == ListOfHead[i])
                {
                    if (bRaised && head.Layer == 0)
                        continue;

                    ListOfHead[i].Render(high, leftmid, rightmid, leftlow, rightlow, head_stack);
                }
            }
        }

        /// <summary>
        /// Rebuilds the mesh and colour through LEG.Initialize for every list position that holds
        /// this same object.
        /// </summary>
        public void Render_Leg(LEG leg, List<LINE3D> lines, float layer,BarFace barFace)
        {           
            for (int i = 0; i < ListOfLeg.Count; ++i)
            {
                if (leg == ListOfLeg[i])
                {
                    ListOfLeg[i].Initialize(lines, layer,barFace);
                }
            }
        }

        /// <summary>
        /// Same reference search as Render_Leg, over the SLEG list.
        /// </summary>
        public void Render_SLeg(SLEG Sleg, List<LINE3D> lines, float layer, BarFace barFace)
        {
            for (int i = 0; i < ListOfSLeg.Count; ++i)
            {
                if (Sleg == ListOfSLeg[i])
                {
                    ListOfSLeg[i].Initialize(lines, layer, barFace);
                }
            }
        }
        
    }
}
