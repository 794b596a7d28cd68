/*
 * Geometry helpers on Unity vectors: BisectPoint splits a segment by the angle-bisector ratio,
 * LineIntersection crosses two infinite lines, and BisectRect combines them to pick an inner point
 * of a quadrilateral relative to a camera position.
 */
using UnityEngine;

namespace DalvaRen.Utils
{
    public static class MathExt
    {
        /// <summary>
        /// bisection point basedd on camera
        /// A with C in right
        /// D with C in left
        /// </summary>
        public static Vector3 BisectRect(Vector3 A, Vector3 B, Vector3 C, Vector3 D, Vector3 cam)
        {
            // Each side gets the point where the bisector of the angle at cam meets it, and the
            // result is where the lines joining opposite side points cross; the Vector2 parameters
            // drop z, so the result has z 0.
            Vector3 A1 = BisectPoint(A, cam, B);
            Vector3 B1 = BisectPoint(C, cam, D);
            Vector3 C1 = BisectPoint(A, cam, D);
            Vector3 D1 = BisectPoint(B, cam, C);

            Vector2 intersection = Vector2.zero;
            LineIntersection(A1, B1, C1, D1, ref intersection);

            return intersection;
        }

        public static Vector3 BisectPoint(Vector3 A, Vector3 B, Vector3 C)
        {
            if (A == B || B == C)
                return (A + C) / 2.0f;

            Vector3 lhs = A - B;
            Vector3 rhs = C - B;

            Vector3 right = C - A;

            // Divides AC in the ratio |AB|:|CB|; for example, A=(0,0,0), B=(0,3,0) and C=(4,0,0)
            // give 3:5 and the point (1.5,0,0).
            return A + (right * lhs.magnitude) / (lhs.magnitude + rhs.magnitude);
        }

        public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 intersection)
        {

            float A1 = p2.x - p1.x, B1, C1;
            float A2 = p3.x - p4.x;

            float A1B1 = p2.y - p1.y, A2B2 = p3.y - p4.y;

            C1 = p1.x - p3.x;
            B1 = p1.y - p3.y;

            // cross product of [A_1, B_1, C_1] * [A_2, B_2, C_2]
            float b2c1 = A2B2 * C1 - A2 * B1;

            // The result is p1 + t(p2 - p1) with t = b2c1 / d; for example, (0,0)-(2,2) against
            // (0,2)-(2,0) gives t = -4/-8 = 0.5 and the point (1,1), and for parallel lines d is
            // 0.
            float d = A1B1 * A2 - A1 * A2B2;

            float num = b2c1 * A1;
            intersection.x = p1.x + num / d;

            num = b2c1 * A1B1;
            intersection.y = p1.y + num / d;

            return true;
        }
    }
}
