// Stand-in for the DOTween plug-in (not the real library): the shortcut tweens src/ starts on engine components.
// Each returns a tween whose target is the receiver; single-axis tweens write only their axis.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Tweener F(object target, float duration, Func<float> get, Action<float> set, float end)
		{
			return DOTween.Make(target, duration, get, set, end, (a, b, e) => a + (b - a) * e, (a, b) => a + b);
		}

		static Tweener V(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end)
		{
			return DOTween.Make(target, duration, get, set, end, Vector3.LerpUnclamped, (a, b) => a + b);
		}

		static Tweener Q(object target, float duration, Func<Quaternion> get, Action<Quaternion> set, Vector3 endEuler)
		{
			return DOTween.Make(target, duration, get, set, Quaternion.Euler(endEuler), Quaternion.SlerpUnclamped, (a, b) => a * b);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return V(target, duration, () => target.position, v => target.position = v, endValue);
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration)
		{
			return F(target, duration, () => target.position.x, x => { Vector3 p = target.position; p.x = x; target.position = p; }, endValue);
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration)
		{
			return F(target, duration, () => target.position.y, y => { Vector3 p = target.position; p.y = y; target.position = p; }, endValue);
		}

		// snapping rounds every written value to whole numbers.
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return V(target, duration, () => target.localPosition,
				v => target.localPosition = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v, endValue);
		}

		// The shortest way to Quaternion.Euler(endValue).
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			return Q(target, duration, () => target.rotation, q => target.rotation = q, endValue);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
		{
			return Q(target, duration, () => target.localRotation, q => target.localRotation = q, endValue);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return V(target, duration, () => target.localScale, v => target.localScale = v, endValue);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return F(target, duration, () => target.localScale.y, y => { Vector3 s = target.localScale; s.y = y; target.localScale = s; }, endValue);
		}

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
		{
			return F(target, duration, () => target.anchoredPosition.x, x => { Vector2 p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue);
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
		{
			return F(target, duration, () => target.anchoredPosition.y, y => { Vector2 p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return F(target, duration, () => target.alpha, a => target.alpha = a, endValue);
		}

		public static Tweener DOFade(this AudioSource target, float endValue, float duration)
		{
			return F(target, duration, () => target.volume, v => target.volume = v, endValue);
		}

		public static PathTweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution)
		{
			// pathType and pathMode are ignored in this stub, which always builds a CatmullRom
			// path from the target's current position through the waypoints; DOTween follows the
			// given PathType, drawing straight segments for Linear.
			return DOTween.Add(new PathTweener(target, false, path, duration, resolution));
		}

		public static PathTweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution)
		{
			return DOTween.Add(new PathTweener(target, true, path, duration, resolution));
		}

		// Kills every running tween whose target is this component, without OnComplete; returns how many.
		public static int DOKill(this Component target)
		{
			int n = 0;
			foreach (Tween t in DOTween.active.ToArray())
				if (ReferenceEquals(t.target, target))
				{
					t.Kill();
					n++;
				}
			return n;
		}
	}
}
