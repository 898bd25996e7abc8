/*
 * Tests for a tweening API, run inside a scene that Player.Wait moves forward in time. Each test
 * creates GameObjects, starts one or more tweens and checks position, scale, alpha or audio values
 * partway through and after the end. Completion callbacks go by name to a shared Receiver, whose
 * calls list records both their order and the fact that they arrived.
 */
using System.Collections;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pritaza.Tests
{
    public class TweenTests : SceneTest
    {
        class Receiver : MonoBehaviour
        {
            public readonly List<string> calls = new List<string>();
            public int ticks;

            /// <summary>
            /// Found by the name "Done" that Report puts in each OnComplete. It records the "call"
            /// entry of the Hashtable so tests can compare callback order.
            /// </summary>
            void Done(Hashtable parameters) { calls.Add((string)parameters["call"]); }
            /// <summary>
            /// Reached by name through the onupdate option. It counts calls on the tweened object's
            /// own Receiver.
            /// </summary>
            void Tick() { ticks++; }
        }

        readonly Receiver log;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty log.
        /// </summary>
        public TweenTests() { log = new GameObject("Log", typeof(Receiver)).GetComponent<Receiver>(); }

        Tween.OnComplete Report(string call)
        {
            return new Tween.OnComplete { callback = "Done", callback_params = new Hashtable { ["call"] = call }, target = log.gameObject };
        }

        [Fact]
        public void MoveTo_reaches_the_position_then_sends_oncomplete()
        {
            GameObject cube = new GameObject("Cube");
            Tween.MoveTo(cube, new Vector3(10, 0, 0), 1, null, Report("move"));
            Player.Wait(0.5f);
            // At half time the cube must have moved but not arrived, and no callback may have
            // fired yet.
            Assert.InRange(cube.transform.position.x, 1, 9.99f);
            Assert.Empty(log.calls);
            Player.Wait(0.55f);
            Assert.Equal(new Vector3(10, 0, 0), cube.transform.position);
            Assert.Equal(new[] { "move" }, log.calls);
        }

        [Theory]
        [InlineData("MoveFrom", 0.5f, 0f)]
        [InlineData("ScaleTo", 1f, 0.5f)]
        [InlineData("ScaleFrom", 0.5f, 1f)]
        [InlineData("FadeTo", 1f, 0.5f)]
        [InlineData("FadeFrom", 0.5f, 1f)]
        [InlineData("AudioTo", 1f, 0.5f)]
        public void Each_call_takes_its_target_from_the_start_to_the_end(string call, float afterCall, float atEnd)
        {
            GameObject go = new GameObject("Target", typeof(RawImage), typeof(AudioSource));
            AudioSource audio = go.GetComponent<AudioSource>();
            Vector3 half = new Vector3(0.5f, 0.5f, 0.5f);
            // Picks the value to check from the call's prefix. AudioTo sets pitch and volume to
            // 0.5 together, so the two must match at every read.
            float Read()
            {
                if (call.StartsWith("Move")) return go.transform.position.x;
                if (call.StartsWith("Scale")) return go.transform.localScale.x;
                if (call.StartsWith("Fade")) return go.GetComponent<RawImage>().color.a;
                Assert.Equal(audio.pitch, audio.volume);
                return audio.volume;
            }
            switch (call)
            {
                case "MoveFrom": Tween.MoveFrom(go, half, 1, null, Report(call)); break;
                case "ScaleTo": Tween.ScaleTo(go, half, 1, null, Report(call)); break;
                case "ScaleFrom": Tween.ScaleFrom(go, half, 1, null, Report(call)); break;
                case "FadeTo": Tween.FadeTo(go, 0.5f, 1); break;
                case "FadeFrom": Tween.FadeFrom(go, 0.5f, 1); break;
                case "AudioTo": Tween.AudioTo(go, 0.5f, 0.5f, 1, null, Report(call)); break;
            }
            // "From" calls jump to the given value at once. MoveFrom leaves x at 0.5 and then
            // returns it to 0. "To" calls start from the current value, such as scale 1, and end
            // at 0.5.
            Assert.Equal(afterCall, Read());
            Player.Wait(0.5f);
            Assert.NotEqual(afterCall, Read());
            Player.Wait(0.55f);
            Assert.Equal(atEnd, Read());
            // The fade calls are given no OnComplete, so their log must stay empty.
            Assert.Equal(call.StartsWith("Fade") ? new string[0] : new[] { call }, log.calls);
        }

        [Fact]
        public void PunchScale_shakes_then_settles_back()
        {
            GameObject cube = new GameObject("Cube");
            Tween.PunchScale(cube, new Vector3(1, 1, 1), 1);
            // After 0.1 s the scale is shaken away from one. Once the 1 s duration has passed it
            // must be back to exactly one.
            Player.Wait(0.1f);
            Assert.NotEqual(Vector3.one, cube.transform.localScale);
            Player.Wait(1);
            Assert.Equal(Vector3.one, cube.transform.localScale);
        }

        [Fact]
        public void Camera_fade_does_nothing_before_CameraFadeAdd()
        {
            // With no overlay added yet, the fade must create no object and send no callback.
            Tween.CameraFadeTo(1, 0.5f, null, Report("early"));
            Player.Wait(1);
            Assert.Null(Player.Find("iTween Camera Fade"));
            Assert.Empty(log.calls);

            Tween.CameraFadeAdd(new Texture2D(1, 1), 4);
            RawImage overlay = Player.Find("iTween Camera Fade").GetComponent<RawImage>();
            // The overlay starts as half grey with alpha 0, at the depth given by the second
            // argument.
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0), overlay.color);
            Assert.Equal(4, overlay.transform.position.z);
            Tween.CameraFadeTo(0.8f, 0.5f, null, Report("to"));
            Player.Wait(0.6f);
            Assert.Equal(0.8f, overlay.color.a);
            Tween.CameraFadeFrom(0.2f, 0.5f, null, Report("from"));
            // CameraFadeFrom sets alpha to 0.2 at once, then tweens back to the 0.8 reached
            // before.
            Assert.Equal(0.2f, overlay.color.a);
            Player.Wait(0.6f);
            Assert.Equal(0.8f, overlay.color.a);
            Assert.Equal(new[] { "to", "from" }, log.calls);
        }

        [Fact]
        public void Speed_replaces_the_time_and_delay_holds_the_start()
        {
            GameObject cube = new GameObject("Cube");
            // At speed 5 the 10-unit move takes 2 s instead of the given 1 s, after a 1 s delay.
            // At 0.9 s x is still 0. At 2.0 s one linear second has run, so x is about 5. By 3.1 s
            // x is 10.
            Tween.MoveTo(cube, new Vector3(10, 0, 0), 1, new Tween.Options { ease_type = "linear", speed = 5, delay = 1 });
            Player.Wait(0.9f);
            Assert.Equal(0, cube.transform.position.x);
            Player.Wait(1.1f);
            Assert.InRange(cube.transform.position.x, 4.5f, 5.5f);
            Player.Wait(1.1f);
            Assert.Equal(10, cube.transform.position.x);
        }

        [Fact]
        public void Options_default_to_ease_out_expo_and_pass_path_and_onupdate()
        {
            GameObject expo = new GameObject("Expo");
            GameObject linear = new GameObject("Linear", typeof(Receiver));
            Tween.MoveTo(expo, new Vector3(10, 0, 0), 1, new Tween.Options());
            Vector3[] path = { new Vector3(0, 10, 0), new Vector3(10, 10, 0) };
            Tween.MoveTo(linear, new Vector3(-5, 0, 0), 1, new Tween.Options { ease_type = "linear", path = path, onupdate = "Tick" });
            Player.Wait(0.5f);
            // Default ease-out expo is expected to have covered most of the distance at half time.
            Assert.InRange(expo.transform.position.x, 9.5f, 9.9f);
            // The path replaces the (-5,0,0) target, so at half time the object sits at the first
            // path point and ends at the last.
            Assert.Equal(0, Vector3.Distance(new Vector3(0, 10, 0), linear.transform.position), 3);
            Assert.Equal(30, linear.GetComponent<Receiver>().ticks);
            Player.Wait(0.55f);
            Assert.Equal(new Vector3(10, 10, 0), linear.transform.position);
        }
    }
}
