namespace NnmMessaging {
    /// <summary>
    /// A network manager message. Its fields are written and read by the visitor encoder and
    /// decoder; MessageId pairs a reply with its request.
    /// </summary>
    public abstract class NtiNetMsg {
        private int messageId;

        public int MessageId { get { return messageId; } set { messageId = value; } }

        public abstract int OpCode { get; }

        public abstract void Accept(INtiNetMsgElementVisitor visitor);
    }
}
