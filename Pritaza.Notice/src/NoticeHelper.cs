/*
 * Easing curves that turn elapsed time into an animation fraction, plus a coroutine that runs a
 * callback at the end of the current frame. Both are static and keep no state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Pritaza
{
    public class NoticeHelper
    {
        /// <summary>
        /// Easing curve choices for GetFraction.
        /// </summary>
        public enum InterpolateFuntion
        {
            Linear,
            SquareIn,
            ExpoOut,
            CubicOut,
            CubicOutBack,
            Spring,
        }

        /// <summary>
        /// Maps elapsed cur out of time to an eased fraction that is 0 at the start. A time of zero
        /// divides by zero (ExpoOut gives 1).
        /// </summary>
        public static float GetFraction(float cur, float time, InterpolateFuntion easetype)
        {
            float v = 0;
            switch (easetype)
            {
                case InterpolateFuntion.Linear:
                    v = cur / time;
                    break;
                case InterpolateFuntion.ExpoOut:
                    // Exactly 1 at cur equal to time, where the curve alone would give 1 - 2^-10.
                    v = cur >= time ? 1 : (1 - Mathf.Pow(2, -10 * cur / time));
                    break;
                case InterpolateFuntion.SquareIn:
                    v = Mathf.Pow(cur / time, 2);
                    break;
                case InterpolateFuntion.CubicOut:
                    {
                        // At half the time x is 0.5, giving 1 - 0.125 = 0.875, a fast start that
                        // slows toward 1.
                        float x = (1 - cur / time);
                        v = 1 - Mathf.Pow(x, 3);
                    }
                    break;
                case InterpolateFuntion.CubicOutBack:
                    {
                        float s = 1.5f;
                        // Goes from 0 at the start to 1 at the end with an overshoot between: at
                        // 0.8 of the time x = -0.36 and the result is about 1.078.
                        float x = Mathf.Pow(cur / time, 2) - 1;
                        v = Mathf.Pow(x, 2) * ((s + 1) * x + s) + 1;
                    }
                    break;
                case InterpolateFuntion.Spring:
                    // The cosine reaches zero at the end, so the result is exactly 1 there; at 0.4
                    // of the time it is about 1.09, an overshoot.
                    v = 1 - (Mathf.Exp(-6 * cur / time) * Mathf.Cos((cur / time) * 2.5f * Mathf.PI));
                    break;
                default:
                    v = cur / time;
                    break;
            }
            return v;
        }

        /// <summary>
        /// Has to be started as a coroutine; the callback runs after the current frame has finished
        /// rendering.
        /// </summary>
        public static IEnumerator DelayFrame(System.Action callback)
        {
            yield return new WaitForEndOfFrame();

            callback?.Invoke();
        }

    }
}
