// Stand-in for DOTween's shortcut extension methods (DG.Tweening) on Transform, RectTransform, UI images, canvas groups,
// sprite renderers and Rigidbody2D: each reads its target when the tween starts.
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Tweens.Vec3(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Tweens.Axis(target, () => target.position, v => target.position = v, 0, endValue, duration, snapping);
        /// <summary>
        /// DOMoveY and DOMoveZ take no snapping argument here, while DOTween's versions accept an
        /// optional one.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.position, v => target.position = v, 1, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.position, v => target.position = v, 2, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Tweens.Vec3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        /// <summary>
        /// The local-move axis shortcuts take no snapping argument here, unlike DOTween's, which
        /// accept an optional one.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.localPosition, v => target.localPosition = v, 2, endValue, duration);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Tweens.Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Tweens.Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);
        public static TweenerCore<Quaternion, Quaternion, NoOptions> DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            Tweens.Quat(target, () => target.rotation, q => target.rotation = q, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Tweens.Vec3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.localScale, v => target.localScale = v, 1, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleZ(this Transform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.localScale, v => target.localScale = v, 2, endValue, duration);

        // Swings the scale by punch and back, vibrato half-swings fading out; elasticity scales the swings below the
        // start. It ends where it started.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(target, punch, duration, () => target.localScale, (a, b, t) =>
            {
                if (t >= 1f) return a;
                float swing = Mathf.Sin(t * Mathf.PI * vibrato);
                // Elasticity is used as given here; DOTween clamps it to the range 0 to 1 first.
                if (swing < 0f) swing *= elasticity;
                return a + b * (swing * (1f - t));
            }, v => target.localScale = v);

        // Jumps to endValue in numJumps arcs of height jumpPower; the sequence's ease drives the whole jump.
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            int jumps = Mathf.Max(1, numJumps);
            var move = new TweenerCore<Vector3, Vector3, VectorOptions>(target, endValue, duration, () => target.position, (a, b, t) =>
            {
                float u = t * jumps - Mathf.Floor(t * jumps);
                return Vector3.LerpUnclamped(a, b, t) + Vector3.up * (jumpPower * 4f * u * (1f - u));
            }, v => target.position = v).SetEase(Ease.Linear);
            return DOTween.Sequence().Append(move).SetTarget(target);
        }

        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear) =>
            Tweens.OnPath(target, () => target.position, v => target.position = v, path, duration, pathType);

        // Kills the tweens whose target is this component; says how many.
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Tweens.Vec2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, snapping);
        /// <summary>
        /// DOAnchorPosX and DOAnchorPosY take no snapping argument here, unlike DOTween's, which
        /// accept an optional one.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.anchoredPosition, v => target.anchoredPosition = v, 0, endValue, duration);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            Tweens.Axis(target, () => target.anchoredPosition, v => target.anchoredPosition = v, 1, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration) =>
            Tweens.Float(target, () => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration) =>
            Tweens.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            Tweens.Float(target, () => target.alpha, x => target.alpha = x, endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            Tweens.Col(target, () => target.color, c => target.color = c, endValue, duration);
    }

    public static class DOTweenModulePhysics2D
    {
        /// <summary>
        /// No snapping argument here, unlike DOTween's Rigidbody2D DOMove, which accepts an
        /// optional one.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOMove(this Rigidbody2D target, Vector2 endValue, float duration) =>
            Tweens.Vec2(target, () => target.position, target.MovePosition, endValue, duration);
    }
}
