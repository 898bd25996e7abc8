/*
 * Keeps subscribers in one multicast event, and derived classes call Publish to pass a value to
 * each of them in the order they subscribed.
 */
namespace Pritaza {
    public class BasePubSub<T>: PubSub<T> {
        private event Subscriber<T> subscriber;

        public virtual void Subscribe(Subscriber<T> sub) {
            subscriber += sub;
        }

        public void Unsubscribe(Subscriber<T> sub) {
            subscriber -= sub;
        }

        protected void Publish(T v) {
            // The event field is null while nobody is subscribed, and invoking it then would
            // throw.
            if(subscriber == null)
                return;
            subscriber.Invoke(v);
        }
    }
}
