/*
 * Keeps a wrapping nWidth by nHeight grid of Octopus instances and computes relaxed positions for
 * them. The grid is stored row-major, and every coordinate lookup wraps both axes, so the grid
 * behaves like a torus. FindRealPosX/Y turn a wrapped cell back into an unwrapped position by
 * adding whole grid periods. FindMidPoint_X and FindMidPoint_Y use those positions to gather
 * weighted offsets from a cell's legs, mlegs and vertical neighbours. Each solves a cubic for a
 * balance point and returns a position moved 80% of the way toward it. Initialize must run before
 * any lookup, since the wrap arithmetic divides by the grid size.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DoubleRaschel
{
    public class OctopusSet : MonoBehaviour
    {
        /// <summary>
        /// Cloned once per grid cell by Initialize.
        /// </summary>
        [Header("[Prefab]")]
        [SerializeField]
        private Octopus octopusPrefab;

        public BarFace barFace;

        /// <summary>
        /// Row-major: cell (x, y) sits at index y * nWidth + x, and the list holds nWidth * nHeight
        /// entries after Initialize.
        /// </summary>
        public List<Octopus> octopusList = new List<Octopus>();
        public int nWidth;
        public int nHeight;

        public int m_nBarMax;
        public int m_nHeadCount = 0;
        public int m_nLegCount = 0;
        public int m_nSLegCount = 0;
        public int m_nMLegCount = 0;
        /// <summary>
        /// Spacing between adjacent cells in render units. Offsets are divided by it to normalise
        /// them, and nWidth times it is one full wrap period in FindRealPosX.
        /// </summary>
        private float m_nRenderDist_X;
        private float m_nRenderDist_Y;

        /// <summary>
        /// Appends one clone per cell, placed at the origin under this transform. GetOctopus
        /// indexing assumes the list began empty, so call Clear before initialising again.
        /// </summary>
        public void Initialize(Project project, int nWidth, int nHeight, int barCount, float nRealDistX, float nRealDistY)
        {
            this.nWidth = nWidth;
            this.nHeight = nHeight;

            m_nBarMax = barCount;
            m_nRenderDist_X = nRealDistX;
            m_nRenderDist_Y = nRealDistY;

            for (int i = 0; i < nHeight * nWidth; i++)
            {
                Octopus octo = Instantiate(octopusPrefab);
                octo.transform.position = Vector3.zero;
                octo.name = "Octopus_" + i;
                octo.transform.parent = transform;

                octopusList.Add(octo);
            }
        }

        /// <summary>
        /// Destroys each cell's GameObject and resets sizes and counters. With nWidth and nHeight
        /// at 0, the integer modulo in ClipX/ClipY throws until Initialize runs again.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < octopusList.Count; i++)
                Destroy(octopusList[i].gameObject);

            octopusList.Clear();

            nWidth = 0;
            nHeight = 0;

            m_nHeadCount = 0;
            m_nLegCount = 0;
            m_nSLegCount = 0;
            m_nMLegCount = 0;
            m_nBarMax = 0;
        }

        /// <summary>
        /// C# % keeps the dividend's sign, so a negative remainder needs one nWidth added. With
        /// nWidth 10, x = -3 gives -3 then 7, and x = 23 gives 3.
        /// </summary>
        public int ClipX(int x)
        {
            x %= nWidth;
            if (x < 0) x += nWidth;
            return x;
        }

        public int ClipY(int y)
        {
            y %= nHeight;
            if (y < 0) y += nHeight;
            return y;
        }

        public POINT ClipXY(int x, int y)
        {
            POINT ret;
            ret.x = ClipX(x);
            ret.y = ClipY(y);
            return ret;
        }

        /// <summary>
        /// Wraps both axes, then indexes row-major. With nWidth 10, (x -1, y 2) maps to 2 * 10 + 9
        /// = 29.
        /// </summary>
        public Octopus GetOctopus(int x, int y)
        {
            return octopusList[ClipY(y) * nWidth + ClipX(x)];
        }

        public Octopus GetOctopus(POINT p)
        {
            return GetOctopus(p.x, p.y);
        }

        /// <summary>
        /// multi is floor(x / nWidth); integer division truncates toward zero, so negatives take
        /// the shifted branch. With nWidth 10: x = -1 gives 0/10 - 1 = -1, x = -10 gives -9/10 - 1
        /// = -1, x = -11 gives -2, and x = 25 gives 2. Each period adds nWidth * m_nRenderDist_X,
        /// so a neighbour across the seam is placed next to this side rather than at the far edge.
        /// </summary>
        public float FindRealPosX(Octopus octo, int x)
        {
            float fRealPos = octo.posX;
            int multi = x >= 0 ? x / nWidth : (x + 1) / nWidth - 1;

            if (multi != 0)
                fRealPos += multi * m_nRenderDist_X * nWidth;

            return fRealPos;
        }

        /// <summary>
        /// Same unwrapping as FindRealPosX, along rows with nHeight as the period.
        /// </summary>
        public float FindRealPosY(Octopus octo, int y)
        {
            float fRealPos = octo.posY;
            int multi = y >= 0 ? y / nHeight : (y + 1) / nHeight - 1;

            if (multi != 0)
                fRealPos += multi * m_nRenderDist_Y * nHeight;

            return fRealPos;
        }

        /// <summary>
        /// Each contributing neighbour has a positive weight w and an offset p, in cell spacings,
        /// from this cell's unwrapped X. Expanding the sum of w(r - p)^3 gives b r^3 + c r^2 + d r
        /// + e, and the running sums build exactly those coefficients. The root r is the balance
        /// offset. The result moves realPosX 80% of the way toward realPosX + r * m_nRenderDist_X.
        /// </summary>
        public float FindMidPoint_X(Octopus octo, int x, int y, Guidebar guideBar)
        {
            LEG leg = null;
            Octopus linkedOcto = null;

            // Fraction of the way moved toward the balance point; 0.8 keeps 20% of the current
            // position.
            float step = 0.8f;
            float horizontal_weight = 1.0f;
            float head_weight = 20.0f;
            float weight_penalty = 70.0f;

            float b = 0, c = 0, d = 0, e = 0;
            float realPosX = FindRealPosX(octo, x);
            //  계수 결정.

            for (int i = 0; i < octo.ListOfLeg.Count; i++)
            {
                leg = octo.ListOfLeg[i];
                if (leg.ls == LEG_STATE.NO_LEG)
                    continue;

                Octopus linkedOctopus = GetOctopus(leg.link.x, leg.link.y);
                float realPos = FindRealPosX(linkedOctopus, leg.link.x);

                float weight = horizontal_weight;
                // Column distance, at least 1; the base weight is divided by its cube. A link two
                // columns away gets 1/8 = 0.125, so far links pull less. The force bonus of 70 and
                // the 100 - ratio bonus (ratio 60 adds 40) are added after the division and do not
                // shrink with distance.
                float percent_penalty = Mathf.Max(Mathf.Abs(x - leg.link.x), 1);

                realPos = (realPos - realPosX) / m_nRenderDist_X; // Normalize
                weight /= percent_penalty * percent_penalty * percent_penalty;

                if (leg.ls == LEG_STATE.BOTTOM_LEG_FORCE || leg.ls == LEG_STATE.TOP_LEG_FORCE)
                {
                    weight += weight_penalty;
                }
                if (leg.ratio < 100)
                {
                    weight += (100 - leg.ratio);
                }

                // Adds this neighbour's w, -3wp, 3wp^2 and -wp^3 to the cubic's coefficients.
                b += weight;
                c -= 3 * weight * realPos;
                d += 3 * weight * realPos * realPos;
                e -= weight * realPos * realPos * realPos;
            }

            // Mlegs use the same weighting as legs but have no NO_LEG skip; every entry
            // contributes.
            for (int i = 0; i < octo.ListOfMLeg.Count; i++)
            {
                MLEG mleg = octo.ListOfMLeg[i];
                Octopus linkedOctopus = GetOctopus(mleg.link.x, mleg.link.y);
                float realPos = FindRealPosX(linkedOctopus, mleg.link.x);
                float weight = horizontal_weight;

                realPos = (realPos - realPosX) / m_nRenderDist_X; // Normalize
                float percent_penalty = Mathf.Max(Mathf.Abs(x - mleg.link.x), 1);

                weight /= percent_penalty * percent_penalty * percent_penalty;

                if (mleg.ls == LEG_STATE.BOTTOM_LEG_FORCE || mleg.ls == LEG_STATE.TOP_LEG_FORCE)
                {
                    weight += weight_penalty;
                }
                if (mleg.ratio < 100)
                {
                    weight += (100 - mleg.ratio);
                }

                b += weight;
                c -= 3 * weight * realPos;
                d += 3 * weight * realPos * realPos;
                e -= weight * realPos * realPos * realPos;
            }

            // The cell above, in the same column, is included when this cell has a head or the
            // cell above is used. Spandex and minimum ratio come from this cell's own heads. If
            // ListOfHead is empty, the weight stays at the base 20.
            linkedOcto = GetOctopus(x, y + 1);

            if (octo.hasHead || linkedOcto.used)
            {
                bool isSpandex = false;
                for (int i = 0; i < octo.ListOfHead.Count; i++)
                {
                    HEAD head = octo.ListOfHead[i];
                    if (head.yarn.material == YarnMaterial.YarnMaterial_Spandex)
                    {
                        isSpandex = true;
                        break;
                    }
                }
                int minRatio = 100;
                for (int i = 0; i < octo.ListOfHead.Count; i++)
                {
                    HEAD head = octo.ListOfHead[i];
                    if (head.ratio < minRatio)
                    {
                        minRatio = head.ratio;
                    }
                }

                float realPos = FindRealPosX(linkedOcto, x);
                float weight = head_weight;
                realPos = (realPos - realPosX) / m_nRenderDist_X; // Normalize
                if (isSpandex)
                {
                    weight += weight_penalty;
                }
                if (minRatio < 100)
                {
                    weight += (100 - minRatio);
                }

                b += weight;
                c -= 3 * weight * realPos;
                d += 3 * weight * realPos * realPos;
                e -= weight * realPos * realPos * realPos;
            }


            // The cell below is included only when it both has a head and is used, and its own
            // heads decide the spandex and ratio bonuses.
            linkedOcto = GetOctopus(x, y - 1);

            if (linkedOcto.hasHead && linkedOcto.used)
            {
                bool isSpandex = false;
                for (int i = 0; i < linkedOcto.ListOfHead.Count; i++)
                {
                    HEAD head = linkedOcto.ListOfHead[i];
                    if (head.yarn.material == YarnMaterial.YarnMaterial_Spandex)
                    {
                        isSpandex = true;
                        break;
                    }
                }
                int minRatio = 100;
                for (int i = 0; i < linkedOcto.ListOfHead.Count; i++)
                {
                    HEAD head = linkedOcto.ListOfHead[i];
                    if (head.ratio < minRatio)
                    {
                        minRatio = head.ratio;
                    }
                }

                float realPos = FindRealPosX(linkedOcto, x);
                float weight = head_weight;
                realPos = (realPos - realPosX) / m_nRenderDist_X; // Normalize
                if (isSpandex)
                {
                    weight += weight_penalty;
                }
                if (minRatio < 100)
                {
                    weight += (100 - minRatio);
                }

                b += weight;
                c -= 3 * weight * realPos;
                d += 3 * weight * realPos * realPos;
                e -= weight * realPos * realPos * realPos;
            }

            //  3141 방법론

            float r = 0;
            // Every added weight is positive, so b is zero only when nothing contributed; the cell
            // then keeps its unwrapped position.
            if (b == 0)
                return realPosX;

            // Dividing by b makes the cubic monic: r^3 + c r^2 + d r + e = 0.
            c /= b;
            d /= b;
            e /= b;
            b = 1;


            float p, q, vx, vy, t2;
            // p and q are the usual Q and R terms for solving a monic cubic.
            p = (c * c - 3 * d) / 9;
            q = (2 * c * c * c - 9 * c * d + 27 * e) / 54;
            vx = 0;
            vy = 0;

            //  3141에서 구한 3차방정식의 근 구하기
            if (q * q < p * p * p)
            {
                // Three-real-root case: takes -2 sqrt(p) cos(theta / 3) - c / 3. With all weights
                // positive the cubic only increases with r, so it has a single real root.
                float t1 = Mathf.Acos(q / Mathf.Sqrt(p * p * p));
                r = -2 * Mathf.Sqrt(p) * Mathf.Cos(t1 / 3) - c / 3;
            }
            else
            {
                // Single-real-root case. The cube root is taken of a non-negative value with the
                // sign put outside, because Mathf.Pow returns NaN for a negative base. vx is 0
                // only when p and q are both 0. Example: every neighbour at offset 1 gives c = -3,
                // d = 3, e = -1, so p = 0, q = 0, vx = vy = 0, and r = 1.
                t2 = Mathf.Sqrt(q * q - p * p * p);

                if (q > 0)
                    vx = -Mathf.Pow(q + t2, 1f / 3f);
                else
                    vx = Mathf.Pow(-q + t2, 1f / 3f);

                if (vx == 0)
                    vy = 0;
                else
                    vy = p / vx;

                r = vx + vy - c / 3;
            }

            // Example: realPosX 100, r 0.5 and spacing 10 give dst 105, then 100 * 0.2 + 105 * 0.8
            // = 104.
            float dst = realPosX + r * m_nRenderDist_X;
            float resultPos = realPosX * (1 - step) + dst * step;

            return resultPos;
        }

        /// <summary>
        /// Same relaxation as FindMidPoint_X, applied along Y. Offsets are measured with
        /// FindRealPosY, and the head neighbours are read at rows y + 1 and y - 1. The base link
        /// weight is 0.5 instead of 1.
        /// </summary>
        public float FindMidPoint_Y(Octopus octo, int x, int y, Guidebar guideBar)
        {
            LEG leg = null;
            Octopus linkedOcto = null;

            float step = 0.8f;
            float vertical_weight = 0.5f;
            float head_weight = 20.0f;
            float weight_penalty = 70.0f;

            float b = 0, c = 0, d = 0, e = 0;
            float realPosY = FindRealPosY(octo, y);

            for (int i = 0; i < octo.ListOfLeg.Count; i++)
            {
                leg = octo.ListOfLeg[i];
                if (leg.ls == LEG_STATE.NO_LEG)
                    continue;

                Octopus linkedOctopus = GetOctopus(leg.link.x, leg.link.y);
                float realPos = FindRealPosY(linkedOctopus, leg.link.y);

                float weight = vertical_weight;
                // As in the X version, the distance penalty uses the column difference |x -
                // link.x|.
                float percent_penalty = Mathf.Max(Mathf.Abs(x - leg.link.x), 1);

                realPos = (realPos - realPosY) / m_nRenderDist_Y; // Normalize
                weight /= percent_penalty * percent_penalty * percent_penalty;

                if (leg.ls == LEG_STATE.BOTTOM_LEG_FORCE || leg.ls == LEG_STATE.TOP_LEG_FORCE)
                {
                    weight += weight_penalty;
                }
                if (leg.ratio < 100)
                {
                    weight += (100 - leg.ratio);
                }

                b += weight;
                c -= 3 * weight * realPos;
                d += 3 * weight * realPos * realPos;
                e -= weight * realPos * realPos * realPos;
            }

            for (int i = 0; i < octo.ListOfMLeg.Count; i++)
            {
                MLEG mleg = octo.ListOfMLeg[i];
                Octopus linkedOctopus = GetOctopus(mleg.link.x, mleg.link.y);
                float realPos = FindRealPosY(linkedOctopus, mleg.link.y);
                float weight = vertical_weight;

                float percent_penalty = Mathf.Max(Mathf.Abs(x - mleg.link.x), 1);

                realPos = (realPos - realPosY) / m_nRenderDist_Y; // Normalize
                weight /= percent_penalty * percent_penalty * percent_penalty;

                if (mleg.ls == LEG_STATE.BOTTOM_LEG_FORCE || mleg.ls == LEG_STATE.TOP_LEG_FORCE)
                {
                    weight += weight_penalty;
                }
                if (mleg.ratio < 100)
                {
                    weight += (100 - mleg.ratio);
                }
                b += weight;
                c -= 3 * weight * realPos;
                d += 3 * weight * realPos * realPos;
                e -= weight * realPos * realPos * realPos;
            }

            linkedOcto = GetOctopus(x, y + 1);

            if (octo.hasHead || linkedOcto.used)
            {
                bool isSpandex = false;
                for (int i = 0; i < octo.ListOfHead.Count; i++)
                {
                    HEAD head = octo.ListOfHead[i];
                    if (head.yarn.material == YarnMaterial.YarnMaterial_Spandex)
                    {
                        isSpandex = true;
                        break;
                    }
                }
                int minRatio = 100;
                for (int i = 0; i < octo.ListOfHead.Count; i++)
                {
                    HEAD head = octo.ListOfHead[i];
                    if (head.ratio < minRatio)
                    {
                        minRatio = head.ratio;
                    }
                }

                // Passing y + 1 rather than the wrapped row lets FindRealPosY add a period when
                // the neighbour lies past the last row.
                float realPos = FindRealPosY(linkedOcto, y + 1);
                float weight = head_weight;

                realPos = (realPos - realPosY) / m_nRenderDist_Y; // Normalize

                if (isSpandex)
                {
                    weight += weight_penalty;
                }
                if (minRatio < 100)
                {
                    weight += (100 - minRatio);
                }

                b += weight;
                c -= 3 * weight * realPos;
                d += 3 * weight * realPos * realPos;
                e -= weight * realPos * realPos * realPos;
            }


            linkedOcto = GetOctopus(x, y - 1);

            if (linkedOcto.hasHead && linkedOcto.used)
            {
                bool isSpandex = false;
                for (int i = 0; i < linkedOcto.ListOfHead.Count; i++)
                {
                    HEAD head = linkedOcto.ListOfHead[i];
                    if (head.yarn.material == YarnMaterial.YarnMaterial_Spandex)
                    {
                        isSpandex = true;
                        break;
                    }
                }
                int minRatio = 100;
                for (int i = 0; i < linkedOcto.ListOfHead.Count; i++)
                {
                    HEAD head = linkedOcto.ListOfHead[i];
                    if (head.ratio < minRatio)
                    {
                        minRatio = head.ratio;
                    }
                }
                float realPos = FindRealPosY(linkedOcto, y - 1);
                float weight = head_weight;

                realPos = (realPos - realPosY) / m_nRenderDist_Y; // Normalize

                if (isSpandex)
                {
                    weight += weight_penalty;
                }
                if (minRatio < 100)
                {
                    weight += (100 - minRatio);
                }

                b += weight;
                c -= 3 * weight * realPos;
                d += 3 * weight * realPos * realPos;
                e -= weight * realPos * realPos * realPos;
            }

            float r = 0;
            // Nothing contributed, so the cell keeps its unwrapped Y.
            if (b == 0)
                return realPosY;

            c /= b;
            d /= b;
            e /= b;
            b = 1;


            float p, q, vx, vy, t2;
            p = (c * c - 3 * d) / 9;
            q = (2 * c * c * c - 9 * c * d + 27 * e) / 54;
            vx = 0;
            vy = 0;

            //  3141에서 구한 3차방정식의 근 구하기
            if (q * q < p * p * p)
            {
                float t1 = Mathf.Acos(q / Mathf.Sqrt(p * p * p));
                r = -2 * Mathf.Sqrt(p) * Mathf.Cos(t1 / 3) - c / 3;
            }
            else
            {
                t2 = Mathf.Sqrt(q * q - p * p * p);

                if (q > 0)
                    vx = -Mathf.Pow(q + t2, 1f / 3f);
                else
                    vx = Mathf.Pow(-q + t2, 1f / 3f);

                if (vx == 0)
                    vy = 0;
                else
                    vy = p / vx;

                r = vx + vy - c / 3;
            }

            // Moves 80% of the way to the balance point, as in the X version.
            float dst = realPosY + r * m_nRenderDist_Y;
            float resultPos = realPosY * (1 - step) + dst * step;

            return resultPos;
        }
    }
}
