/*
 * Contract for sources that push values of type T to registered callbacks.
 */
namespace Pritaza {
    public delegate void Subscriber<T>(T val);

    public interface PubSub<T> {
        public void Subscribe(Subscriber<T> subscriber);
        public void Unsubscribe(Subscriber<T> subscriber);
    }
}
