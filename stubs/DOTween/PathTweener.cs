// Stand-in for the DOTween plug-in (not the real library): path tweens (DOPath, DOLocalPath) along a CatmullRom curve.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public enum PathType { CatmullRom }
	public enum PathMode { Full3D }
	[Flags] public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8 }

	// Goes from the target's current (local) position through the waypoints at constant speed along the curve,
	// measured with `resolution` steps per segment.
	public class PathTweener : Tweener
	{
		readonly Transform tr;
		readonly bool local;
		readonly Vector3[] waypoints;
		readonly int resolution;
		Vector3[] pts;
		float[] lengths;
		Vector3 start;
		AxisConstraint lockPosition, lockRotation;
		float lookAhead = -1;

		internal PathTweener(Transform target, bool local, Vector3[] waypoints, float duration, int resolution)
		{
			this.target = tr = target;
			this.local = local;
			this.waypoints = waypoints;
			this.duration = duration;
			this.resolution = Math.Max(1, resolution);
		}

		public PathTweener SetOptions(bool closePath, AxisConstraint lockPosition, AxisConstraint lockRotation)
		{
			this.lockPosition = lockPosition;
			this.lockRotation = lockRotation;
			return this;
		}

		// Turns the target toward the point lookAhead (a fraction of the path) further along.
		public PathTweener SetLookAt(float lookAhead)
		{
			this.lookAhead = lookAhead;
			return this;
		}

		internal override void Startup()
		{
			start = local ? tr.localPosition : tr.position;
			pts = new Vector3[waypoints.Length + 1];
			pts[0] = start;
			Array.Copy(waypoints, 0, pts, 1, waypoints.Length);
			int samples = (pts.Length - 1) * resolution;
			lengths = new float[samples + 1];
			for (int j = 1; j <= samples; j++)
				lengths[j] = lengths[j - 1] + Vector3.Distance(Point((j - 1f) / resolution), Point((float)j / resolution));
		}

		// s runs from 0 to the number of segments.
		Vector3 Point(float s)
		{
			int n = pts.Length - 1;
			if (n == 0)
				return pts[0];
			int i = Math.Min((int)s, n - 1);
			float f = s - i, f2 = f * f, f3 = f2 * f;
			Vector3 p0 = pts[Math.Max(i - 1, 0)], p1 = pts[i], p2 = pts[i + 1], p3 = pts[Math.Min(i + 2, n)];
			return 0.5f * (2 * p1 + (p2 - p0) * f + (2 * p0 - 5 * p1 + 4 * p2 - p3) * f2 + (3 * p1 - p0 - 3 * p2 + p3) * f3);
		}

		// The point at fraction e of the path's length.
		Vector3 At(float e)
		{
			float total = lengths[lengths.Length - 1];
			if (total <= 0)
				return pts[pts.Length - 1];
			float d = Mathf.Clamp01(e) * total;
			int j = 1;
			while (j < lengths.Length - 1 && lengths[j] < d)
				j++;
			float seg = lengths[j] - lengths[j - 1];
			return Point((j - 1 + (seg > 0 ? (d - lengths[j - 1]) / seg : 1)) / resolution);
		}

		internal override void Apply(float e)
		{
			e = Mathf.Clamp01(e);
			Vector3 p = At(e);
			if ((lockPosition & AxisConstraint.X) != 0) p.x = start.x;
			if ((lockPosition & AxisConstraint.Y) != 0) p.y = start.y;
			if ((lockPosition & AxisConstraint.Z) != 0) p.z = start.z;
			if (local) tr.localPosition = p; else tr.position = p;
			if (lookAhead < 0)
				return;
			float a = e, b = e + lookAhead;
			if (b > 1)
			{
				a = Math.Max(0, 1 - lookAhead);
				b = 1;
			}
			Vector3 dir = At(b) - At(a);
			if (dir.sqrMagnitude < 1e-10f)
				return;
			// A locked rotation axis keeps the target's current angle about it.
			Vector3 euler = Quaternion.LookRotation(dir).eulerAngles, cur = local ? tr.localEulerAngles : tr.eulerAngles;
			if ((lockRotation & AxisConstraint.X) != 0) euler.x = cur.x;
			if ((lockRotation & AxisConstraint.Y) != 0) euler.y = cur.y;
			if ((lockRotation & AxisConstraint.Z) != 0) euler.z = cur.z;
			if (local) tr.localRotation = Quaternion.Euler(euler); else tr.rotation = Quaternion.Euler(euler);
		}
	}
}
