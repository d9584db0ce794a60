// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions and the UI / sprite / audio modules):
// each shortcut is a value tween over the component's property with the component as its target.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Targeted(Tweener t, object target)
        {
            t.target = target;
            return t;
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }

        // ---- Transform: move ----

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.position, x => target.position = Snap(x, snapping), endValue, duration), target);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.position.x, x => { var p = target.position; p.x = snapping ? (float)Math.Round(x) : x; target.position = p; }, endValue, duration), target);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.position.y, x => { var p = target.position; p.y = snapping ? (float)Math.Round(x) : x; target.position = p; }, endValue, duration), target);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.position.z, x => { var p = target.position; p.z = snapping ? (float)Math.Round(x) : x; target.position = p; }, endValue, duration), target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.localPosition, x => target.localPosition = Snap(x, snapping), endValue, duration), target);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.localPosition.x, x => { var p = target.localPosition; p.x = snapping ? (float)Math.Round(x) : x; target.localPosition = p; }, endValue, duration), target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.localPosition.y, x => { var p = target.localPosition; p.y = snapping ? (float)Math.Round(x) : x; target.localPosition = p; }, endValue, duration), target);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.localPosition.z, x => { var p = target.localPosition; p.z = snapping ? (float)Math.Round(x) : x; target.localPosition = p; }, endValue, duration), target);
        }

        /// <summary>Jumps: the position moves to the end while the Y goes up by the jump power and back, numJumps times.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return Jump(target, () => target.position, v => target.position = Snap(v, snapping), endValue, jumpPower, numJumps, duration);
        }

        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return Jump(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, jumpPower, numJumps, duration);
        }

        /// <summary>
        /// The arc here is |sin(π·numJumps·p)|·jumpPower on top of a linear slide, so with numJumps
        /// 2 the first peak comes at p 0.25 and the first landing at p 0.5; DOTween instead builds
        /// each hop from a quadratic rise and fall looped as a yoyo, with the horizontal move in
        /// its own tween.
        /// </summary>
        static Sequence Jump(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            if (numJumps < 1) numJumps = 1;
            Vector3 start = Vector3.zero;
            var s = DOTween.Sequence();
            var progress = DOTween.To(() => 0f, p =>
            {
                float along = p;
                float hop = (float)Math.Abs(Math.Sin(along * Math.PI * numJumps)) * jumpPower;
                var v = DOTween.LerpV3(start, endValue, along);
                v.y += hop;
                setter(v);
            }, 1f, duration).SetEase(Ease.Linear);
            progress.OnStart(() => start = getter());
            s.Append(progress);
            s.target = target;
            return s;
        }

        // ---- Transform: rotate / scale ----

        static Vector3 RotationEnd(Vector3 start, Vector3 end, RotateMode mode)
        {
            switch (mode)
            {
                case RotateMode.Fast:
                    for (int i = 0; i < 3; i++)
                    {
                        float d = Mathf.DeltaAngle(start[i], end[i]);
                        end[i] = start[i] + d;
                    }
                    return end;
                // These two modes just add Euler angles here; DOTween applies the end value as an
                // extra rotation about the world or local axes.
                case RotateMode.WorldAxisAdd:
                case RotateMode.LocalAxisAdd:
                    return start + end;
                default:
                    return end;
            }
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // The start rotation is read when the shortcut is called, here and in DOLocalRotate;
            // DOTween reads it when the tween starts, so a rotation changed during a delay is kept
            // there but overwritten here.
            Vector3 start = target.eulerAngles;
            var t = DOTween.To(() => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), RotationEnd(start, endValue, mode), duration);
            ((ValueTweener<Vector3>)t).ChangeStart(start);
            return Targeted(t, target);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = target.localEulerAngles;
            var t = DOTween.To(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), RotationEnd(start, endValue, mode), duration);
            ((ValueTweener<Vector3>)t).ChangeStart(start);
            return Targeted(t, target);
        }

        /// <summary>
        /// Converted to Euler angles and tweened in Fast mode here, as is the local version below;
        /// DOTween tweens the quaternion itself.
        /// </summary>
        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return DORotate(target, endValue.eulerAngles, duration, RotateMode.Fast);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return DOLocalRotate(target, endValue.eulerAngles, duration, RotateMode.Fast);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration), target);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.localScale.y, x => { var s = target.localScale; s.y = x; target.localScale = s; }, endValue, duration), target);
        }

        public static Tweener DOScaleZ(this Transform target, float endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.localScale.z, x => { var s = target.localScale; s.z = x; target.localScale = s; }, endValue, duration), target);
        }

        // ---- Transform: punch / shake ----

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            return Targeted(DOTween.Punch(() => target.localPosition, x => target.localPosition = Snap(x, snapping), punch, duration, vibrato, elasticity), target);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Targeted(DOTween.Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity), target);
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Targeted(DOTween.Punch(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), punch, duration, vibrato, elasticity), target);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return DOShakePosition(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return Targeted(DOTween.Shake(() => target.localPosition, x => target.localPosition = Snap(x, snapping), duration, strength, vibrato, randomness, fadeOut), target);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return DOShakeRotation(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return Targeted(DOTween.Shake(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), duration, strength, vibrato, randomness, fadeOut), target);
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return DOShakeScale(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
        }

        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return Targeted(DOTween.Shake(() => target.localScale, x => target.localScale = x, duration, strength, vibrato, randomness, fadeOut), target);
        }

        // ---- Transform: blendable (adds its own change to whatever else moves the transform) ----

        static Tweener Blendable(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 byValue, float duration)
        {
            Vector3 applied = Vector3.zero;
            var t = DOTween.To(() => applied, x =>
            {
                var diff = x - applied;
                applied = x;
                setter(getter() + diff);
            }, byValue, duration);
            return Targeted(t, target);
        }

        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            return Blendable(target, () => target.position, v => target.position = Snap(v, snapping), byValue, duration);
        }

        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            return Blendable(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), byValue, duration);
        }

        /// <summary>
        /// mode is ignored here and in the local version below, and the change is added as Euler
        /// angles; DOTween blends it as a quaternion rotation that follows the mode.
        /// </summary>
        public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Blendable(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), byValue, duration);
        }

        public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Blendable(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), byValue, duration);
        }

        public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration)
        {
            return Blendable(target, () => target.localScale, v => target.localScale = v, byValue, duration);
        }

        // ---- Camera ----

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.orthographicSize, x => target.orthographicSize = x, endValue, duration), target);
        }

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.fieldOfView, x => target.fieldOfView = x, endValue, duration), target);
        }

        public static Tweener DOColor(this Camera target, Color endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.backgroundColor, x => target.backgroundColor = x, endValue, duration), target);
        }

        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            // The shake's target is the camera's transform here, not the camera; DOTween sets the
            // camera itself as the target and gives the tween a camera-specific startup.
            return DOShakePosition(target.transform, duration, strength, vibrato, randomness, false, fadeOut);
        }

        // ---- Material ----

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            return Targeted(DOTween.To(() => target.GetColor(property), x => target.SetColor(property, x), endValue, duration), target);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Targeted(DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOFade(this Material target, float endValue, string property, float duration)
        {
            return Targeted(DOTween.ToAlpha(() => target.GetColor(property), x => target.SetColor(property, x), endValue, duration), target);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return Targeted(DOTween.To(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration), target);
        }

        // ---- Kill: the tweens whose target is this component ----

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        // ---- Tween ----

        public static Tweener DOTimeScale(this Tween target, float endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.timeScale, x => target.timeScale = x, endValue, duration), target);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            var t = DOTween.To(() => target.color, x => target.color = x, endValue, duration);
            t.target = target;
            return t;
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            var t = DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
            t.target = target;
            return t;
        }
    }

    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            if (endValue < 0) endValue = 0;
            else if (endValue > 1) endValue = 1;
            var t = DOTween.To(() => target.volume, x => target.volume = x, endValue, duration);
            t.target = target;
            return t;
        }

        public static Tweener DOPitch(this AudioSource target, float endValue, float duration)
        {
            var t = DOTween.To(() => target.pitch, x => target.pitch = x, endValue, duration);
            t.target = target;
            return t;
        }
    }

    public static class DOTweenModuleUI
    {
        static Tweener Targeted(Tweener t, object target)
        {
            t.target = target;
            return t;
        }

        static Vector2 Snap(Vector2 v, bool snapping)
        {
            return snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v;
        }

        // ---- CanvasGroup / Graphic / Image / Text / Outline ----

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration), target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Targeted(DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return Targeted(DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            if (endValue > 1) endValue = 1;
            else if (endValue < 0) endValue = 0;
            return Targeted(DOTween.To(() => target.fillAmount, x => target.fillAmount = x, endValue, duration), target);
        }

        public static Tweener DOColor(this Text target, Color endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return Targeted(DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration), target);
        }

        /// <summary>Types the end text over the current one (rich text tags are not treated specially; scramble is not applied).</summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            return Targeted(DOTween.To(() => target.text, x => target.text = x, endValue, duration), target);
        }

        public static Tweener DOColor(this Outline target, Color endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.effectColor, x => target.effectColor = x, endValue, duration), target);
        }

        public static Tweener DOFade(this Outline target, float endValue, float duration)
        {
            return Targeted(DOTween.ToAlpha(() => target.effectColor, x => target.effectColor = x, endValue, duration), target);
        }

        // ---- LayoutElement ----

        public static Tweener DOFlexibleSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => new Vector2(target.flexibleWidth, target.flexibleHeight), x => { x = Snap(x, snapping); target.flexibleWidth = x.x; target.flexibleHeight = x.y; }, endValue, duration), target);
        }

        public static Tweener DOMinSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => new Vector2(target.minWidth, target.minHeight), x => { x = Snap(x, snapping); target.minWidth = x.x; target.minHeight = x.y; }, endValue, duration), target);
        }

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => new Vector2(target.preferredWidth, target.preferredHeight), x => { x = Snap(x, snapping); target.preferredWidth = x.x; target.preferredHeight = x.y; }, endValue, duration), target);
        }

        // ---- RectTransform ----

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = Snap(x, snapping), endValue, duration), target);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = snapping ? (float)Math.Round(x) : x; target.anchoredPosition = p; }, endValue, duration), target);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.anchoredPosition.y, x => { var p = target.anchoredPosition; p.y = snapping ? (float)Math.Round(x) : x; target.anchoredPosition = p; }, endValue, duration), target);
        }

        public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // snapping is ignored here; DOTween rounds the 3D anchored position when it is set.
            return Targeted(DOTween.To(() => target.anchoredPosition3D, x => target.anchoredPosition3D = x, endValue, duration), target);
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.anchorMax, x => target.anchorMax = Snap(x, snapping), endValue, duration), target);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.anchorMin, x => target.anchorMin = Snap(x, snapping), endValue, duration), target);
        }

        public static Tweener DOPivot(this RectTransform target, Vector2 endValue, float duration)
        {
            return Targeted(DOTween.To(() => target.pivot, x => target.pivot = x, endValue, duration), target);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.sizeDelta, x => target.sizeDelta = Snap(x, snapping), endValue, duration), target);
        }

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            return Targeted(DOTween.Punch(() => (Vector3)target.anchoredPosition, x => target.anchoredPosition = Snap(x, snapping), punch, duration, vibrato, elasticity), target);
        }

        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return Targeted(DOTween.Shake(() => (Vector3)target.anchoredPosition, x => target.anchoredPosition = Snap(x, snapping), duration, new Vector3(strength, strength, 0f), vibrato, randomness, fadeOut), target);
        }

        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return Targeted(DOTween.Shake(() => (Vector3)target.anchoredPosition, x => target.anchoredPosition = Snap(x, snapping), duration, strength, vibrato, randomness, fadeOut), target);
        }

        // ---- ScrollRect / Slider ----

        public static Tweener DONormalizedPos(this ScrollRect target, Vector2 endValue, float duration, bool snapping = false)
        {
            // snapping is ignored by this and the two ScrollRect shortcuts below; DOTween rounds
            // the normalized position when it is set.
            return Targeted(DOTween.To(() => target.normalizedPosition, x => target.normalizedPosition = x, endValue, duration), target);
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.horizontalNormalizedPosition, x => target.horizontalNormalizedPosition = x, endValue, duration), target);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration), target);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(DOTween.To(() => target.value, x => target.value = snapping ? (float)Math.Round(x) : x, endValue, duration), target);
        }
    }
}
