/*
 * Adapts a Unity UI Slider to PubSub<float>: each subscriber is wrapped in a UnityAction<float> on
 * onValueChanged and receives the new slider value. The subscriber and wrapper pairs let
 * Unsubscribe remove the exact listener it added. Extension methods build the adapter from a
 * GameObject or a Slider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pritaza {
    public class PubSubSlider: PubSub<float> {
        Slider slider;
        /// <summary>
        /// Keeps the wrapper registered for each subscriber, since RemoveListener matches only that
        /// same instance.
        /// </summary>
        readonly List<KeyValuePair<Subscriber<float>, UnityAction<float>>> listeners = new List<KeyValuePair<Subscriber<float>, UnityAction<float>>>();

        public PubSubSlider(Slider s) {
            this.slider = s;
        }
        public void Subscribe(Subscriber<float> subscriber) {
            UnityAction<float> listener = (float val) =>
            {
                subscriber.Invoke(val);    
            };
            listeners.Add(new KeyValuePair<Subscriber<float>, UnityAction<float>>(subscriber, listener));
            this.slider.onValueChanged.AddListener(listener);
        }
        public void Unsubscribe(Subscriber<float> subscriber) {
            // Each call removes only the newest matching pair, so a subscriber added twice needs
            // two calls, and one never added causes no change.
            for(int i = listeners.Count - 1; i >= 0; i--) {
                if(listeners[i].Key != subscriber)
                    continue;
                UnityAction<float> listener = listeners[i].Value;
                listeners.RemoveAt(i);
                this.slider.onValueChanged.RemoveListener(listener);
                return;
            }
        }
    }

    public static class NativeSliderExtension {
        public static PubSubSlider ToPubSubSlider(this GameObject source) {
            return new PubSubSlider(source.GetComponent<Slider>());
        }
        public static PubSubSlider ToPubSub(this Slider source) {
            return new PubSubSlider(source);
        }
    }
}
