using System;
using System.IO;

namespace NnmMessaging {
    /// <summary>
    /// An event record with a type number, a title and details for display, and a body each
    /// event type encodes itself.
    /// </summary>
    public abstract class NtiEvent {
        public abstract int EventType { get; }

        public abstract String Title { get; }

        public abstract String Details { get; }

        public abstract void EncodeBody(Stream os);

        public abstract void DecodeBody(Stream ios);
    }
}
