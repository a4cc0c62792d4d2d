// Stands in for DOTween's TweenSettingsExtensions and Transform/Component shortcuts (DG.Tweening): working replacement; punch, shake, jump and path are approximated.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.easeType = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { t.isSpeedBased = isSpeedBased; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
	}

	public static class ShortcutExtensions
	{
		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOComplete(this Component target, bool withCallbacks = false)
		{
			return DOTween.Complete(target, withCallbacks);
		}

		/// <summary>
		/// snapping is ignored here and in every other shortcut in this file that takes it; in
		/// DOTween, true rounds the tweened values to whole numbers.
		/// </summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.Vector(target, () => target.position, v => target.position = v, endValue, duration);
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Float(target, () => target.position.x, x => { Vector3 p = target.position; p.x = x; target.position = p; }, endValue, duration);
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Float(target, () => target.position.y, y => { Vector3 p = target.position; p.y = y; target.position = p; }, endValue, duration);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Float(target, () => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Float(target, () => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return DOTween.Float(target, () => target.localScale.y, y => { Vector3 s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, () => Euler(target.rotation), v => target.rotation = Quaternion.Euler(v), endValue, duration, mode);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, () => Euler(target.localRotation), v => target.localRotation = Quaternion.Euler(v), endValue, duration, mode);
		}

		public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
		{
			return By(target, () => target.position, v => target.position = v, byValue, duration);
		}

		public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration)
		{
			return By(target, () => target.localPosition, v => target.localPosition = v, byValue, duration);
		}

		public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration)
		{
			return By(target, () => target.localScale, v => target.localScale = v, byValue, duration);
		}

		public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration)
		{
			return By(target, () => Euler(target.localRotation), v => target.localRotation = Quaternion.Euler(v), byValue, duration);
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return Offset(target, duration, () => target.localScale, v => target.localScale = v, (o, t) => o + punch * Punch(t, vibrato, elasticity));
		}

		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			return Offset(target, duration, () => target.localPosition, v => target.localPosition = v, (o, t) => o + punch * Punch(t, vibrato, elasticity));
		}

		/// <summary>
		/// randomness is ignored here and in DOShakeScale and DOShakeRotation, so every shake
		/// follows the same fixed sine pattern; in DOTween it sets how far each shake's direction
		/// may be randomized.
		/// </summary>
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return Offset(target, duration, () => target.localPosition, v => target.localPosition = v, (o, t) => o + Shake(strength, t, vibrato * duration, fadeOut));
		}

		public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return Offset(target, duration, () => target.localScale, v => target.localScale = v, (o, t) => o + Shake(strength, t, vibrato * duration, fadeOut));
		}

		public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return Offset(target, duration, () => Euler(target.localRotation), v => target.localRotation = Quaternion.Euler(v), (o, t) => o + Shake(strength, t, vibrato * duration, fadeOut));
		}

		/// <summary>
		/// Returns a single Tweener here, while DOTween's DOLocalJump returns a Sequence.
		/// </summary>
		public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
		{
			return Offset(target, duration, () => target.localPosition, v => target.localPosition = v, (o, t) => t >= 1f ? endValue : o + (endValue - o) * t + Vector3.up * (jumpPower * Math.Abs(MathF.Sin(t * MathF.PI * numJumps))));
		}

		/// <summary>
		/// resolution, pathMode and gizmoColor are ignored here, and pathType is always treated as
		/// CatmullRom. Time is split evenly between waypoints: with a path of 3 points, each leg
		/// (start to path[0], path[0] to path[1], path[1] to path[2]) takes a third of the duration
		/// however long it is, while DOTween moves at an even speed along the path's length.
		/// </summary>
		public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution, Color? gizmoColor = null)
		{
			return Offset(target, duration, () => target.localPosition, v => target.localPosition = v, (o, t) => CatmullRom(o, path, t));
		}

		/// <summary>
		/// WorldAxisAdd and LocalAxisAdd both just add endValue to the starting Euler angles here;
		/// in DOTween they add the rotation around the world axes and the local axes respectively.
		/// </summary>
		static Tweener Rotate(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, RotateMode mode)
		{
			ValueTweener<Vector3> t = DOTween.Vector(target, getter, setter, endValue, duration);
			t.resolveEnd = start => mode == RotateMode.FastBeyond360 ? endValue : mode == RotateMode.Fast ? start + new Vector3(Wrap(endValue.x - start.x), Wrap(endValue.y - start.y), Wrap(endValue.z - start.z)) : start + endValue;
			return t;
		}

		static Vector3 Euler(Quaternion q)
		{
			float x = MathF.Asin(Math.Clamp(2f * (q.w * q.x - q.y * q.z), -1f, 1f));
			float y = MathF.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
			float z = MathF.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
			return new Vector3(Degrees(x), Degrees(y), Degrees(z));
		}

		static float Degrees(float radians)
		{
			float a = radians * 180f / MathF.PI;
			return a < 0f ? a + 360f : a;
		}

		static float Wrap(float angle)
		{
			return angle - 360f * MathF.Floor((angle + 180f) / 360f);
		}

		static Tweener By(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 byValue, float duration)
		{
			Vector3 applied = Vector3.zero;
			return DOTween.Vector(target, () => applied = Vector3.zero, v => { setter(getter() + v - applied); applied = v; }, byValue, duration);
		}

		static Tweener Offset(Transform target, float duration, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Func<Vector3, float, Vector3> at)
		{
			Vector3 origin = Vector3.zero;
			return DOTween.Float(target, () => { origin = getter(); return 0f; }, t => setter(at(origin, t)), 1f, duration);
		}

		static float Punch(float t, int vibrato, float elasticity)
		{
			float s = MathF.Sin(t * MathF.PI * vibrato) * (1f - t);
			return s < 0f ? s * elasticity : s;
		}

		static Vector3 Shake(Vector3 strength, float t, float shakes, bool fadeOut)
		{
			float a = MathF.Max(1f, shakes) * 2f * MathF.PI * t, fade = fadeOut ? 1f - t : t < 1f ? 1f : 0f;
			return new Vector3(strength.x * MathF.Sin(a), strength.y * MathF.Sin(a * 0.77f), strength.z * MathF.Sin(a * 0.59f)) * fade;
		}

		static Vector3 CatmullRom(Vector3 origin, Vector3[] path, float t)
		{
			int n = path.Length;
			if (t >= 1f) return path[n - 1];
			float f = t * n, u = f - (int)f;
			int i = (int)f;
			Func<int, Vector3> p = k => k <= 0 ? origin : path[Math.Min(k, n) - 1];
			Vector3 a = p(i - 1), b = p(i), c = p(i + 1), d = p(i + 2);
			return (b * 2f + (c - a) * u + (a * 2f - b * 5f + c * 4f - d) * (u * u) + (b * 3f - a - c * 3f + d) * (u * u * u)) * 0.5f;
		}
	}
}
