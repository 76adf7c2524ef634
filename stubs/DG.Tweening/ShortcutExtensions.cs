// Stand-in for DOTween's shortcut extension methods (DOMove, DORotate, DOLocalRotate, DOScale, DOColor, DOFade, DOFillAmount, DOAnchorPos, DOKill) on Unity objects.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Vector3 LerpV3(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        private static Vector3 AddV3(Vector3 a, Vector3 b) => a + b;
        private static Vector2 LerpV2(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
        private static Vector2 AddV2(Vector2 a, Vector2 b) => a + b;
        private static float LerpF(float a, float b, float t) => a + (b - a) * t;
        private static float AddF(float a, float b) => a + b;
        private static Color LerpColor(Color a, Color b, float t)
            => new Color(LerpF(a.r, b.r, t), LerpF(a.g, b.g, t), LerpF(a.b, b.b, t), LerpF(a.a, b.a, t));
        private static Color AddColor(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        private static Quaternion LerpQ(Quaternion a, Quaternion b, float t) => Quaternion.Slerp(a, b, t);
        private static Quaternion AddQ(Quaternion a, Quaternion b) => a * b;

        // RotateMode.Fast: each Euler axis turns the short way round.
        private static Vector3 ShortestEuler(Vector3 start, Vector3 end)
        {
            float Wrap(float from, float to)
            {
                float d = (to - from) % 360f;
                if (d > 180f) d -= 360f;
                else if (d < -180f) d += 360f;
                return from + d;
            }
            return new Vector3(Wrap(start.x, end.x), Wrap(start.y, end.y), Wrap(start.z, end.z));
        }

        private static TweenerCore<Vector3> V3(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration)
            => new TweenerCore<Vector3>(get, set, end, duration, LerpV3, AddV3, target);

        /// <summary>
        /// DOTween's DOMove, DOLocalMove, DOLocalMoveY and DOAnchorPos take an optional snapping
        /// flag that rounds values to integers; these stubs have none.
        /// </summary>
        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration)
            => V3(target, () => target.position, v => target.position = v, endValue, duration);

        public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static TweenerCore<float> DOLocalMoveY(this Transform target, float endValue, float duration)
            => new TweenerCore<float>(() => target.localPosition.y, y =>
            {
                var p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration, LerpF, AddF, target);

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
            => V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>
        /// The mode argument is ignored, and this stub's RotateMode has only Fast, whereas DOTween
        /// also offers FastBeyond360, WorldAxisAdd and LocalAxisAdd.
        /// </summary>
        public static TweenerCore<Vector3> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = V3(target, () => target.rotation.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration);
            t.adjustEnd = ShortestEuler;
            return t;
        }

        public static TweenerCore<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = V3(target, () => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration);
            t.adjustEnd = ShortestEuler;
            return t;
        }

        public static TweenerCore<Quaternion> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => new TweenerCore<Quaternion>(() => target.rotation, q => target.rotation = q, endValue, duration, LerpQ, AddQ, target);

        public static TweenerCore<Vector3> DORotate(this Rigidbody target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = V3(target, () => target.rotation.eulerAngles, v => target.MoveRotation(Quaternion.Euler(v)), endValue, duration);
            t.adjustEnd = ShortestEuler;
            return t;
        }

        public static TweenerCore<Color> DOColor(this Material target, Color endValue, string property, float duration)
            => new TweenerCore<Color>(() => target.GetColor(property), c => target.SetColor(property, c), endValue, duration, LerpColor, AddColor, target);

        public static TweenerCore<Color> DOColor(this Light target, Color endValue, float duration)
            => new TweenerCore<Color>(() => target.color, c => target.color = c, endValue, duration, LerpColor, AddColor, target);

        public static TweenerCore<float> DOFade(this AudioSource target, float endValue, float duration)
            => new TweenerCore<float>(() => target.volume, v => target.volume = v, Mathf.Clamp01(endValue), duration, LerpF, AddF, target);

        public static TweenerCore<float> DOFillAmount(this Image target, float endValue, float duration)
            => new TweenerCore<float>(() => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration, LerpF, AddF, target);

        public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => new TweenerCore<Vector2>(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, LerpV2, AddV2, target);

        public static int DOKill(this Component target, bool complete = false) => DOTween.KillByTarget(target, complete);
    }
}
