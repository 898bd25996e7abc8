/*
 * Holds a current value and publishes only real changes, and each new subscriber is called at once
 * with the present value.
 */
using System;
using System.Collections.Generic;

namespace Pritaza {
    public class PubSubValue<T>: BasePubSub<T> {
        T val;

        public PubSubValue() {
            val = default(T);
        }
        
        public PubSubValue(T v) {
            val = v;
        }

        public override void Subscribe(Subscriber<T> sub) {
            base.Subscribe(sub);
            sub(val);
        }

        public void SetValue(T v) {
            // The default comparer suppresses repeats: with 3 stored, SetValue(3) is silent, while
            // SetValue(4) stores 4 and publishes 4.
            if(EqualityComparer<T>.Default.Equals(val, v))
                return;
            val = v;
            Publish(val);
        }

        public T GetValue() {
            return val;
        }
        
        public static implicit operator T(PubSubValue<T> self) {
            return self.GetValue();
        }
    }
    
}
