/*
 * Turns a grid of DoubleRaschel octopus cells into lists of LINE3D segments and hands them to each
 * cell's Render_Head, Render_Leg and Render_SLeg. Draw copies scale settings from the
 * SimulationContext into fields, then makes two passes over the grid. The first pass gives each
 * used cell an offset (plusX, plusY) at right angles to the line from the cell above it, with
 * random jitter. The second pass calls MappingOctopus, which reads those offsets through
 * GetOctopus, so the passes must stay in this order. plusZ is kept across calls: each Draw on
 * FaceBack adds to it, and every render depth includes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimulationRender
{
    public int m_nOneRepeatWidth;	//무늬의 폭[pixels]
    public int m_nOneRepeatHeight;	//무늬의 높이[pixels]
    public int m_nFuzz;	//모([%])

    /// <summary>
    /// Multiplies every yarn diameter D, so a larger zoom draws thicker lines and wider loop
    /// shoulders.
    /// </summary>
    public int m_nZoom;	//크기[pixels]
    public bool m_bColoronColor;	//회색효과(Black and White)
    public bool m_bRandomness;	//군일도

    public int m_nTempMaxLayer;

    //field
    private float plusZ;
    /// <summary>
    /// Set by each Draw and forwarded unchanged to Render_Leg and Render_SLeg; heads do not receive
    /// it.
    /// </summary>
    private DoubleRaschel.BarFace barFace;

    /// <summary>
    /// Returns (-ly, lx), the direction from (sx, sy) to (x, y) turned a quarter turn anticlockwise
    /// and not normalised, so its length equals the segment's length; e.g. s=(0,0) and (x,y)=(3,4)
    /// give r=(-4,3).
    /// </summary>
    void FindNormalVector(float sx, float sy, float x, float y, ref float rx, ref float ry)
    {
        float lx, ly;
        lx = x - sx;
        ly = y - sy;

        rx = -ly;
        ry = lx;
    }

    public void	Draw(DoubleRaschel.OctopusSet OctoSet, SimulationContext context, DoubleRaschel.BarFace barFace)
    {
        this.barFace = barFace;

        //SimulationContext로 부터 변수 입력 받음
        if (barFace == DoubleRaschel.BarFace.FaceBack)
            plusZ += DoubleRaschel.Common.PILE_HEIGHT * DoubleRaschel.Common.PILE_CORRECTION_FACTOR;

        // realDistX is truncated to int before it is multiplied, so 2.7 counts as 2.
        m_nOneRepeatWidth	=	OctoSet.nWidth * (int)context.realDistX;
        m_nOneRepeatHeight	=	OctoSet.nHeight * (int)context.realDistY;
        // nSubZoom counts tenths, and the sum is truncated toward zero; e.g. nZoom 3 and nSubZoom
        // 5 give 3.5, stored as 3.
        m_nZoom				=	(int)(context.nZoom + context.nSubZoom / 10.0f);
        m_nFuzz				=	context.nFuzz;
        m_bColoronColor = true;

        m_nTempMaxLayer		=	OctoSet.m_nBarMax;

        int nWidth = OctoSet.nWidth;
        int nHeight = OctoSet.nHeight;

        //set normal vector
        for(int i=0; i<nWidth; i++)
        {
            for(int j=0; j<nHeight; j++)
            {	DoubleRaschel.Octopus p = OctoSet.GetOctopus(i,j);
                // q is the cell one row up (j-1), and the offset of p is taken from the line q to
                // p.
                DoubleRaschel.Octopus q = OctoSet.GetOctopus(i,j-1);
                // A cell is skipped if it or its upper neighbour is unused, and its plusX and
                // plusY are then not set in this pass.
                if(!p.used)		continue;
                float	x	=	OctoSet.FindRealPosX(p,i);
                float	y	=	OctoSet.FindRealPosY(p,j);
                if(!q.used)		continue;
                {
                    // The jitter is uniform in [0, floor(1 + fuzz*nFuzz)], shifted down by half of
                    // fuzz*nFuzz and divided by 100; e.g. zoom 2 and nFuzz 10 give fuzz 24.6,
                    // product 246, raw range [-123, 124], so about ±1.2. With nFuzz 0 a shift of
                    // up to 0.01 still remains.
                    float	fuzz	= 	12.3f * m_nZoom;
                    float	sx		=	OctoSet.FindRealPosX(q,i) + (Random.Range(0f, (int)(1+fuzz*m_nFuzz)) - fuzz * m_nFuzz /2) / 100.0f;
                    float	sy		=	OctoSet.FindRealPosY(q,j - 1) + (Random.Range(0f, (int)(1+fuzz*m_nFuzz)) - fuzz * m_nFuzz /2) / 100.0f;
                    float	norx	=	0, nory	=	0;
                    // The jittered position of q is the start of the line, so the normal swings
                    // slightly on every Draw.
                    FindNormalVector(sx, sy, x, y, ref norx, ref nory);
                    // The normal is scaled by 0.05 to 0.25 as head_wideness of the upper cell goes
                    // from 0 to 1; because the normal is not normalised, the offset also grows
                    // with the distance between the rows.
                    p.plusX	= 	norx * (0.05f + (0.2f) * q.head_wideness);
                    p.plusY	= 	nory * (0.05f + (0.2f) * q.head_wideness);
                }
            }
        }

        // Second pass: the offsets set above are complete here, so each cell can read its
        // neighbours' offsets.
        for(int i=0; i<nWidth; i++)
        {
            for(int j=0; j<nHeight; j++)
            {	DoubleRaschel.Octopus p = OctoSet.GetOctopus(i,j);
                if(!p.used)		continue;
                MappingOctopus(OctoSet,p,i,j);
            }
        }
    }

    /// <summary>
    /// Builds the geometry for one used cell: heads span from this cell to the cell below (j+1),
    /// legs run to the cell in leg.link, and SLEGs run between points on this cell's row and on its
    /// link's row.
    /// </summary>
    void MappingOctopus(DoubleRaschel.OctopusSet OctoSet, DoubleRaschel.Octopus octo, int i, int j)
    {
        DoubleRaschel.LEG	leg	=	null;
        DoubleRaschel.HEAD	head	=	null;

        float	lox		=	OctoSet.FindRealPosX(octo,i);
        float	loy		=	OctoSet.FindRealPosY(octo,j);

        float		max_stack	=	0;

        // One entry per bar; head.Layer indexes this list, so each head layer must lie in [0,
        // m_nBarMax).
        List<float>	layer_stack	=	new List<float>();

        for(int z=0; z<OctoSet.m_nBarMax; z++)
            layer_stack.Add(0);

        if(octo.hasHead)
        {

            //layer_stack 은 layer 순서대로 헤드의 높이임
            // Layer는 반드서 head,leg의 z값임
            for(int o=0; o<octo.ListOfHead.Count; o++)
            {
                head	=	octo.ListOfHead[o];
                // The first head met on each layer gets the next height, in steps of 4 by order of
                // discovery; e.g. heads on layers 2, 0, 2 give layer_stack[2]=4 and
                // layer_stack[0]=8, and the heads are drawn at 3 and 7. Transparent heads also
                // take a height here.
                if(layer_stack[head.Layer]==	0)
                {
                    max_stack	+=	4;
                    layer_stack[head.Layer]	=	max_stack;
                }
            }

            for (int o = 0; o < octo.ListOfHead.Count; o++)
            {
                head = octo.ListOfHead[o];
                if (head.isTransParent) continue;

                // The cell below is the same for every head, and a head is drawn only when that
                // cell is used.
                DoubleRaschel.Octopus	Next_Octo		=	OctoSet.GetOctopus(i,j+1);
                float 	Next_Octo_X = OctoSet.FindRealPosX(Next_Octo,i); 
                float 	Next_Octo_Y = OctoSet.FindRealPosY(Next_Octo,j+1); 

                if(Next_Octo.used)
                {
                    // x1/x2 are the cell below minus and plus its offset, and x3/x4 are this cell
                    // minus and plus its offset, so a head is anchored on both sides of both
                    // cells.
                    MappingHead(octo, head,
                                Next_Octo_X - Next_Octo.plusX,	Next_Octo_Y - Next_Octo.plusY,
                                Next_Octo_X + Next_Octo.plusX,	Next_Octo_Y + Next_Octo.plusY,
                                lox - octo.plusX, loy - octo.plusY,
                                lox + octo.plusX, loy + octo.plusY,
                                head.Layer, head.ht , (layer_stack[head.Layer] -1));
                }
            }
        }

        for(int o=0;o<octo.ListOfLeg.Count;o++){
            leg		=	octo.ListOfLeg[o];
            if(leg.ls == DoubleRaschel.LEG_STATE.NO_LEG)
                continue;
            if(leg.isTransParent) continue;

            DoubleRaschel.Octopus Next_Octo;
            float 	Next_Octo_X; float 	Next_Octo_Y;

            // leg.link gives the grid coordinates of the cell the leg ends at.
            Next_Octo = OctoSet.GetOctopus(leg.link.x,leg.link.y); 
            Next_Octo_X = OctoSet.FindRealPosX(Next_Octo,leg.link.x);
            Next_Octo_Y = OctoSet.FindRealPosY(Next_Octo,leg.link.y);

            // The first letter of the leg type picks this cell's side and the second picks the
            // target's side: R adds the offset, L subtracts it. Any other type draws nothing.
            switch(leg.lt)
            {
                case DoubleRaschel.LEG_TYPE.RR_LEG:
                    MappingLeg(octo,leg,
                               lox + octo.plusX,	loy + octo.plusY,
                               Next_Octo_X + Next_Octo.plusX,	Next_Octo_Y + Next_Octo.plusY,
                               leg.Layer,leg.ls);
                    break;
                case DoubleRaschel.LEG_TYPE.RL_LEG:
                    MappingLeg(octo,leg,
                               lox + octo.plusX,	loy + octo.plusY,
                               Next_Octo_X - Next_Octo.plusX,	Next_Octo_Y - Next_Octo.plusY,
                               leg.Layer,leg.ls);
                    break;
                case DoubleRaschel.LEG_TYPE.LR_LEG:
                    MappingLeg(octo,leg,
                               lox - octo.plusX,	loy - octo.plusY,
                               Next_Octo_X + Next_Octo.plusX,	Next_Octo_Y + Next_Octo.plusY,
                               leg.Layer,leg.ls);
                    break;
                case DoubleRaschel.LEG_TYPE.LL_LEG:
                    MappingLeg(octo,leg,
                               lox - octo.plusX,	loy - octo.plusY,
                               Next_Octo_X - Next_Octo.plusX,	Next_Octo_Y - Next_Octo.plusY,
                               leg.Layer,leg.ls);
                    break;
                default:
                    break;
            }
        }

        DoubleRaschel.Octopus Curr_Octo;
        DoubleRaschel.Octopus Left_Octo;
        float curr_x,	left_x,		curr_y,		left_y;

        Curr_Octo = OctoSet.GetOctopus(i,j);
        Left_Octo = OctoSet.GetOctopus(i-1,j);
        curr_x=0;	left_x=0;	curr_y=0;	left_y=0;

        // If the left neighbour is unused the left point collapses onto the current one, so every
        // SLEG type then yields the current position.
        if(Left_Octo.used)
        {
            curr_x = OctoSet.FindRealPosX(Curr_Octo, i);
            curr_y = OctoSet.FindRealPosY(Curr_Octo, j);
            left_x = OctoSet.FindRealPosX(Left_Octo, i-1);
            left_y = OctoSet.FindRealPosY(Left_Octo, j);
        }
        else
        {
            curr_x = OctoSet.FindRealPosX(Curr_Octo, i);
            curr_y = OctoSet.FindRealPosY(Curr_Octo, j);
            left_x = curr_x;
            left_y = curr_y;
        }

        for(int o=0;o<octo.ListOfSLeg.Count;o++)
        {
            DoubleRaschel.SLEG sleg	=	octo.ListOfSLeg[o];
            if(sleg.ls == DoubleRaschel.LEG_STATE.NO_LEG)
                continue;
            if(sleg.isTransParent) continue;

            DoubleRaschel.Octopus Next_Curr_Octo;
            DoubleRaschel.Octopus Next_Left_Octo;
            float	Next_curr_x,	Next_left_x,		Next_curr_y,		Next_left_y;

            Next_Curr_Octo = OctoSet.GetOctopus(sleg.link.x,sleg.link.y);
            // The link target gets the same left-neighbour fallback as the current cell.
            Next_Left_Octo = OctoSet.GetOctopus(sleg.link.x-1,sleg.link.y);

            if(Next_Left_Octo.used)
            {
                Next_curr_x = OctoSet.FindRealPosX(Next_Curr_Octo, sleg.link.x);
                Next_curr_y = OctoSet.FindRealPosY(Next_Curr_Octo, sleg.link.y);
                Next_left_x = OctoSet.FindRealPosX(Next_Left_Octo, sleg.link.x-1);
                Next_left_y = OctoSet.FindRealPosY(Next_Left_Octo, sleg.link.y);
            }
            else
            {
                Next_curr_x = OctoSet.FindRealPosX(Next_Curr_Octo, sleg.link.x);
                Next_curr_y = OctoSet.FindRealPosY(Next_Curr_Octo, sleg.link.y);
                Next_left_x = Next_curr_x;
                Next_left_y = Next_curr_y;
            }

            // A coordinate stays 0 if its SLEG type matches none of the five cases below.
            float CL_x=0;	float C_x=0;	float CR_x=0;	float NCL_x=0;	float NC_x=0;	float NCR_x=0;
            float CL_y=0;	float C_y=0;	float CR_y=0;	float NCL_y=0;	float NC_y=0;	float NCR_y=0;
            // slt1 picks a point on the segment from the current position (LL) to the left
            // neighbour (RR) at 0, 0.2, 0.5, 0.8 or 1 of the way; e.g. curr_x 10 and left_x 0 with
            // L_SLEG give 8.
            switch(sleg.slt1)
            {
                case DoubleRaschel.SLEG_TYPE.LL_SLEG:
                    CL_x=curr_x;
                    CL_y=curr_y;
                    break;
                case DoubleRaschel.SLEG_TYPE.L_SLEG:
                    CL_x=0.8f*curr_x + 0.2f*left_x;
                    CL_y=0.8f*curr_y + 0.2f*left_y;
                    break;
                case DoubleRaschel.SLEG_TYPE.C_SLEG:
                    CL_x=(curr_x + left_x)*0.50f;
                    CL_y=(curr_y + left_y)*0.50f;
                    break;
                case DoubleRaschel.SLEG_TYPE.R_SLEG:
                    CL_x=0.2f*curr_x + 0.8f*left_x;
                    CL_y=0.2f*curr_y + 0.8f*left_y;
                    break;
                case DoubleRaschel.SLEG_TYPE.RR_SLEG:
                    CL_x=left_x;
                    CL_y=left_y;
                    break;
            }

            // slt2 does the same on the link target's row.
            switch(sleg.slt2)
            {
                case DoubleRaschel.SLEG_TYPE.LL_SLEG:
                    CR_x=Next_curr_x;
                    CR_y=Next_curr_y;
                    break;
                case DoubleRaschel.SLEG_TYPE.L_SLEG:
                    CR_x=0.8f*Next_curr_x+0.2f*Next_left_x;
                    CR_y=0.8f*Next_curr_y+0.2f*Next_left_y;
                    break;
                case DoubleRaschel.SLEG_TYPE.C_SLEG:
                    CR_x=(Next_curr_x + Next_left_x)*0.50f;
                    CR_y=(Next_curr_y + Next_left_y)*0.50f;
                    break;
                case DoubleRaschel.SLEG_TYPE.R_SLEG:
                    CR_x=0.2f*Next_curr_x+0.8f*Next_left_x;
                    CR_y=0.2f*Next_curr_y+0.8f*Next_left_y;
                    break;
                case DoubleRaschel.SLEG_TYPE.RR_SLEG:
                    CR_x=Next_left_x;
                    CR_y=Next_left_y;
                    break;
            }

            MappingSLeg(octo,sleg,
                        CL_x,	CL_y,
                        CR_x,	CR_y,
                        sleg.Layer,sleg.ls);
        }
    }

    /// <summary>
    /// Draws one head as a loop: from an apex above the midpoint of x1 and x2 it goes out to two
    /// shoulders, then down to x4 on one side and x3 on the other. The segments are split over five
    /// lists for Render_Head.
    /// </summary>
    void MappingHead(	DoubleRaschel.Octopus Octo, DoubleRaschel.HEAD	head,
        float		x1,		float		y1,		float		x2,		float	y2,
        float		x3,		float		y3,		float		x4,		float	y4,
        float		Layer, DoubleRaschel.HEAD_TYPE ht
        ,float		head_stack	//쌓여진 높이, Z value
    )
    {
        List<LINE3D> l = new List<LINE3D>();
        List<LINE3D> r = new List<LINE3D>();

        List<LINE3D> l1 = new List<LINE3D>();
        List<LINE3D> l2 = new List<LINE3D>();
        List<LINE3D> l3 = new List<LINE3D>();

        // Yarn diameter converted to dots and scaled by zoom; it is the line width and also pushes
        // the shoulders outward.
        float		D	=	DRMath.DenierToDiameter(head.yarn.thickness, head.yarn.filaments) * DoubleRaschel.Common.DOT_PER_CM * m_nZoom;

        // Heads on higher layers are drawn larger: layer 0 gives 0.8, layer 1 gives 1.0 and layer
        // 2 gives 1.2.
        float		H		=	0.8f + 0.2f * Layer;

        // R_HEAD sends both lower ends to x4 and L_HEAD sends both to x3; other types keep the two
        // apart.
        switch(ht)
        {
            case DoubleRaschel.HEAD_TYPE.R_HEAD:
                x3	=	x4;	y3	=	y4;
                break;
            case DoubleRaschel.HEAD_TYPE.L_HEAD:
                x4	=	x3;	y4	=	y3;
                break;
        }

        // Vector from the midpoint of the lower pair up to the midpoint of the upper pair; the
        // apex and shoulders move along it.
        float	cross_x		=	0.5f * (x1+x2) - 0.5f * (x3+x4);
        float	cross_y		=	0.5f * (y1+y2) - 0.5f * (y3+y4);

        // Half the vector from x2 to x1, so base (x2 + dist) is the midpoint of x1 and x2.
        float	dist_x	=	0.5f * (x1-x2);
        float	dist_y	=	0.5f * (y1-y2);

        // Vectors from each lower end up to the upper midpoint; the shoulders drop halfway along
        // them.
        float	diff_x1	=	0.5f * (x1+x2) - x3;
        float	diff_y1	=	0.5f * (y1+y2) - y3;

        float	diff_x2	=	0.5f * (x1+x2) - x4;
        float	diff_y2	=	0.5f * (y1+y2) - y4;


        float	base_x	=	x2 + dist_x;
        float	base_y	=	y2 + dist_y;

        float	template_d = Mathf.Sqrt(dist_x*dist_x + dist_y*dist_y);

        float normal_x, normal_y;
        // When x1 equals x2 there is no direction to spread along, so the D-based outward push is
        // dropped instead of dividing by zero.
        if(template_d == 0)
        {
            normal_x = 0;
            normal_y = 0;
        }
        else
        {
            normal_x	=	dist_x / template_d;
            normal_y	=	dist_y / template_d;
        }

        {
            // LINE3D is a struct, so each Add copies the current fields and the same local can be
            // reused for the next segment.
            LINE3D line;
            line.Layer	=	Layer;

            line.D	=	D;

            // Apex: e.g. x1=10, x2=0, y1=y2=10, x3=x4=5, y3=y4=0 at layer 0 give cross (0,10),
            // dist (5,0), base (5,10) and apex (5, 11.6).
            line.p1x	=	base_x + cross_x*0.2f*H;
            line.p1y	=	base_y + cross_y*0.2f*H;
            // Shoulder on the x2 side: 80% of the half-width out along dist, pushed further out by
            // 0.2 D.
            line.p2x	=	base_x + cross_x*0.1f*H - dist_x*0.8f*H - 0.2f * D * normal_x * H;
            line.p2y	=	base_y + cross_y*0.1f*H - dist_y*0.8f*H - 0.2f * D * normal_y * H;

            line.yarn	= head.yarn;
            l.Add(line);


            line.p1x	=	base_x + cross_x*0.1f*H - dist_x*0.8f*H - 0.2f * D * normal_x * H;
            line.p1y	=	base_y + cross_y*0.1f*H - dist_y*0.8f*H - 0.2f * D * normal_y * H;
            // Outermost point on the x2 side, at the full half-width plus 0.3 D.
            line.p2x	=	base_x - dist_x * H - 0.3f * D * normal_x * H;
            line.p2y	=	base_y - dist_y * H - 0.3f * D * normal_y * H;

            line.yarn	= head.yarn;
            l1.Add(line);


            line.p1x	=	base_x - dist_x * H - 0.3f * D * normal_x * H;
            line.p1y	=	base_y - dist_y * H - 0.3f * D * normal_y * H;
            // Halfway down from the upper midpoint toward x4, still held out by half the
            // half-width.
            line.p2x	=	base_x - diff_x2*0.5f - dist_x*0.5f*H - 0.2f * D * normal_x * H;
            line.p2y	=	base_y - diff_y2*0.5f - dist_y*0.5f*H - 0.2f * D * normal_y * H;

            line.yarn	= head.yarn;
            l3.Add(line);


            line.p1x	=	base_x - diff_x2*0.5f - dist_x*0.5f*H - 0.2f * D * normal_x * H;
            line.p1y	=	base_y - diff_y2*0.5f - dist_y*0.5f*H - 0.2f * D * normal_y * H;
            line.p2x	=	x4;
            line.p2y	=	y4;

            line.yarn	= head.yarn;
            l3.Add(line);
        }



        {
            // Mirror image of the block above, on the x1 side, ending at x3.
            LINE3D line;
            line.Layer	=	Layer;

            line.D	=	D;

            line.p1x	=	base_x + cross_x*0.2f*H;
            line.p1y	=	base_y + cross_y*0.2f*H;
            line.p2x	=	base_x + cross_x*0.1f*H + dist_x*0.8f*H + 0.2f *D * normal_x * H;
            line.p2y	=	base_y + cross_y*0.1f*H + dist_y*0.8f*H + 0.2f * D * normal_y * H;

            line.yarn	= head.yarn;
            l.Add(line);


            line.p1x	=	base_x + cross_x*0.1f*H + dist_x*0.8f*H + 0.2f *D * normal_x * H;
            line.p1y	=	base_y + cross_y*0.1f*H + dist_y*0.8f*H + 0.2f * D * normal_y * H;
            line.p2x	=	base_x + dist_x * H + 0.3f *D * normal_x * H;
            line.p2y	=	base_y + dist_y * H + 0.3f *D * normal_y * H;

            line.yarn	= head.yarn;
            r.Add(line);


            line.p1x	=	base_x + dist_x * H + 0.3f *D * normal_x * H;
            line.p1y	=	base_y + dist_y * H + 0.3f *D * normal_y * H;
            line.p2x	=	base_x - diff_x1*0.5f + dist_x*0.5f*H + 0.2f * D * normal_x * H;
            line.p2y	=	base_y - diff_y1*0.5f + dist_y*0.5f*H + 0.2f * D * normal_y * H;

            line.yarn	= head.yarn;
            l2.Add(line);


            line.p1x	=	base_x - diff_x1*0.5f + dist_x*0.5f*H + 0.2f * D * normal_x * H;
            line.p1y	=	base_y - diff_y1*0.5f + dist_y*0.5f*H + 0.2f * D * normal_y * H;
            line.p2x	=	x3;
            line.p2y	=	y3;

            line.yarn	= head.yarn;
            l2.Add(line);
        }

        // head_stack puts stacked heads at different depths, and plusZ shifts the whole face.
        Octo.Render_Head(head, l, r, l1, l2, l3, head_stack + plusZ);
    }

    /************************************************/
    /* Object	: MappingLeg						*/
    /* Description	:	위치 정보를 받아서			*/
    /*					3개의 선분을 만드는 함수	*/
    /************************************************/
    void MappingLeg( 	DoubleRaschel.Octopus Octo, DoubleRaschel.LEG leg,
        float		ox,		float		oy,		float		sx,		float		sy,
        float		layer,DoubleRaschel.LEG_STATE ls)
    {
        // Splits the path from (ox, oy) to (sx, sy) at 10% and 90%; e.g. o=(0,0) and s=(10,0) give
        // the points 0, 1, 9 and 10.
        List<LINE3D> l	=	new List<LINE3D>();

        // Same diameter rule as in MappingHead, from this leg's yarn.
        float		D	=	DRMath.DenierToDiameter(leg.yarn.thickness, leg.yarn.filaments) * DoubleRaschel.Common.DOT_PER_CM * m_nZoom;
        {
            LINE3D	line;

            line.Layer	=	layer;
            line.D	=	D;

            line.p1x	=	ox;
            line.p1y	=	oy;
            line.p2x	=	sx*0.1f + ox*0.9f;
            line.p2y	=	sy*0.1f + oy*0.9f;

            line.yarn	=	leg.yarn;

            l.Add(line);

        }
        // All three LEG_STATE branches add the same middle segment here.
        if(ls == DoubleRaschel.LEG_STATE.TOP_LEG || ls == DoubleRaschel.LEG_STATE.TOP_LEG_FORCE)
        {
            LINE3D	line;

            line.Layer = layer;
            line.D = D;

            line.p1x = sx*0.1f + ox*0.9f;
            line.p1y	=	sy*0.1f + oy*0.9f;
            line.p2x	=	ox*0.1f + sx*0.9f;
            line.p2y	=	oy*0.1f + sy*0.9f;

            line.yarn	=	leg.yarn;

            l.Add(line);
        }
        else if(ls == DoubleRaschel.LEG_STATE.BOTTOM_LEG || ls == DoubleRaschel.LEG_STATE.BOTTOM_LEG_FORCE)
        {
            LINE3D line;

            line.Layer		=	layer;
            line.D			=	D;

            line.p1x		=	sx*0.1f + ox*0.9f;
            line.p1y		=	sy*0.1f + oy*0.9f;
            line.p2x		=	ox*0.1f + sx*0.9f;
            line.p2y		=	oy*0.1f + sy*0.9f;

            line.yarn		=	leg.yarn;

            l.Add(line);
        }
        else
        {
            LINE3D	line;

            line.Layer	=	layer;
            line.D	=	D;

            line.p1x	=	sx*0.1f + ox*0.9f;
            line.p1y	=	sy*0.1f + oy*0.9f;
            line.p2x	=	ox*0.1f + sx*0.9f;
            line.p2y	=	oy*0.1f + sy*0.9f;

            line.yarn	=	leg.yarn;

            l.Add(line);
        }
        {
            LINE3D	line;

            line.Layer	=	layer;
            line.D	=	D;

            line.p1x	=	ox*0.1f + sx*0.9f;
            line.p1y	=	oy*0.1f + sy*0.9f;
            line.p2x	=	sx;
            line.p2y	=	sy;

            line.yarn	=	leg.yarn;

            l.Add(line);
        }

        // Depth is the leg's layer plus plusZ, so each bar layer draws at its own depth.
        Octo.Render_Leg(leg, l, layer + plusZ, barFace);
    }

    void MappingSLeg( 	DoubleRaschel.Octopus Octo, DoubleRaschel.SLEG	Sleg,
        float		ox,		float		oy,		float		sx,		float		sy,
        float		layer,	DoubleRaschel.LEG_STATE	ls	)
    {
        List<LINE3D> l	=	new List<LINE3D>();

        // Diameter from the SLEG's own yarn, scaled as for legs and heads.
        float		D	=	DRMath.DenierToDiameter(Sleg.yarn.thickness, Sleg.yarn.filaments) *
            DoubleRaschel.Common.DOT_PER_CM * m_nZoom;
        {
            LINE3D	line;

            line.Layer	=	layer;
            line.D	=	D;

            // The first segment covers 10% of the way from the point chosen by slt1.
            line.p1x	=	ox;
            line.p1y	=	oy;
            line.p2x	=	sx*0.1f + ox*0.9f;
            line.p2y	=	sy*0.1f + oy*0.9f;

            line.yarn		=	Sleg.yarn;

            l.Add(line);

        }
        // As in MappingLeg, each state adds the same middle segment.
        if(ls == DoubleRaschel.LEG_STATE.TOP_LEG || ls == DoubleRaschel.LEG_STATE.TOP_LEG_FORCE)
        {
            LINE3D	line;

            line.Layer = layer;
            line.D = D;

            line.p1x = sx*0.1f + ox*0.9f;
            line.p1y	=	sy*0.1f + oy*0.9f;
            line.p2x	=	ox*0.1f + sx*0.9f;
            line.p2y	=	oy*0.1f + sy*0.9f;

            line.yarn	=	Sleg.yarn;

            l.Add(line);
        }
        else if(ls == DoubleRaschel.LEG_STATE.BOTTOM_LEG || ls == DoubleRaschel.LEG_STATE.BOTTOM_LEG_FORCE)
        {
            LINE3D line;

            line.Layer		=	layer;
            line.D			=	D;

            line.p1x		=	sx*0.1f + ox*0.9f;
            line.p1y		=	sy*0.1f + oy*0.9f;
            line.p2x		=	ox*0.1f + sx*0.9f;
            line.p2y		=	oy*0.1f + sy*0.9f;

            line.yarn		=	Sleg.yarn;

            l.Add(line);
        }
        else
        {
            LINE3D	line;

            line.Layer	=	layer;
            line.D	=	D;

            line.p1x	=	sx*0.1f + ox*0.9f;
            line.p1y	=	sy*0.1f + oy*0.9f;
            line.p2x	=	ox*0.1f + sx*0.9f;
            line.p2y	=	oy*0.1f + sy*0.9f;

            line.yarn	=	Sleg.yarn;

            l.Add(line);
        }
        {
            LINE3D	line;

            line.Layer	=	layer;
            line.D	=	D;

            line.p1x	=	ox*0.1f + sx*0.9f;
            line.p1y	=	oy*0.1f + sy*0.9f;
            // The path ends at the point chosen by slt2 on the link target's row.
            line.p2x	=	sx;
            line.p2y	=	sy;

            line.yarn	=	Sleg.yarn;

            l.Add(line);
        }

        // Like legs, the depth is the layer plus plusZ, and the stored barFace is forwarded.
        Octo.Render_SLeg(Sleg, l, layer + plusZ, barFace);
    }

}
