/*
 * Static geometry and number helpers: Bernstein-form evaluation of Bezier curves with three, four
 * or five control points, a four-slot point array seeded with two endpoints, a yarn
 * denier-to-diameter estimate, and gcd/lcm for positive integers that return -1 when either input
 * is not positive.
 */
using UnityEngine;

public class DRMath : MonoBehaviour
{
    public static Vector3 CalculatePentaBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        // Here u is t², tt is t³ and ttt is t⁴, while u2, uu2, uuu2 and u4 are powers of (1 - t).
        // The sum uses the degree-four weights 1, 4, 6, 4, 1, so t = 0 gives p0 and t = 1 gives
        // p4.
        float u = t * t;
        float tt = u * t;
        float ttt = tt * t;
        float u2 = 1.0f - t;
        float uu2 = u2 * u2;
        float uuu2 = uu2 * u2;
        float u4 = uuu2 * u2;

        Vector3 p = u4 * p0;
        p += 4 * uuu2 * t * p1;
        p += 6 * uu2 * u * p2;
        p += 4 * u2 * tt * p3;
        p += ttt * p4;

        return p;
    }

    public static Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1.0f - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0;
        p += 3 * uu * t * p1;
        p += 3 * u * tt * p2;
        p += ttt * p3;

        return p;
    }

    public static Vector3 CalculateQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
    {
        float u = 1.0f - t;
        float tt = t * t;
        float uu = u * u;

        Vector3 p = uu * p0;
        p += 2 * u * t * p1;
        p += tt * p2;

        return p;
    }

    public static Vector3[] CalculateNurbsPoint(Vector3 p0, Vector3 p1)
    {
        // Only the two end slots are filled, so slots 1 and 2 keep the default Vector3.zero.
        Vector3[] p = new Vector3[4];
        p[0] = p0;
        p[3] = p1;

        return p;
    }

    public static float DenierToDiameter(float denier, int filament)
    {
        float density = 1.38f;
        // Mathf.Log is the natural log, so for filament 1 the result is 0 and K = 2. Filament 0
        // gives negative infinity, which the clamp turns into 0.
        float K = Mathf.Log(filament);
        if (K < 0) K = 0;
        K = 2.0f + 3.0f * K;
        // Example: denier 75 and filament 1 give K = 2 and 2·sqrt(150 / 3,899,880) ≈ 0.0124.
        float diameter = 2.0f * Mathf.Sqrt((denier * K) / (density * 3.14f * 9000.0f * 100.0f));
        return diameter;
    }

    // return < 0 : Invalid integer input, 0 < return value : lcd
    public static int lcd(int a, int b)
    {
        if (a <= 0 || b <= 0) { return -1; }
        // Example: lcd(4, 6) = 24 / gcd(4, 6) = 24 / 2 = 12.
        return (a * b) / gcd(a, b);
    }

    // return < 0 : Invalid integer input, 0 < return value : gcd
    public static int gcd(int a, int b)
    {
        if (a <= 0 || b <= 0) { return -1; }
        // Euclid's loop: for gcd(4, 6) the pairs (a, b) go (6, 4), (4, 2), (2, 0), and the result
        // is 2.
        while (b != 0)
        {
            int r = b;
            b = a % b;
            a = r;
        }
        return a;
    }
}
