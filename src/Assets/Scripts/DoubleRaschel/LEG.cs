/*
 * Draws one yarn leg as a short tube mesh along a single cubic Bezier curve. Initialize stores the
 * bar face, builds the mesh in 5 steps from three lines, and colours the material from the yarn,
 * fully transparent when isTransParent is set. CreateMesh picks the four control points from
 * isPile, the global treatment side, the project type and the bar face. When no case matches, the
 * points stay at the origin and the tube collapses to a point. The sweep uses the same square-ring
 * scheme as the head mesh, over one evenly split segment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
    public class LEG : MonoBehaviour
    {
        public int Layer;
        public Yarn yarn;
        public POINT link;
        public LEG_STATE ls;
        public LEG_TYPE lt;
        public bool isTransParent = false;
        public bool isTreated = false;
        public int ratio;

        [SerializeField]
        private MeshFilter meshFilter;
        [SerializeField]
        private MeshRenderer meshRenderer;
        public bool isPile;
        BarFace barFace;

        /// <summary>
        /// Needs meshFilter, meshRenderer and yarn assigned, and lines must hold at least three
        /// entries. layer sets depth as layer * 10.
        /// </summary>
        public void Initialize(List<LINE3D> lines,float layer,BarFace barFace)
        {
            this.barFace = barFace;
            meshFilter.mesh = CreateMesh(lines, 5, layer);
            // Alpha is 1 - transparency + 0.1, so transparency 0.5 gives 0.6. The sum is not
            // clamped here.
            meshRenderer.material.color = new Color(yarn.r / 255f, yarn.g / 255f, yarn.b / 255f, 1-yarn.transparency + Common.TRANSPARENT_CORRECTION_FACTOR);
            if (isTransParent)
                meshRenderer.material.color = new Color(yarn.r / 255f, yarn.g / 255f, yarn.b / 255f,0);
        }

        private Mesh CreateMesh(List<LINE3D> lines, int numPoints, float layer)
        {
            Mesh msh = new Mesh();
            msh.Clear();
            float scaleFactor = 160.0f / (Screen.dpi > 0 ? Screen.dpi : 160.0f);

            // The diameter comes from lines[0] only.
            float thickness = lines[0].D * Common.CORRECTION_FACTOR;

            List<Vector3> verts = new List<Vector3> { };
            List<int> tris = new List<int> { };
            List<Vector2> uvs = new List<Vector2> { };

            Vector3 upNormal = new Vector3(0, 0, -1);
            Vector3 p1 = Vector3.zero;
            Vector3 p2 = Vector3.zero;
            Vector3 p3 = Vector3.zero;
            Vector3 p4 = Vector3.zero;

            //z축값,-1, 즉 바로 보이는 부필
            if (!isPile)
            {
                // Non-pile legs use lines[0].p1, lines[1].p1, lines[2].p1 and lines[2].p2 at one
                // depth. With a treatment side active, only legs whose grandparent object is named
                // exactly after that side get these points, so the leg needs a parent and a
                // grandparent.
                if (TREATMENT.sideState == TREATMENT.TREATEMENT_SIDE.NONE)
                {
                    p1 = new Vector3(lines[0].p1x, lines[0].p1y, layer * 10);
                    p2 = new Vector3(lines[1].p1x, lines[1].p1y, layer * 10);
                    p3 = new Vector3(lines[2].p1x, lines[2].p1y, layer * 10);
                    p4 = new Vector3(lines[2].p2x, lines[2].p2y, layer * 10);
                }
                else if (TREATMENT.sideState == TREATMENT.TREATEMENT_SIDE.FRONT)
                {
                    if (transform.parent.parent.gameObject.name == "Front")
                    {
                        p1 = new Vector3(lines[0].p1x, lines[0].p1y, layer * 10);
                        p2 = new Vector3(lines[1].p1x, lines[1].p1y, layer * 10);
                        p3 = new Vector3(lines[2].p1x, lines[2].p1y, layer * 10);
                        p4 = new Vector3(lines[2].p2x, lines[2].p2y, layer * 10);
                    }
                }
                else if (TREATMENT.sideState == TREATMENT.TREATEMENT_SIDE.BACK)
                {
                    if (transform.parent.parent.gameObject.name == "Back")
                    {
                        p1 = new Vector3(lines[0].p1x, lines[0].p1y, layer * 10);
                        p2 = new Vector3(lines[1].p1x, lines[1].p1y, layer * 10);
                        p3 = new Vector3(lines[2].p1x, lines[2].p1y, layer * 10);
                        p4 = new Vector3(lines[2].p2x, lines[2].p2y, layer * 10);
                    }  
                }

            }
            else
            {
                // In non-Jacquard projects, pile legs run between depth 0 and layer * 10: a
                // front-face leg starts at 0 and ends at the layer depth, and a back-face leg does
                // the reverse. Jacquard projects, and any other face, keep the origin points.
                if (!(ProgramManager.mgr.simulation.project.environment.type == ProjectType.ProjectJacquard))
                {
                    // Up along -y makes the tube's height vertical, so its width spreads into
                    // depth as the leg crosses between depths.
                    upNormal = new Vector3(0, -1, 0);

                    // y_padding is 0, so only the fixed 10 lowers the third control point. For
                    // example, lines[2].p1y = 80 gives p3.y = 70.
                    int y_padding = 0;
                    if (barFace == BarFace.FaceFront)
                    {
                        p1 = new Vector3(lines[0].p1x, lines[0].p1y, 0);
                        p2 = new Vector3(lines[1].p1x, lines[1].p1y - y_padding, 0);
                        p3 = new Vector3(lines[2].p1x, lines[2].p1y - y_padding - 10, layer * 10);
                        p4 = new Vector3(lines[2].p2x, lines[2].p2y, layer * 10);
                    }
                    else if (barFace == BarFace.FaceBack)
                    {
                        p1 = new Vector3(lines[0].p1x, lines[0].p1y, layer * 10);
                        p2 = new Vector3(lines[1].p1x, lines[1].p1y - y_padding, layer * 10);
                        p3 = new Vector3(lines[2].p1x, lines[2].p1y - y_padding - 10, 0);
                        p4 = new Vector3(lines[2].p2x, lines[2].p2y, 0);
                    }
                }
                // Under treatment, pile thickness is divided by filaments * 0.1, so 20 filaments
                // halves it and 5 filaments doubles it.
                if (TREATMENT.sideState != TREATMENT.TREATEMENT_SIDE.NONE)
                {
                    thickness = thickness / (yarn.filaments * 0.1f);
                }
            }

            // Start cap over the first ring. The loop then adds 24 indices per step, which refer
            // one ring ahead.
            tris.AddRange(new int[] { 2, 1, 0, 0, 3, 2 });

            Vector3 firstp;
            Vector3 secondp;

            for (int i = 0; i < numPoints; ++i)
            {
                // Five even steps: t is 0, 0.2, 0.4, 0.6 and 0.8, and to reaches 1.0 on the last
                // step, giving 24 vertices in total.
                float t = (float)i / numPoints;
                float to = (i + 1.0f) / numPoints;

                firstp = DRMath.CalculateCubicBezierPoint(t, p1 * 0.01f, p2 * 0.01f, p3 * 0.01f, p4 * 0.01f);
                secondp = DRMath.CalculateCubicBezierPoint(to, p1 * 0.01f, p2 * 0.01f, p3 * 0.01f, p4 * 0.01f);


                Vector3 faceNormal = secondp - firstp;
                faceNormal.Normalize();

                //Left 방향벡터.
                Vector3 outsideNormal = Vector3.Cross(upNormal, faceNormal);
                outsideNormal *= thickness;
                Vector3 crossNormal = outsideNormal.normalized * (thickness / 2) * scaleFactor;

                Vector3 outTop = outsideNormal + (upNormal * thickness) + crossNormal;
                Vector3 outBottom = outsideNormal + (upNormal * -thickness) + crossNormal;
                Vector3 inTop = -outsideNormal + (upNormal * thickness) + crossNormal;
                Vector3 inBottom = -outsideNormal + (upNormal * -thickness) + crossNormal;

                int curverts = verts.Count;
                verts.AddRange(new Vector3[] { firstp + outTop, firstp + inTop, firstp + inBottom, firstp + outBottom });

                uvs.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 1) });
                tris.AddRange(new int[] { curverts + 6, curverts + 5, curverts + 1, curverts + 1, curverts + 2, curverts + 6,
                                          curverts + 7, curverts + 3, curverts + 0, curverts + 0, curverts + 4, curverts + 7,
                                          curverts + 1, curverts + 5, curverts + 4, curverts + 4, curverts + 0, curverts + 1,
                                          curverts + 3, curverts + 7, curverts + 6, curverts + 6, curverts + 2, curverts + 3});
                // The last step adds the end ring and its cap, so every index written ahead
                // resolves.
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

            msh.RecalculateNormals();
            msh.RecalculateBounds();

            return msh;
        }
    }
}
