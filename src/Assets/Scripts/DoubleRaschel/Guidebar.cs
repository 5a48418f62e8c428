/*
 * Keeps guide bars split by face (front, pile, back) and builds from them two draw-order lists,
 * one per side. OrderingBar fills those lists: pile bars are spread alternately across both sides,
 * ahead of each side's own bars. GetDrawEntries and GetDrawEntry read the lists, and Clear empties
 * them so ordering can run again. The draw lists start empty, so nothing can be read from them
 * until OrderingBar has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
    public class Guidebar
    {
        public List<Bar> frontbarList;
        public List<Bar> pilebarList;
        public List<Bar> backbarList;
        public int needle_front;
        public int needle_back;
        public int needle_pile;
        public int complete_needle_front;
        public int complete_needle_pile;
        public int complete_needle_back;
        List<Bar> listDrawEntry_Front = new List<Bar>();
        List<Bar> listDrawEntry_Back = new List<Bar>();

        public Guidebar()
        {
            frontbarList = new List<Bar>();
            pilebarList = new List<Bar>();
            backbarList = new List<Bar>();
        }

        /// <summary>
        /// face에 해당하는 bar 리스트를 반환한다. 
        /// </summary>
        /// <param name="barFace"></param>
        /// <returns></returns>
        public List<Bar> GetBarList(BarFace barFace)
        {
            switch (barFace)
            {
                case BarFace.FaceFront:
                    return frontbarList;
                case BarFace.FaceBack:
                    return backbarList;
                case BarFace.FacePile:
                    return pilebarList;
                // Any value other than the three faces falls back to the front list.
                default:
                    return frontbarList;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when index is negative or not below the count. Before
        /// OrderingBar has run, every index gives null.
        /// </summary>
        public Bar GetDrawEntry(BarFace face, int index)
        {
            List<Bar> barList = GetDrawEntries(face);
            // index out of range 방지.
            int nCount = barList.Count;
            if (index < 0 || !(index < nCount)) // out of range. returns null;
                return null;
            return barList[index];
        }

        /// <summary>
        /// Only front and back have draw lists, so FacePile and any other value return the front
        /// list.
        /// </summary>
        public List<Bar> GetDrawEntries(BarFace face)
        {
            switch (face)
            {
                case BarFace.FaceFront:
                    return listDrawEntry_Front;
                case BarFace.FaceBack:
                    return listDrawEntry_Back;
            }
            return listDrawEntry_Front;
        }

        //Pile, Front, Back의 Bar의 순서를 정함.
        public void OrderingBar()
        {
            int PileCount = pilebarList.Count;
            int FrontCount = frontbarList.Count;
            int BackCount = backbarList.Count;

            // Pile bars alternate: even positions go to the front list and odd positions to the
            // back. With 3 pile bars and 2 front bars, the front list is pile0, front0, front1 and
            // the back list starts with pile1. Integer halving means a trailing odd pile bar joins
            // neither list.
            for (int i = 0; i < PileCount / 2; i++)
            {
                listDrawEntry_Front.Add(pilebarList[i * 2]);
                listDrawEntry_Back.Add(pilebarList[i * 2 + 1]);
            }
            for (int i = 0; i < FrontCount; i++)
                listDrawEntry_Front.Add(frontbarList[i]);

            for (int i = 0; i < BackCount; i++)
                listDrawEntry_Back.Add(backbarList[i]);
        }

        /// <summary>
        /// Only the draw lists are emptied; the face bar lists are kept. OrderingBar appends
        /// without clearing, so running it twice without this call repeats every entry.
        /// </summary>
        public void Clear()
        {
            listDrawEntry_Front.Clear();
            listDrawEntry_Back.Clear();
        }
    }
}
