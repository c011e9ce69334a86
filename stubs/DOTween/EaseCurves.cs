// Stand-in for DOTween: easing curves and value interpolation used by the tweens.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal static partial class EaseCurves
    {
        private const float HalfPi = (float)(Math.PI / 2);
        private const float TwoPi = (float)(Math.PI * 2);

        public static float Evaluate(Ease ease, float t, float overshoot, float period)
        {
            if (t <= 0)
            {
                return ease == Ease.INTERNAL_Zero ? 1f : IsFlash(ease) ? Flash(ease, 0, overshoot) : 0f;
            }

            if (t >= 1)
            {
                return IsFlash(ease) ? Flash(ease, 1, overshoot) : 1f;
            }

            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return Pow(t - 1f, 3) + 1f;
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * Pow(t - 1f, 3);
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1f - Pow(t - 1f, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - 8f * Pow(t - 1f, 4);
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1f + Pow(t - 1f, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16f * Pow(t, 5) : 1f + 16f * Pow(t - 1f, 5);
                case Ease.InExpo: return (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo: return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 0.5f * (2f - (float)Math.Pow(2, -20 * t + 10));
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc: return t < 0.5f ? 0.5f * (1f - (float)Math.Sqrt(1f - 4f * t * t)) : 0.5f * ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InElastic: return 1f - OutElastic(1f - t, overshoot, period == 0 ? 0.3f : period);
                case Ease.OutElastic: return OutElastic(t, overshoot, period == 0 ? 0.3f : period);
                case Ease.InOutElastic:
                    {
                        float p = period == 0 ? 0.45f : period;
                        return t < 0.5f ? 0.5f * (1f - OutElastic(1f - 2f * t, overshoot, p)) : 0.5f * OutElastic(2f * t - 1f, overshoot, p) + 0.5f;
                    }
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack:
                    {
                        float u = t - 1f;
                        return u * u * ((overshoot + 1f) * u + overshoot) + 1f;
                    }
                case Ease.InOutBack:
                    {
                        float s = overshoot * 1.525f;
                        float x = t * 2f;
                        if (x < 1f)
                        {
                            return 0.5f * (x * x * ((s + 1f) * x - s));
                        }

                        x -= 2f;
                        return 0.5f * (x * x * ((s + 1f) * x + s) + 2f);
                    }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * OutBounce(2f * t - 1f) + 0.5f;
                case Ease.Flash:
                case Ease.InFlash:
                case Ease.OutFlash:
                case Ease.InOutFlash: return Flash(ease, t, overshoot);
                case Ease.INTERNAL_Zero: return 1f;
                default: return -t * (t - 2f);
            }
        }

        private static bool IsFlash(Ease ease)
        {
            return ease == Ease.Flash || ease == Ease.InFlash || ease == Ease.OutFlash || ease == Ease.InOutFlash;
        }

        private static float Pow(float value, int power)
        {
            float result = 1f;
            for (int i = 0; i < power; i++)
            {
                result *= value;
            }

            return result;
        }

        private static float OutElastic(float t, float amplitude, float period)
        {
            if (t <= 0)
            {
                return 0f;
            }

            if (t >= 1)
            {
                return 1f;
            }

            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            }

            return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * TwoPi / period) + 1f;
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }

            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }

            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }

            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }

        /// <summary>
        /// Only the flash count from overshoot shapes this curve in this stub; the ease period is
        /// never passed in, unlike DOTween, which uses the period as a power that fades the flashes
        /// over the tween.
        /// </summary>
        private static float Flash(Ease ease, float t, float flashes)
        {
            int count = Math.Max(1, (int)Math.Round(flashes));
            if (t >= 1f)
            {
                return count % 2 == 1 ? 1f : 0f;
            }

            float scaled = t * count;
            int step = (int)scaled;
            float local = scaled - step;
            switch (ease)
            {
                case Ease.InFlash: local = local * local; break;
                case Ease.OutFlash: local = -local * (local - 2f); break;
                case Ease.InOutFlash: local = local < 0.5f ? 2f * local * local : -1f + (4f - 2f * local) * local; break;
            }

            return step % 2 == 0 ? local : 1f - local;
        }
    }

    internal static partial class TweenValues
    {
        private static readonly System.Random random = new System.Random();

        public static float Lerp(float a, float b, float t) => a + (b - a) * t;

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));

        public static Color Lerp(Color a, Color b, float t) => new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));

        public static Vector2 Add(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Color Add(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);

        public static Vector3 Scale(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);

        public static float Punch(float t, int vibrato, float elasticity)
        {
            if (t <= 0f || t >= 1f)
            {
                return 0f;
            }

            float wave = (float)Math.Sin(t * Math.Max(1, vibrato) * Math.PI);
            if (wave < 0)
            {
                wave *= Mathf.Clamp01(elasticity);
            }

            return wave * (1f - t);
        }

        public static Vector3 ShakeOffset(Vector3 strength, float t, bool fadeOut)
        {
            if (t <= 0f || t >= 1f)
            {
                return new Vector3(0, 0, 0);
            }

            float amount = fadeOut ? 1f - t : 1f;
            return new Vector3(strength.x * amount * Next(), strength.y * amount * Next(), strength.z * amount * Next());
        }

        private static float Next()
        {
            lock (random)
            {
                return (float)(random.NextDouble() * 2.0 - 1.0);
            }
        }
    }
}
