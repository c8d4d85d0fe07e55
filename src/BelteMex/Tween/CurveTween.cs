/*
 * Curve-shaped tween values: component i of the result goes from from_i to to_i along Curves[i],
 * evaluated at linear progress t (0..1). A colour uses Curves[0..3] for r, g, b, a.
 */
using System;
using UnityEngine;

namespace BelteMex.Tween
{
    [Serializable]
    public class CurveTween
    {
        public AnimationCurve[] Curves;

        float curve(int i, float from, float to, float t)
        {
            return from + (to - from) * Curves[i].Evaluate(t);
        }

        public float Curve(float from, float to, float t)
        {
            return curve(0, from, to, t);
        }

        public Vector2 Curve2(Vector2 from, Vector2 to, float t)
        {
            return new Vector2(curve(0, from.x, to.x, t), curve(1, from.y, to.y, t));
        }

        public Vector3 Curve3(Vector3 from, Vector3 to, float t)
        {
            return new Vector3(curve(0, from.x, to.x, t), curve(1, from.y, to.y, t), curve(2, from.z, to.z, t));
        }

        public Vector4 Curve4(Vector4 from, Vector4 to, float t)
        {
            return new Vector4(curve(0, from.x, to.x, t), curve(1, from.y, to.y, t), curve(2, from.z, to.z, t), curve(3, from.w, to.w, t));
        }

        public Color CurveC(Color from, Color to, float t)
        {
            return new Color(curve(0, from.r, to.r, t), curve(1, from.g, to.g, t), curve(2, from.b, to.b, t), curve(3, from.a, to.a, t));
        }
    }
}
