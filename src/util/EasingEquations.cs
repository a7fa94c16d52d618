/*
 * GetDoubleEquation is the one dispatch point. Its switch on SplineEasing returns either a private
 * curve or, for OutIn members, a closure that outIn builds from the matching pair of curves.
 * GetEquation and the two Cubic wrappers narrow those double curves to float. No state is shared,
 * and each curve depends only on its four arguments. Every curve divides by _d, so _d must be
 * nonzero.
 */
using System;

namespace aldetor.util {
    /// <summary>
    /// _c is the change, not the end value: with _b 10 and _c 5, the curve ends at 15.
    /// </summary>
    public delegate double EasingDoubleEquationDelegate(
        double _t, double _b, double _c, double _d);

    public delegate float EasingEquationDelegate(
        float _t, float _b, float _c, float _d);

    /// <summary>
    /// The easing curve for each SplineEasing member, in the time, start value, change and
    /// duration form of the delegates above. Every curve starts at _b for _t 0 and ends at
    /// _b + _c for _t equal to _d; Back and Elastic overshoot in between. The OutIn variants run
    /// the Out curve over the first half of the change and the In curve over the second half.
    /// The curves are computed in double; the float forms cast the result.
    /// </summary>
    public static class EasingEquations {
        /// <summary>
        /// At half time backIn gives 0.25 × (2.70158 × 0.5 − 1.70158) ≈ −0.088, so it dips about
        /// 8.8% of _c below _b before it rises.
        /// </summary>
        private const double BACK_OVERSHOOT = 1.70158;

        /// <summary>
        /// Direct cases return a static curve. Each OutIn case calls outIn, which builds a new
        /// closure on every call to this method.
        /// </summary>
        public static EasingDoubleEquationDelegate GetDoubleEquation(SplineEasing _easing) {
            switch (_easing) {
                case SplineEasing.QuadOut: return quadOut;
                case SplineEasing.QuadIn: return quadIn;
                case SplineEasing.QuadOutIn: return outIn(quadOut, quadIn);
                case SplineEasing.QuadInOut: return quadInOut;
                case SplineEasing.ExpoOut: return expoOut;
                case SplineEasing.ExpoIn: return expoIn;
                case SplineEasing.ExpoOutIn: return outIn(expoOut, expoIn);
                case SplineEasing.ExpoInOut: return expoInOut;
                case SplineEasing.CircOut: return circOut;
                case SplineEasing.CircIn: return circIn;
                case SplineEasing.CircOutIn: return outIn(circOut, circIn);
                case SplineEasing.CircInOut: return circInOut;
                case SplineEasing.BounceIn: return bounceIn;
                case SplineEasing.BounceOut: return bounceOut;
                case SplineEasing.BounceInOut: return bounceInOut;
                case SplineEasing.BounceOutIn: return outIn(bounceOut, bounceIn);
                case SplineEasing.BackIn: return backIn;
                case SplineEasing.BackOut: return backOut;
                case SplineEasing.BackInOut: return backInOut;
                case SplineEasing.BackOutIn: return outIn(backOut, backIn);
                case SplineEasing.SineIn: return sineIn;
                case SplineEasing.SineOut: return sineOut;
                case SplineEasing.SineInOut: return sineInOut;
                case SplineEasing.SineOutIn: return outIn(sineOut, sineIn);
                case SplineEasing.CubicIn: return cubicIn;
                case SplineEasing.CubicOut: return cubicOut;
                case SplineEasing.CubicInOut: return cubicInOut;
                case SplineEasing.CubicOutIn: return outIn(cubicOut, cubicIn);
                case SplineEasing.QuartIn: return quartIn;
                case SplineEasing.QuartOut: return quartOut;
                case SplineEasing.QuartInOut: return quartInOut;
                case SplineEasing.QuartOutIn: return outIn(quartOut, quartIn);
                case SplineEasing.QuintIn: return quintIn;
                case SplineEasing.QuintOut: return quintOut;
                case SplineEasing.QuintInOut: return quintInOut;
                case SplineEasing.QuintOutIn: return outIn(quintOut, quintIn);
                case SplineEasing.ElasticIn: return elasticIn;
                case SplineEasing.ElasticOut: return elasticOut;
                case SplineEasing.ElasticInOut: return elasticInOut;
                case SplineEasing.ElasticOutIn: return outIn(elasticOut, elasticIn);
                // Linear has no case of its own and lands here, as does any value outside the
                // listed members, such as a cast integer.
                default: return linear;
            }
        }

        /// <summary>
        /// The same curve as GetDoubleEquation, computed in double and returned as float.
        /// </summary>
        public static EasingEquationDelegate GetEquation(SplineEasing _easing) {
            // The switch runs once, here. The lambda below captures the chosen curve, so
            // evaluating it skips the lookup.
            EasingDoubleEquationDelegate equation = GetDoubleEquation(_easing);
            return (_t, _b, _c, _d) => (float)equation(_t, _b, _c, _d);
        }

        /// <summary>
        /// The cubic curves as EasingEquationDelegate, for a ValueEasing made from an equation
        /// rather than a SplineEasing member.
        /// </summary>
        public static float CubicEaseIn(float _t, float _b, float _c, float _d) {
            return (float)cubicIn(_t, _b, _c, _d);
        }

        public static float CubicEaseOut(float _t, float _b, float _c, float _d) {
            return (float)cubicOut(_t, _b, _c, _d);
        }

        /// <summary>
        /// Doubling _t maps the first half onto the full 0 to _d range, and for the second half
        /// subtracting _d does the same. With quad curves, _b 0, _c 100 and _d 1, _t 0.25 gives
        /// quadOut(0.5, 0, 50, 1) = 37.5, and _t 0.75 gives quadIn(0.5, 50, 50, 1) = 62.5.
        /// </summary>
        private static EasingDoubleEquationDelegate outIn(EasingDoubleEquationDelegate _out, EasingDoubleEquationDelegate _in) {
            return (_t, _b, _c, _d) => {
                // _t exactly at _d / 2 takes the _in branch at its start, giving _b + _c / 2. That
                // is the value _out reaches at its end, so the joined curve has no jump.
                if (_t < _d / 2) {
                    return _out(_t * 2, _b, _c / 2, _d);
                }
                return _in(_t * 2 - _d, _b + _c / 2, _c / 2, _d);
            };
        }

        private static double linear(double _t, double _b, double _c, double _d) {
            return _c * _t / _d + _b;
        }

        private static double quadIn(double _t, double _b, double _c, double _d) {
            _t /= _d;
            return _c * _t * _t + _b;
        }

        /// <summary>
        /// Computes _c × u × (2 − u) and comes to rest at the end; at u 0.5 it gives 0.75 of the
        /// change.
        /// </summary>
        private static double quadOut(double _t, double _b, double _c, double _d) {
            _t /= _d;
            return -_c * _t * (_t - 2) + _b;
        }

        /// <summary>
        /// Scaling by _d / 2 makes u run from 0 to 2. From u 1 on, u is shifted by 1 into a quadOut
        /// on the second half of the change. Both sides give _b + _c / 2 at u 1.
        /// </summary>
        private static double quadInOut(double _t, double _b, double _c, double _d) {
            _t /= _d / 2;
            if (_t < 1) {
                return _c / 2 * _t * _t + _b;
            }
            _t -= 1;
            return -_c / 2 * (_t * (_t - 2) - 1) + _b;
        }

        /// <summary>
        /// The guard is needed because at _t 0 the power is 2^−10 ≈ 0.00098, not zero, so without
        /// it the curve would start slightly above _b. At _t == _d the power is 2^0, so the end is
        /// exact.
        /// </summary>
        private static double expoIn(double _t, double _b, double _c, double _d) {
            if (_t == 0) {
                return _b;
            }
            return _c * Math.Pow(2, 10 * (_t / _d - 1)) + _b;
        }

        /// <summary>
        /// The guard at _t == _d returns the exact end, since 1 − 2^−10 would stop about 0.1% of _c
        /// short. At _t 0 the formula already gives _b.
        /// </summary>
        private static double expoOut(double _t, double _b, double _c, double _d) {
            if (_t == _d) {
                return _b + _c;
            }
            return _c * (-Math.Pow(2, -10 * _t / _d) + 1) + _b;
        }

        private static double expoInOut(double _t, double _b, double _c, double _d) {
            if (_t == 0) {
                return _b;
            }
            if (_t == _d) {
                return _b + _c;
            }
            _t /= _d / 2;
            if (_t < 1) {
                return _c / 2 * Math.Pow(2, 10 * (_t - 1)) + _b;
            }
            _t -= 1;
            return _c / 2 * (-Math.Pow(2, -10 * _t) + 2) + _b;
        }

        /// <summary>
        /// Computes _c × (1 − √(1 − u²)), about 0.134 of the change at u 0.5. If _t leaves the
        /// range 0 to _d, 1 − u² goes negative and Math.Sqrt returns NaN; the same holds for
        /// circOut and circInOut.
        /// </summary>
        private static double circIn(double _t, double _b, double _c, double _d) {
            _t /= _d;
            return -_c * (Math.Sqrt(1 - _t * _t) - 1) + _b;
        }

        private static double circOut(double _t, double _b, double _c, double _d) {
            _t = _t / _d - 1;
            return _c * Math.Sqrt(1 - _t * _t) + _b;
        }

        private static double circInOut(double _t, double _b, double _c, double _d) {
            _t /= _d / 2;
            if (_t < 1) {
                return -_c / 2 * (Math.Sqrt(1 - _t * _t) - 1) + _b;
            }
            _t -= 2;
            return _c / 2 * (Math.Sqrt(1 - _t * _t) + 1) + _b;
        }

        /// <summary>
        /// Builds four arcs of 7.5625 × u², where 7.5625 = 2.75², split at u 1/2.75, 2/2.75 and
        /// 2.5/2.75, about 0.364, 0.727 and 0.909. Each arc touches 1 at its edges and sags to
        /// 0.75, 0.9375 and 0.984375, so each bounce is a quarter the height of the one before. At
        /// u 0.5 the second arc gives 7.5625 × (0.5 − 0.5455)² + 0.75 ≈ 0.766.
        /// </summary>
        private static double bounceOut(double _t, double _b, double _c, double _d) {
            _t /= _d;
            if (_t < 1 / 2.75) {
                return _c * (7.5625 * _t * _t) + _b;
            }
            if (_t < 2 / 2.75) {
                _t -= 1.5 / 2.75;
                return _c * (7.5625 * _t * _t + 0.75) + _b;
            }
            if (_t < 2.5 / 2.75) {
                _t -= 2.25 / 2.75;
                return _c * (7.5625 * _t * _t + 0.9375) + _b;
            }
            _t -= 2.625 / 2.75;
            return _c * (7.5625 * _t * _t + 0.984375) + _b;
        }

        /// <summary>
        /// Evaluates bounceOut at _d − _t from 0 and subtracts the result from _c, which moves the
        /// bounces to the start.
        /// </summary>
        private static double bounceIn(double _t, double _b, double _c, double _d) {
            return _c - bounceOut(_d - _t, 0, _c, _d) + _b;
        }

        /// <summary>
        /// Each half runs on doubled time with start 0 and the full _c, then is halved. The second
        /// half adds _c × 0.5 so that it starts where the first half ended.
        /// </summary>
        private static double bounceInOut(double _t, double _b, double _c, double _d) {
            if (_t < _d / 2) {
                return bounceIn(_t * 2, 0, _c, _d) * 0.5 + _b;
            }
            return bounceOut(_t * 2 - _d, 0, _c, _d) * 0.5 + _c * 0.5 + _b;
        }

        private static double backIn(double _t, double _b, double _c, double _d) {
            _t /= _d;
            return _c * _t * _t * ((BACK_OVERSHOOT + 1) * _t - BACK_OVERSHOOT) + _b;
        }

        /// <summary>
        /// Shifting u to run from −1 to 0 mirrors backIn: at half time the curve reaches about
        /// 1.088 of the change, above _b + _c, and only settles there at _t == _d.
        /// </summary>
        private static double backOut(double _t, double _b, double _c, double _d) {
            _t = _t / _d - 1;
            return _c * (_t * _t * ((BACK_OVERSHOOT + 1) * _t + BACK_OVERSHOOT) + 1) + _b;
        }

        private static double backInOut(double _t, double _b, double _c, double _d) {
            // s = 1.70158 × 1.525 ≈ 2.595 is the overshoot used for both halves in place of
            // BACK_OVERSHOOT.
            double s = BACK_OVERSHOOT * 1.525;
            _t /= _d / 2;
            if (_t < 1) {
                return _c / 2 * (_t * _t * ((s + 1) * _t - s)) + _b;
            }
            _t -= 2;
            return _c / 2 * (_t * _t * ((s + 1) * _t + s) + 2) + _b;
        }

        private static double sineIn(double _t, double _b, double _c, double _d) {
            return -_c * Math.Cos(_t / _d * (Math.PI / 2)) + _c + _b;
        }

        private static double sineOut(double _t, double _b, double _c, double _d) {
            return _c * Math.Sin(_t / _d * (Math.PI / 2)) + _b;
        }

        /// <summary>
        /// A single half-cosine spans the whole duration, so no branch is needed. At _t = _d / 2,
        /// cos(π/2) = 0 gives exactly _b + _c / 2.
        /// </summary>
        private static double sineInOut(double _t, double _b, double _c, double _d) {
            return -_c / 2 * (Math.Cos(Math.PI * _t / _d) - 1) + _b;
        }

        private static double cubicIn(double _t, double _b, double _c, double _d) {
            _t /= _d;
            return _c * _t * _t * _t + _b;
        }

        private static double cubicOut(double _t, double _b, double _c, double _d) {
            _t = _t / _d - 1;
            return _c * (_t * _t * _t + 1) + _b;
        }

        private static double cubicInOut(double _t, double _b, double _c, double _d) {
            _t /= _d / 2;
            if (_t < 1) {
                return _c / 2 * _t * _t * _t + _b;
            }
            _t -= 2;
            return _c / 2 * (_t * _t * _t + 2) + _b;
        }

        private static double quartIn(double _t, double _b, double _c, double _d) {
            _t /= _d;
            return _c * _t * _t * _t * _t + _b;
        }

        /// <summary>
        /// The result is negated because an even power of u − 1 stays positive. This gives 1 − (u −
        /// 1)⁴, which is 0.9375 of the change at half time.
        /// </summary>
        private static double quartOut(double _t, double _b, double _c, double _d) {
            _t = _t / _d - 1;
            return -_c * (_t * _t * _t * _t - 1) + _b;
        }

        private static double quartInOut(double _t, double _b, double _c, double _d) {
            _t /= _d / 2;
            if (_t < 1) {
                return _c / 2 * _t * _t * _t * _t + _b;
            }
            _t -= 2;
            return -_c / 2 * (_t * _t * _t * _t - 2) + _b;
        }

        private static double quintIn(double _t, double _b, double _c, double _d) {
            _t /= _d;
            return _c * _t * _t * _t * _t * _t + _b;
        }

        /// <summary>
        /// The power is odd, so no sign flip is needed here; at half time the result is 0.96875 of
        /// the change.
        /// </summary>
        private static double quintOut(double _t, double _b, double _c, double _d) {
            _t = _t / _d - 1;
            return _c * (_t * _t * _t * _t * _t + 1) + _b;
        }

        private static double quintInOut(double _t, double _b, double _c, double _d) {
            _t /= _d / 2;
            if (_t < 1) {
                return _c / 2 * _t * _t * _t * _t * _t + _b;
            }
            _t -= 2;
            return _c / 2 * (_t * _t * _t * _t * _t + 2) + _b;
        }

        /// <summary>
        /// Oscillates with period p = 0.3 × _d and phase s = p / 4, and its amplitude grows as
        /// 2^(10 × (u − 1)). The guards return the ends exactly; at _t 0 the formula would leave a
        /// small sine term scaled by 2^−10 instead of _b.
        /// </summary>
        private static double elasticIn(double _t, double _b, double _c, double _d) {
            if (_t == 0) {
                return _b;
            }
            _t /= _d;
            if (_t == 1) {
                return _b + _c;
            }
            double p = _d * 0.3;
            double s = p / 4;
            // After the shift u runs from −1 to 0, and multiplying by _d brings it back to the
            // time units of p and s. At u 0 the sine is sin(−π/2) = −1, so the result is _b + _c.
            _t -= 1;
            return -(_c * Math.Pow(2, 10 * _t) * Math.Sin((_t * _d - s) * (2 * Math.PI) / p)) + _b;
        }

        /// <summary>
        /// Oscillates around _b + _c with amplitude 2^(−10 × u), which decays toward the end. At u
        /// 0 the sine is −1, which cancels the + _c and leaves _b.
        /// </summary>
        private static double elasticOut(double _t, double _b, double _c, double _d) {
            if (_t == 0) {
                return _b;
            }
            _t /= _d;
            if (_t == 1) {
                return _b + _c;
            }
            double p = _d * 0.3;
            double s = p / 4;
            return _c * Math.Pow(2, -10 * _t) * Math.Sin((_t * _d - s) * (2 * Math.PI) / p) + _c + _b;
        }

        /// <summary>
        /// The period widens to p = 0.45 × _d. Since u runs from 0 to 2, the end test is u == 2.
        /// After subtracting 1, negative u is the growing first half, scaled by −0.5; the rest is
        /// the decaying second half, scaled by 0.5 and raised by _c.
        /// </summary>
        private static double elasticInOut(double _t, double _b, double _c, double _d) {
            if (_t == 0) {
                return _b;
            }
            _t /= _d / 2;
            if (_t == 2) {
                return _b + _c;
            }
            double p = _d * (0.3 * 1.5);
            double s = p / 4;
            _t -= 1;
            if (_t < 0) {
                return -0.5 * (_c * Math.Pow(2, 10 * _t) * Math.Sin((_t * _d - s) * (2 * Math.PI) / p)) + _b;
            }
            return _c * Math.Pow(2, -10 * _t) * Math.Sin((_t * _d - s) * (2 * Math.PI) / p) * 0.5 + _c + _b;
        }
    }
}
