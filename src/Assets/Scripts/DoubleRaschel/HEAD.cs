/*
 * Builds a yarn head as a tube mesh that follows up to four cubic Bezier segments. Render turns
 * the supplied lines into four groups of four control points each (left low, right low, left head,
 * right head) and stores them in fields. Only when no treatment side is active does Render then
 * choose a mesh style from the isShearing and isLoop flags. Render_Normal, Render_Shearing and
 * Render_LoopNap read those stored groups, so they work only after Render has filled them. Each
 * passes its points and an up direction to CreateMesh, which sweeps a square cross-section along
 * the curve.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
    public class HEAD : MonoBehaviour
    {
        public int Layer;
        public Yarn yarn;
        public HEAD_TYPE ht;
        public bool isTransParent = false;
        public int ratio;
        /// <summary>
        /// Number of sweep steps for the full head. CreateMesh spends 10 steps per Bezier segment,
        /// so 40 covers all four segments, while the shearing style's 20 covers only the first two.
        /// </summary>
        private int lerpPoint = 40;
        public bool isFront = true;
        public bool isLoop = false;
        public bool isShearing = false;

        [SerializeField]
        private MeshFilter LeftHighHead_meshFilter;
        [SerializeField]
        private MeshFilter RightHighHead_meshFilter;

        [SerializeField]
        private MeshRenderer LeftHighHead_meshRenderer;
        [SerializeField]
        private MeshRenderer RightHighHead_meshRenderer;

        public bool isPile;

        /// <summary>
        /// Control points filled by Render, four per list, in drawing order. Render appends to
        /// these lists, and the Render_* methods read indices 0 to 3.
        /// </summary>
        private List<Vector3> rightHeadPos = new List<Vector3>();
        private List<Vector3> leftHeadPos = new List<Vector3>();
        private List<Vector3> rightLowPos = new List<Vector3>();
        private List<Vector3> leftLowPos = new List<Vector3>();

        public int shearing_Head_Number;

        /// <summary>
        /// Reads high[0], high[1], leftlow[0], leftlow[1], rightlow[0], rightlow[1], leftmid[0] and
        /// rightmid[0], so each list must hold the entries used. Depth is head_stack * 10, so
        /// head_stack 2 puts points at z = 20.
        /// </summary>
        public void Render(List<LINE3D> high, List<LINE3D> leftmid, List<LINE3D> rightmid, List<LINE3D> leftlow, List<LINE3D> rightlow, float head_stack)
        {
            // The left head curve runs from high[0].p1 to high[0].p2. The two middle control
            // points sit one third of the way along x and along y, which bends the curve. For
            // example, p1 = (0, 100) and p2 = (30, 40) give controls of about (9.9, 100) and (30,
            // 59.8).
            leftHeadPos.Add(new Vector3(high[0].p1x, high[0].p1y, head_stack * 10));
            leftHeadPos.Add(new Vector3(high[0].p1x + (high[0].p2x - high[0].p1x) * 0.33f, high[0].p1y, head_stack * 10));
            leftHeadPos.Add(new Vector3(high[0].p2x, high[0].p2y + (high[0].p1y - high[0].p2y) * 0.33f, head_stack * 10));
            leftHeadPos.Add(new Vector3(high[0].p2x, high[0].p2y, head_stack * 10));

            // The right head is built the same way from high[1], but reversed: it starts at p2 and
            // ends at p1.
            rightHeadPos.Add(new Vector3(high[1].p2x, high[1].p2y, head_stack * 10));
            rightHeadPos.Add(new Vector3(high[1].p2x, high[1].p2y + (high[1].p1y - high[1].p2y) * 0.33f, head_stack * 10));
            rightHeadPos.Add(new Vector3(high[1].p1x + (high[1].p2x - high[1].p1x) * 0.33f, high[1].p1y, head_stack * 10));
            rightHeadPos.Add(new Vector3(high[1].p1x, high[1].p1y, head_stack * 10));

            // Left low runs from leftlow[1].p2 through leftlow[1].p1 and leftlow[0].p1 to
            // leftmid[0].p1. Only this first point and the last point of right low use z =
            // head_stack * 10.1 instead of * 10.
            leftLowPos.Add(new Vector3(leftlow[1].p2x, leftlow[1].p2y, head_stack * 10.1f));
            leftLowPos.Add(new Vector3(leftlow[1].p1x, leftlow[1].p1y, head_stack * 10));
            leftLowPos.Add(new Vector3(leftlow[0].p1x, leftlow[0].p1y, head_stack * 10));
            leftLowPos.Add(new Vector3(leftmid[0].p1x, leftmid[0].p1y, head_stack * 10));

            // Right low mirrors left low: rightmid[0].p1, rightlow[0].p1, rightlow[1].p1, then
            // rightlow[1].p2.
            rightLowPos.Add(new Vector3(rightmid[0].p1x, rightmid[0].p1y, head_stack * 10));
            rightLowPos.Add(new Vector3(rightlow[0].p1x, rightlow[0].p1y, head_stack * 10));
            rightLowPos.Add(new Vector3(rightlow[1].p1x, rightlow[1].p1y, head_stack * 10));
            rightLowPos.Add(new Vector3(rightlow[1].p2x, rightlow[1].p2y, head_stack * 10.1f));

            // Meshes are built only when no treatment side is active. Otherwise the points are
            // stored but the mesh filters are left untouched.
            if (TREATMENT.sideState == TREATMENT.TREATEMENT_SIDE.NONE)
            {
                // Neither flag gives the normal head, loop alone gives the loop-nap head, and
                // shearing alone gives two shearing meshes. With both flags set, no branch runs.
                // Every branch uses leftlow[0].D as the diameter and sets alpha 0 from the yarn's
                // 0–255 channels.
                if (!isShearing && !isLoop)
                {
                    LeftHighHead_meshFilter.mesh = Render_Normal(leftlow[0].D, head_stack);
                    LeftHighHead_meshRenderer.material.color = new Color(yarn.r / 255f, yarn.g / 255f, yarn.b / 255f, 0f);
                }
                else if (!isShearing && isLoop)
                {
                    LeftHighHead_meshFilter.mesh = Render_LoopNap(leftlow[0].D, head_stack);
                    LeftHighHead_meshRenderer.material.color = new Color(yarn.r / 255f, yarn.g / 255f, yarn.b / 255f, 0f);
                }
                else if (isShearing && !isLoop)
                {
                    // The left and right filters each get their own mesh, built from the same
                    // points and diameter.
                    LeftHighHead_meshFilter.mesh = Render_Shearing(leftlow[0].D, head_stack);
                    LeftHighHead_meshRenderer.material.color = new Color(yarn.r / 255f, yarn.g / 255f, yarn.b / 255f, 0f);
                    RightHighHead_meshFilter.mesh = Render_Shearing(leftlow[0].D, head_stack);
                    RightHighHead_meshRenderer.material.color = new Color(yarn.r / 255f, yarn.g / 255f, yarn.b / 255f, 0f);
                }
            }
        }

        /// <summary>
        /// Passes all 16 stored points in the order left low, right head, left head, right low, so
        /// CreateMesh's row k uses points 4k to 4k+3 as one segment.
        /// </summary>
        private Mesh Render_Normal(float D, float head_stack)
        {
            List<Vector3> lerpPosition = new List<Vector3>();

            lerpPosition.Add(leftLowPos[0]);
            lerpPosition.Add(leftLowPos[1]);
            lerpPosition.Add(leftLowPos[2]);
            lerpPosition.Add(leftLowPos[3]);

            lerpPosition.Add(rightHeadPos[0]);
            lerpPosition.Add(rightHeadPos[1]);
            lerpPosition.Add(rightHeadPos[2]);
            lerpPosition.Add(rightHeadPos[3]);

            lerpPosition.Add(leftHeadPos[0]);
            lerpPosition.Add(leftHeadPos[1]);
            lerpPosition.Add(leftHeadPos[2]);
            lerpPosition.Add(leftHeadPos[3]);

            lerpPosition.Add(rightLowPos[0]);
            lerpPosition.Add(rightLowPos[1]);
            lerpPosition.Add(rightLowPos[2]);
            lerpPosition.Add(rightLowPos[3]);

            // Up along -z keeps the tube's width in the drawing plane and puts its height along
            // depth.
            Vector3 upNormal = new Vector3(0f, 0f, -1f);

             return CreateMesh(lerpPosition, D, upNormal, lerpPoint, head_stack);
        }

        /// <summary>
        /// Uses the same point order as Render_Normal, but only lerpPoint / 2 = 20 steps are swept.
        /// Only the left low and right head segments become geometry, and the last eight points are
        /// never read.
        /// </summary>
        private Mesh Render_Shearing(float D, float head_stack)
        {
            List<Vector3> lerpPosition = new List<Vector3>();

            lerpPosition.Add(leftLowPos[0]);
            lerpPosition.Add(leftLowPos[1]);
            lerpPosition.Add(leftLowPos[2]);
            lerpPosition.Add(leftLowPos[3]);

            lerpPosition.Add(rightHeadPos[0]);
            lerpPosition.Add(rightHeadPos[1]);
            lerpPosition.Add(rightHeadPos[2]);
            lerpPosition.Add(rightHeadPos[3]);

            lerpPosition.Add(leftHeadPos[0]);
            lerpPosition.Add(leftHeadPos[1]);
            lerpPosition.Add(leftHeadPos[2]);
            lerpPosition.Add(leftHeadPos[3]);

            lerpPosition.Add(rightLowPos[0]);
            lerpPosition.Add(rightLowPos[1]);
            lerpPosition.Add(rightLowPos[2]);
            lerpPosition.Add(rightLowPos[3]);

            // Up along -y makes the height offset vertical. For a tangent along x, the width
            // offset lies along z.
            Vector3 upNormal = new Vector3(0f, -1f, 0f);

            return CreateMesh(lerpPosition, D, upNormal, lerpPoint / 2, head_stack);
        }


        /// <summary>
        /// Flattens the head: each point keeps its x, every y becomes leftLowPos[0].y because the
        /// interpolation term is multiplied by 0, and z becomes head_stack minus a y difference
        /// between neighbouring control points. The first point is passed unchanged.
        /// </summary>
        private Mesh Render_LoopNap(float D, float head_stack)
        {
            List<Vector3> lerpPosition = new List<Vector3>();

            lerpPosition.Add(leftLowPos[0]);
            // For example, with head_stack 2, leftLowPos[0].y = 50 and leftLowPos[1].y = 30, this
            // point's z is 2 - 20 = -18.
            lerpPosition.Add(new Vector3(leftLowPos[1].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (leftLowPos[0].y - leftLowPos[1].y)));
            lerpPosition.Add(new Vector3(leftLowPos[2].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (leftLowPos[1].y - leftLowPos[2].y)));
            lerpPosition.Add(new Vector3(leftLowPos[3].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (leftLowPos[2].y - leftLowPos[3].y)));

            lerpPosition.Add(new Vector3(rightHeadPos[0].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (rightHeadPos[0].y - leftLowPos[3].y)));
            lerpPosition.Add(new Vector3(rightHeadPos[1].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (rightHeadPos[1].y - rightHeadPos[0].y)));
            lerpPosition.Add(new Vector3(rightHeadPos[2].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (rightHeadPos[2].y - rightHeadPos[1].y)));
            lerpPosition.Add(new Vector3(rightHeadPos[3].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (rightHeadPos[3].y - rightHeadPos[2].y)));

            lerpPosition.Add(new Vector3(leftHeadPos[0].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (rightHeadPos[3].y - leftHeadPos[0].y)));
            lerpPosition.Add(new Vector3(leftHeadPos[1].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (leftHeadPos[0].y - leftHeadPos[1].y)));
            lerpPosition.Add(new Vector3(leftHeadPos[2].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (leftHeadPos[1].y - leftHeadPos[2].y)));
            lerpPosition.Add(new Vector3(leftHeadPos[3].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (leftHeadPos[2].y - leftHeadPos[3].y)));

            lerpPosition.Add(new Vector3(rightLowPos[0].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (rightLowPos[0].y - leftHeadPos[3].y)));
            lerpPosition.Add(new Vector3(rightLowPos[1].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (rightLowPos[1].y - rightLowPos[0].y)));
            lerpPosition.Add(new Vector3(rightLowPos[2].x, leftLowPos[0].y + (rightLowPos[0].y - leftLowPos[0].y) * 0f, head_stack - (rightLowPos[2].y - rightLowPos[1].y)));
            // This last point omits the zero-weighted term but gets the same y as the others.
            lerpPosition.Add(new Vector3(rightLowPos[3].x, leftLowPos[0].y, head_stack - (rightLowPos[3].y - rightLowPos[2].y)));

            // This up vector is not unit length (about 1.41), so the height offsets CreateMesh
            // adds along it are about 1.41 times the thickness.
            Vector3 upNormal = new Vector3(0f, -1f, -1f);

            return CreateMesh(lerpPosition, D, upNormal, lerpPoint, head_stack);
        }

        /// <summary>
        /// Sweeps a square tube. For each of numPoints steps it evaluates the Bezier segment of row
        /// i / 10 at t and t + 0.1, places four corners around the first point, and links them to
        /// the next ring. lerpPosition must hold at least 4 * ceil(numPoints / 10) points. The
        /// result has 4 * (numPoints + 1) vertices, for example 164 for 40 steps.
        /// </summary>
        private Mesh CreateMesh(List<Vector3> lerpPosition, float D, Vector3 upNormal, int numPoints, float head_stack)
        {
            Mesh msh = new Mesh();
            msh.Clear();
            // Compares screen DPI with 160 and falls back to 1 when DPI is reported as 0 or less.
            // At 320 DPI the factor is 0.5, which halves the sideways shift below.
            float scaleFactor = 160.0f / (Screen.dpi > 0 ? Screen.dpi : 160.0f);
            // With the default factor 0.001, a diameter D of 150 gives a thickness of 0.15 in the
            // 0.01-scaled space.
            float thickness = D * Common.CORRECTION_FACTOR;

            List<Vector3> verts = new List<Vector3> { };
            List<int> tris = new List<int> { };
            List<Vector2> uvs = new List<Vector2> { };

            // Start cap over the first ring's four corners.
            tris.AddRange(new int[] { 2, 1, 0, 0, 3, 2 });

            Vector3 firstp = Vector3.zero;
            Vector3 secondp = Vector3.zero;
            int curRow = 0;
            for (int i = 0; i < numPoints; ++i)
            {
                // Each row gets 10 steps. For i = 23, curRow is 2 and t runs from 0.3 to 0.4 on
                // segment 2. A row's last step has to = 1.0, which is the segment's end point.
                float t = i / 10.0f;
                float to = (i + 1) / 10.0f;
                curRow = i / 10;
                t -= curRow;
                to -= curRow;

                // Control points are scaled by 0.01 before evaluation, so the mesh is one
                // hundredth of the line coordinates.
                firstp = DRMath.CalculateCubicBezierPoint(t, lerpPosition[curRow * 4 + 0] * 0.01f, lerpPosition[curRow * 4 + 1] * 0.01f, lerpPosition[curRow * 4 + 2] * 0.01f, lerpPosition[curRow * 4 + 3] * 0.01f);
                secondp = DRMath.CalculateCubicBezierPoint(to, lerpPosition[curRow * 4 + 0] * 0.01f, lerpPosition[curRow * 4 + 1] * 0.01f, lerpPosition[curRow * 4 + 2] * 0.01f, lerpPosition[curRow * 4 + 3] * 0.01f);

                // If the two points coincide, the tangent becomes zero, because Vector3.Normalize
                // returns zero for near-zero vectors.
                Vector3 faceNormal = secondp - firstp;
                faceNormal.Normalize();

                //Left 방향벡터.
                Vector3 outsideNormal = Vector3.Cross(upNormal, faceNormal);
                // outsideNormal has length thickness only when upNormal and the tangent are
                // perpendicular unit vectors. crossNormal shifts the whole ring sideways by half
                // the thickness times scaleFactor.
                outsideNormal *= thickness;
                Vector3 crossNormal = outsideNormal.normalized * (thickness / 2) * scaleFactor;

                // The four corners sit at ±outsideNormal and ±upNormal * thickness, all shifted by
                // crossNormal. They are added as ring indices 0 to 3: outTop, inTop, inBottom,
                // outBottom.
                Vector3 outTop = outsideNormal + (upNormal * thickness) + crossNormal;
                Vector3 outBottom = outsideNormal + (upNormal * -thickness) + crossNormal;
                Vector3 inTop = -outsideNormal + (upNormal * thickness) + crossNormal;
                Vector3 inBottom = -outsideNormal + (upNormal * -thickness) + crossNormal;

                int curverts = verts.Count;
                verts.AddRange(new Vector3[] { firstp + outTop, firstp + inTop, firstp + inBottom, firstp + outBottom });

                uvs.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 1) });
                // Four quads join this ring (curverts to +3) to the next ring (+4 to +7). The next
                // ring is added only by the following step or by the end block, so these indices
                // point ahead.
                tris.AddRange(new int[] { curverts + 6, curverts + 5, curverts + 1, curverts + 1, curverts + 2, curverts + 6,
                                          curverts + 7, curverts + 3, curverts + 0, curverts + 0, curverts + 4, curverts + 7,
                                          curverts + 1, curverts + 5, curverts + 4, curverts + 4, curverts + 0, curverts + 1,
                                          curverts + 3, curverts + 7, curverts + 6, curverts + 6, curverts + 2, curverts + 3});
                // On the last step, the ring at the far end is added and closed with an end cap,
                // which completes the indices written ahead.
                if (i == numPoints - 1)
                {
                    curverts = verts.Count;

                    verts.AddRange(new Vector3[] { secondp + outTop, secondp + inTop, secondp + inBottom, secondp + outBottom });
                    uvs.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 1) });
                    tris.AddRange(new int[] { curverts, curverts + 1, curverts + 2, curverts + 2, curverts + 3, curverts + 0});
                }
            }
            msh.vertices = verts.ToArray();
            msh.triangles = tris.ToArray();
            msh.uv = uvs.ToArray();

            // Normals are derived from the triangles, so the winding order above decides which way
            // each face points.
            msh.RecalculateNormals();
            msh.RecalculateBounds();

            return msh;
        }
    }
}
