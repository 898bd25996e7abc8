/*
 * Adapts a Unity UI Button to PubSub: each subscriber is wrapped in a UnityAction on onClick that
 * passes the button itself on every click. The wrapper is stored beside its subscriber, so
 * Unsubscribe can remove the same listener object. Extension methods build the adapter from a
 * GameObject, Transform or Button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pritaza {
    public class PubSubButton: PubSub<Button> {
        Button button;
        /// <summary>
        /// Pairs each subscriber with the wrapper given to onClick, because RemoveListener matches
        /// only that instance and a fresh lambda would not match.
        /// </summary>
        readonly List<KeyValuePair<Subscriber<Button>, UnityAction>> listeners = new List<KeyValuePair<Subscriber<Button>, UnityAction>>();

        public PubSubButton(Button b) {
            this.button = b;
        }
        public void Subscribe(Subscriber<Button> subscriber) {
            UnityAction listener = () => {
                subscriber(this.button);
            };
            listeners.Add(new KeyValuePair<Subscriber<Button>, UnityAction>(subscriber, listener));
            this.button.onClick.AddListener(listener);
        }
        public void Unsubscribe(Subscriber<Button> subscriber) {
            // Searching from the end removes only the newest matching pair, so a subscriber added
            // twice stays subscribed once after one call, and an unknown subscriber changes
            // nothing.
            for(int i = listeners.Count - 1; i >= 0; i--) {
                if(listeners[i].Key != subscriber)
                    continue;
                UnityAction listener = listeners[i].Value;
                listeners.RemoveAt(i);
                this.button.onClick.RemoveListener(listener);
                return;
            }
        }
    }

    public static class NativeButtonExtension {
        public static PubSubButton ToPubSubButton(this GameObject source) {
            return new PubSubButton(source.GetComponent<Button>());
        }
        public static PubSubButton ToPubSubButton(this Transform source) {
            return new PubSubButton(source.gameObject.GetComponent<Button>());
        }
        public static PubSubButton ToPubSub(this Button source) {
            return new PubSubButton(source);
        }
    }
}
