/*
 * Stateless easing curves. Each method maps elapsed time t in 0..d to a value that starts at b
 * when t = 0 and ends at b + c when t = d, with the shape set by the class. EaseInOut runs an In
 * shape over the first half and an Out shape over the second, each covering half of c. Every
 * method divides by d, so d must not be 0. Outside 0..d most curves extrapolate, and Circ yields
 * NaN.
 */
namespace Talletra
{
    // Robert Penner's easing equations, all with the EaseDelegate shape:
    // t elapsed time, b begin value, c change in value, d duration.

    public static class Quad
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            // Example: t = 1, d = 2, b = 0, c = 10 gives t = 0.5, and the result is 10 × 0.25 =
            // 2.5.
            t /= d;
            return c * t * t + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            t /= d;
            // The same inputs give −10 × 0.5 × (−1.5) = 7.5, which mirrors EaseIn.
            return -c * t * (t - 2) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            // t is now measured in half-durations, so t < 1 is the first half. At t = d/2 the
            // second branch sets t = 0 and returns −c/2 × (−1) = c/2, which meets the first half
            // at the midpoint.
            t /= d / 2;
            if (t < 1) return c / 2 * t * t + b;
            t--;
            return -c / 2 * (t * (t - 2) - 1) + b;
        }
    }

    public static class Cubic
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            t /= d;
            return c * t * t * t + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            // Shifting t into −1..0 makes (t³ + 1) run from 0 to 1, with the slope flattening to
            // zero at the end.
            t = t / d - 1;
            return c * (t * t * t + 1) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            t /= d / 2;
            if (t < 1) return c / 2 * t * t * t + b;
            // t -= 2 moves the second half into −1..0, so t³ + 2 runs from 1 to 2 and the result
            // runs from b + c/2 to b + c.
            t -= 2;
            return c / 2 * (t * t * t + 2) + b;
        }
    }

    public static class Quart
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            t /= d;
            return c * t * t * t * t + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            t = t / d - 1;
            return -c * (t * t * t * t - 1) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            t /= d / 2;
            if (t < 1) return c / 2 * t * t * t * t + b;
            t -= 2;
            return -c / 2 * (t * t * t * t - 2) + b;
        }
    }

    public static class Quint
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            t /= d;
            return c * t * t * t * t * t + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            t = t / d - 1;
            return c * (t * t * t * t * t + 1) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            t /= d / 2;
            if (t < 1) return c / 2 * t * t * t * t * t + b;
            t -= 2;
            return c / 2 * (t * t * t * t * t + 2) + b;
        }
    }

    public static class Sine
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            // The cosine runs from 1 at t = 0 to 0 at t = d, so −c × cos + c + b goes from b to b
            // + c.
            return -c * (float)System.Math.Cos(t / d * (System.Math.PI / 2)) + c + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            return c * (float)System.Math.Sin(t / d * (System.Math.PI / 2)) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            // The cosine runs from 1 to −1 over 0..d, so −(cos − 1)/2 runs from 0 to 1.
            return -c / 2 * ((float)System.Math.Cos(System.Math.PI * t / d) - 1) + b;
        }
    }

    public static class Expo
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            // At t = 0 the formula would give c × 2^−10, about c/1024, instead of b; this case
            // returns b exactly.
            return t == 0 ? b : c * pow2(10 * (t / d - 1)) + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            // At t = d the formula would stop at c × (1 − 2^−10), so the end value b + c is
            // returned exactly.
            return t == d ? b + c : c * (-pow2(-10 * t / d) + 1) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            if (t == 0) return b;
            if (t == d) return b + c;
            t /= d / 2;
            if (t < 1) return c / 2 * pow2(10 * (t - 1)) + b;
            t--;
            return c / 2 * (-pow2(-10 * t) + 2) + b;
        }

        private static float pow2(float exponent)
        {
            return (float)System.Math.Pow(2, exponent);
        }
    }

    public static class Circ
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            t /= d;
            // 1 − t² must not be negative; t outside 0..d makes the square root return NaN.
            return -c * (sqrt(1 - t * t) - 1) + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            t = t / d - 1;
            return c * sqrt(1 - t * t) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            t /= d / 2;
            if (t < 1) return -c / 2 * (sqrt(1 - t * t) - 1) + b;
            t -= 2;
            return c / 2 * (sqrt(1 - t * t) + 1) + b;
        }

        private static float sqrt(float value)
        {
            return (float)System.Math.Sqrt(value);
        }
    }

    public static class Back
    {
        /// <summary>
        /// Sets how far Back curves go past their range. With it, EaseIn dips below b before
        /// rising: t/d = 0.5 gives (2.70158 × 0.5 − 1.70158) × 0.25 ≈ −0.0877 of c.
        /// </summary>
        private const float _overshoot = 1.70158f;

        public static float EaseIn(float t, float b, float c, float d)
        {
            float s = _overshoot;
            t /= d;
            return c * t * t * ((s + 1) * t - s) + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            float s = _overshoot;
            t = t / d - 1;
            return c * (t * t * ((s + 1) * t + s) + 1) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            // The in-out curve uses a larger value, s ≈ 2.595, and builds both halves the way the
            // other EaseInOut methods do.
            float s = _overshoot * 1.525f;
            t /= d / 2;
            if (t < 1) return c / 2 * (t * t * ((s + 1) * t - s)) + b;
            t -= 2;
            return c / 2 * (t * t * ((s + 1) * t + s) + 2) + b;
        }
    }

    public static class Bounce
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            // Runs EaseOut backwards in time and flips it, so the bounces come at the start. At t
            // = 0 this gives c − EaseOut(d) + b = c − c + b = b.
            return c - EaseOut(d - t, 0, c, d) + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            t /= d;
            // The curve is four parabolic arcs in normalised time, split at 1/2.75, 2/2.75 and
            // 2.5/2.75. 7.5625 is 2.75², so the first arc reaches exactly c at t = 1/2.75. The
            // later arcs touch c at both ends and dip in their middles to 0.75, 0.9375 and
            // 0.984375 of c.
            if (t < 1 / 2.75f)
            {
                return c * (7.5625f * t * t) + b;
            }
            if (t < 2 / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return c * (7.5625f * t * t + .75f) + b;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return c * (7.5625f * t * t + .9375f) + b;
            }
            t -= 2.625f / 2.75f;
            return c * (7.5625f * t * t + .984375f) + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            // Each half runs the whole curve at double speed and half height. At t = d/2 the
            // second branch calls EaseOut(0) = 0 and returns c/2 + b.
            if (t < d / 2) return EaseIn(t * 2, 0, c, d) * .5f + b;
            return EaseOut(t * 2 - d, 0, c, d) * .5f + c * .5f + b;
        }
    }

    public static class Elastic
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            // The exact ends are needed because the formula would leave a small 2^−10 wobble at t
            // = 0 instead of b.
            if (t == 0) return b;
            t /= d;
            if (t == 1) return b + c;
            // p is the sine's period in time units, 0.3 of d. s = p/4 sets the phase so that at
            // the end, with t shifted to 0, sin(−π/2) = −1 and the result is b + c.
            float p = d * .3f;
            float s = p / 4;
            t -= 1;
            return -(c * pow2(10 * t) * sin((t * d - s) * 2 * (float)System.Math.PI / p)) + b;
        }

        public static float EaseOut(float t, float b, float c, float d)
        {
            if (t == 0) return b;
            t /= d;
            if (t == 1) return b + c;
            float p = d * .3f;
            float s = p / 4;
            return c * pow2(-10 * t) * sin((t * d - s) * 2 * (float)System.Math.PI / p) + c + b;
        }

        public static float EaseInOut(float t, float b, float c, float d)
        {
            if (t == 0) return b;
            t /= d / 2;
            // After halving, t runs from 0 to 2, so 2 marks the end; here the period grows to 0.45
            // d.
            if (t == 2) return b + c;
            float p = d * (.3f * 1.5f);
            float s = p / 4;
            // A negative t after the shift is the first half, an EaseIn shape at half height. The
            // rest decays toward b + c the way EaseOut does.
            t -= 1;
            if (t < 0) return -.5f * (c * pow2(10 * t) * sin((t * d - s) * 2 * (float)System.Math.PI / p)) + b;
            return c * pow2(-10 * t) * sin((t * d - s) * 2 * (float)System.Math.PI / p) * .5f + c + b;
        }

        private static float pow2(float exponent)
        {
            return (float)System.Math.Pow(2, exponent);
        }

        private static float sin(float value)
        {
            return (float)System.Math.Sin(value);
        }
    }
}
