/*
 * Holds one guide bar's settings and its threading entries. Guidebar keeps these objects in
 * separate lists by face.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Guidebar 클래스에서 사용하는 Bar 클래스.
/// </summary>
namespace DoubleRaschel
{
    public class Bar
    {
        public int index;
        public BarFace face;
        public int xStart;
        public int chainlink;
        public int count;
        public List<Threading> threadingList = new List<Threading>();

        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including null, leaves face
        /// unchanged, which is the enum default if it was never set.
        /// </summary>
        public void SetBarFace(string value)
        {
            switch (value)
            {
                case "front":
                    face = BarFace.FaceFront;
                    break;
                case "pile":
                    face = BarFace.FacePile;
                    break;
                case "back":
                    face = BarFace.FaceBack;
                    break;
            }
        }
    }
}
