/*
 * Renders one yarn segment as a swept tube mesh. Initialize records the bar face, builds the mesh
 * from a LINE3D list and colours the material from the assigned yarn, so yarn must be set first.
 * CreateMesh builds a cubic Bezier curve. For ordinary segments the curve comes from the line
 * endpoints; for pile segments it is a random-length loop dropping below the first point. The
 * curve is sampled into numPoints pieces, a four-cornered cross-section is swept along it, and
 * both ends are capped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DoubleRaschel
{
    public class SLEG : MonoBehaviour
    {
        public int Layer;           
        public Yarn yarn;              
        public POINT link;
        public LEG_STATE ls;
        public SLEG_TYPE slt1;
        public SLEG_TYPE slt2;
        public int ratio;
        public bool isTransParent;             // 림프라인때문에 투명하게 만들어야할 때 사용
        public bool isPile;

        [SerializeField]
        private MeshFilter meshFilter;
        [SerializeField]
        private MeshRenderer meshRenderer;
        private BarFace barFace;

        /// <summary>
        /// barFace is stored before CreateMesh because the pile branch reads it. Alpha is 1 -
        /// transparency + the correction factor, so transparency 0.3 gives 0.7 plus the factor.
        /// When isTransParent is set, alpha is overridden to 0, but the mesh is still built.
        /// </summary>
        public void Initialize(List<LINE3D> lines, float layer, BarFace barFace)
        {
            this.barFace = barFace;
            meshFilter.mesh = CreateMesh(lines, 5, layer);
            meshRenderer.material.color = new Color(yarn.r / 255.0f, yarn.g / 255.0f, yarn.b / 255.0f, 1.0f - yarn.transparency + Common.TRANSPARENT_CORRECTION_FACTOR);
            if(isTransParent == true)
            meshRenderer.material.color = new Color(yarn.r / 255.0f, yarn.g / 255.0f, yarn.b / 255.0f, 0.0f);
        }

        private Mesh CreateMesh(List<LINE3D> lines, int numPoints, float layer)
        {
            Mesh mesh = new Mesh();
            mesh.Clear();


            // Screen.dpi is 0 when unknown, which falls back to 1; at 320 dpi the multiplier is
            // 0.5. It only scales the sideways shift rightBiNormal.
            float multiplier = 160 / (Screen.dpi > 0 ? Screen.dpi : 160);
            // Thickness comes from the first line's D alone.
            float thickness = lines[0].D * Common.CORRECTION_FACTOR;

            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uv = new List<Vector2>();

            Vector3 normal = new Vector3(0, 0, -1);
            Vector3 start = Vector3.zero;
            Vector3 control1 = Vector3.zero;
            Vector3 control2 = Vector3.zero;
            Vector3 end = Vector3.zero;

            // Needs at least three lines. The curve starts at lines[0].p1, is controlled by
            // lines[1].p1 and lines[2].p1, and ends at lines[2].p2, all at depth layer * 10.
            if (!isPile)
            {
                start = new Vector3(lines[0].p1x, lines[0].p1y, layer * 10);
                control1 = new Vector3(lines[1].p1x, lines[1].p1y, layer * 10);
                control2 = new Vector3(lines[2].p1x, lines[2].p1y, layer * 10);
                end = new Vector3(lines[2].p2x, lines[2].p2y, layer * 10);
            }
            else if (isPile)
            {
                // Pile shapes are built only outside Jacquard projects and only for the front or
                // back face; otherwise all four points stay at Vector3.zero.
                if (ProgramManager.mgr.simulation.project.environment.type != ProjectType.ProjectJacquard)
                {
                    // The pile curve moves in depth, so the cross-section is built around a
                    // downward normal instead of -Z.
                    normal = new Vector3(0, -1, 0);

                    // The integer overload of Random.Range excludes its maximum, so the length is
                    // 30 to 99. A new length is drawn on every build.
                    int pileLength = UnityEngine.Random.Range(30, 100);

                    // Front pile starts at depth 0 and drops pileLength, then 10 further. It
                    // returns to the same x and y at depth (layer + 100) * 10.
                    if (barFace == BarFace.FaceFront)
                    {
                        start = new Vector3(lines[0].p1x, lines[0].p1y, 0f);
                        control1 = new Vector3(lines[0].p1x, lines[0].p1y - pileLength, 0f);
                        control2 = new Vector3(lines[0].p1x, lines[0].p1y - pileLength - 10, (layer + 100f) * 10f);
                        end = new Vector3(lines[0].p1x, lines[0].p1y, (layer + 100f) * 10f);
                    }
                    else if (barFace == BarFace.FaceBack)
                    {
                        // Back pile runs from lines[0].p1 at the layer's depth, dips below, and
                        // ends at lines[2].p1 at depth 0.
                        start = new Vector3(lines[0].p1x, lines[0].p1y, layer * 10f);
                        control1 = new Vector3(lines[0].p1x, lines[0].p1y - pileLength, layer * 10f);


                        control2 = new Vector3(lines[2].p1x, lines[2].p1y - pileLength - 10, 0);
                        end = new Vector3(lines[2].p1x, lines[2].p1y, 0);
                    }
                }
            }

            // Cap over the first ring's four vertices, indices 0 to 3, which the first loop
            // iteration adds.
            triangles.AddRange(new[] { 2, 1, 0, 0, 3, 2 }); 

            // Each iteration adds the ring at t1. Its triangles point at index + 4 to index + 7,
            // which is the ring the next iteration adds, or the final ring added on the last pass.
            // With numPoints 5 this gives 6 rings and 24 vertices.
            for (int i = 0; i < numPoints; i++)
            {
                float t1 = (float)i / numPoints;
                float t2 = (i + 1f) / numPoints;
                // Scaling the control points by 0.01 scales the whole curve equally, because a
                // Bezier curve is an affine combination of its points.
                Vector3 t1Point = DRMath.CalculateCubicBezierPoint(t1, start * 0.01f, control1 * 0.01f, control2 * 0.01f, end * 0.01f);
                Vector3 t2Point = DRMath.CalculateCubicBezierPoint(t2, start * 0.01f, control1 * 0.01f, control2 * 0.01f, end * 0.01f);

                // The chord between consecutive samples stands in for the tangent.
                Vector3 tangent = (t2Point - t1Point);
                tangent.Normalize();

                // Side vector across the curve. Its length equals thickness when normal and
                // tangent are perpendicular unit vectors, as on the flat curve.
                Vector3 tangentThickness = Vector3.Cross(normal, tangent);
                tangentThickness *= thickness;

                // Same direction as the side vector, with length thickness / 2 * multiplier; it
                // shifts the whole cross-section sideways.
                Vector3 rightBiNormal = (tangentThickness).normalized;
                rightBiNormal *= ((thickness / 2) * multiplier);

                // Corners are at plus or minus the side vector, plus or minus normal * thickness,
                // plus the shift. The order up, upnScale, downnScale, down is what the index
                // pattern below relies on.
                Vector3 up = ((tangentThickness + (normal * thickness)) + rightBiNormal);
                Vector3 down = ((tangentThickness + (normal * -thickness)) + rightBiNormal);
                Vector3 upnScale = ((-tangentThickness + (normal * thickness)) + rightBiNormal);
                Vector3 downnScale = ((-tangentThickness + (normal * -thickness)) + rightBiNormal);

                //Start of Triangle
                var index = vertices.Count;

                Vector3[] v = new[]
                {
                    t1Point + up,
                    t1Point + upnScale,
                    t1Point + downnScale,
                    t1Point + down
                };

                vertices.AddRange(v);

                Vector2[] u = new[]
                {
                    new Vector2(0,0),
                    new Vector2(0,1),
                    new Vector2(1,1),
                    new Vector2(1,1)
                };

                uv.AddRange(u);

                // Four quads, two triangles each, join this ring at index to the next ring at
                // index + 4.
                int[] t = new int[24]
                {
                    index + 6, index + 5, index + 1,
                    index + 1, index + 2, index + 6,

                    index + 7, index + 3, index,
                    index, index + 4, index + 7,

                    index + 1, index + 5, index + 4,
                    index + 4, index, index + 1,

                    index + 3, index + 7, index + 6,
                    index + 6, index + 2, index + 3,
                };

                triangles.AddRange(t);
                //End of Triangle

                if (i == numPoints - 1)
                {
                    // On the last piece, adds the ring at t = 1 that the previous triangles refer
                    // to, then caps the end.
                    index = vertices.Count;

                    vertices.AddRange(new[]
                    {
                        t2Point + up,
                        t2Point + upnScale,
                        t2Point + downnScale,
                        t2Point + down
                    });

                    uv.AddRange(new[] {
                        new Vector2(0,0),
                        new Vector2(0,1),
                        new Vector2(1,1),
                        new Vector2(1,1)
                    });

                    triangles.AddRange(new[] { index, index + 1, index + 2, index + 2, index + 3, index });
                }
            }

            // Vertices are assigned before triangles because Unity rejects triangle indices beyond
            // the current vertex count. Normals are then recalculated from the finished triangles.
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.uv = uv.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            return mesh;
        }
    }
}
