/*
 * Shared plain data types and enums for the simulation. They cover line segments that become yarn
 * meshes, integer grid points, course records, leg and head states, and yarn classifications.
 */
using DoubleRaschel;

/// <summary>
/// SLEG.CreateMesh takes D of the first entry as the tube thickness, and the p1/p2 endpoints of the
/// first three entries as the curve's points.
/// </summary>
public struct LINE3D
{
    public float Layer;
    public float D;
    public float p1x;
    public float p1y;
    public float p2x;
    public float p2y;
    public Yarn yarn;
}

namespace DoubleRaschel
{
    public enum BarFace
    {
        FaceFront = 0,
        FacePile,
        FaceBack,
        FaceMax
    }

    public enum BarType
    {
        BarTricot = 0,
        BarRaschel,
        BarPile,
        BarJacquard,
        BarGroup
    }

    public struct Course
    {
        public int y;
        public int x1;
        public int x2;
        public bool isLoop;
        public bool isShearing;
        public bool isForce;
        public bool isRaise;
        public int runin;
        public int defmmrack;
        public int mmarack;
    }

    public enum HEAD_TYPE
    {
        L_HEAD = 0,
        O_HEAD,
        R_HEAD
    };

    /// <summary>
    /// OctopusSet skips NO_LEG legs when relaxing positions, and adds a fixed weight of 70 for
    /// either FORCE state.
    /// </summary>
    public enum LEG_STATE
    {
        NO_LEG = 0,
        NORMAL_LEG,
        TOP_LEG,
        BOTTOM_LEG,
        TOP_LEG_FORCE,
        BOTTOM_LEG_FORCE
    };

    public enum LEG_TYPE
    {
        LL_LEG = 0,
        LR_LEG,
        RL_LEG,
        RR_LEG
    };

    /// <summary>
    /// Integer grid coordinate used for leg links; OctopusSet wraps both components into its grid
    /// before looking up a cell.
    /// </summary>
    public struct POINT
    {
        public int x;
        public int y;
    }

    public enum ProjectType
    {
        ProjectTricot = 0,
        ProjectDoubleRaschel,
        ProjectJacquard
    }

    public enum SLEG_TYPE
    {
        LL_SLEG = 0,
        L_SLEG,
        C_SLEG,
        R_SLEG,
        RR_SLEG
    }

    public struct Threading
    {
        public bool type;
        public int count;
        public int yarnIndex;
        public bool transparent;
    }

    public enum YarnMaterial
    {
        YarnMaterial_None = 0,
        YarnMaterial_P,
        YarnMaterial_N,
        YarnMaterial_Spandex,
        YarnMaterial_Cotton
    }

    public enum YarnType
    {
        YarnType_None = 0,
        YarnType_SD,
        YarnType_FD,
        YarnType_CD,
        YarnType_SPK,
        YarnType_BRT,
        YarnType_PDD,
        YarnType_SDY,
        YarnType_AMT
    }
}
