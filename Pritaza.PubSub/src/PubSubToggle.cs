/*
 * Adapts a Unity UI Toggle to PubSub<bool>: each subscriber is wrapped in a UnityAction<bool> on
 * onValueChanged and receives the new toggle state. The stored pairs let Unsubscribe find and
 * remove the listener it added. Extension methods build the adapter from a GameObject or a Toggle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pritaza {
    public class PubSubToggle: PubSub<bool> {
        Toggle toggle;
        /// <summary>
        /// Keeps the wrapper registered for each subscriber, since RemoveListener matches only that
        /// same instance.
        /// </summary>
        readonly List<KeyValuePair<Subscriber<bool>, UnityAction<bool>>> listeners = new List<KeyValuePair<Subscriber<bool>, UnityAction<bool>>>();

        public PubSubToggle(Toggle t) {
            this.toggle = t;
        }
        public void Subscribe(Subscriber<bool> subscriber) {
            UnityAction<bool> listener = (bool val) =>
            {
                subscriber.Invoke(val);    
            };
            listeners.Add(new KeyValuePair<Subscriber<bool>, UnityAction<bool>>(subscriber, listener));
            this.toggle.onValueChanged.AddListener(listener);
        }
        public void Unsubscribe(Subscriber<bool> subscriber) {
            // Each call removes only the newest matching pair, so a duplicate subscription needs
            // two calls, and an unknown subscriber causes no change.
            for(int i = listeners.Count - 1; i >= 0; i--) {
                if(listeners[i].Key != subscriber)
                    continue;
                UnityAction<bool> listener = listeners[i].Value;
                listeners.RemoveAt(i);
                this.toggle.onValueChanged.RemoveListener(listener);
                return;
            }
        }
    }

    public static class NativeToggleExtension {
        public static PubSubToggle ToPubSubToggle(this GameObject source) {
            return new PubSubToggle(source.GetComponent<Toggle>());
        }
        public static PubSubToggle ToPubSub(this Toggle source) {
            return new PubSubToggle(source);
        }
    }
}
