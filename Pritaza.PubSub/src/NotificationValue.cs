/*
 * Passes each value given to SetValue straight to the current subscribers without storing it, so a
 * later subscriber gets no earlier value.
 */
using System;

namespace Pritaza {
    public class NotificationValue<T>: BasePubSub<T> {
        public void SetValue(T v) {
            Publish(v);
        }

        public T GetValue() {
            throw new Exception("Not supported");
        }
        
        public static implicit operator T(NotificationValue<T> self) {
            return self.GetValue();
        }
    }
    
}
