using System;

namespace NnmMessaging {
    /// <summary>
    /// A unique id that is kept as text, so it survives XML serialization unchanged.
    /// </summary>
    public class Tuuid {
        public string Value { get; set; }

        public Tuuid() {
            Value = Guid.NewGuid().ToString();
        }

        public override string ToString() {
            return Value;
        }
    }
}
