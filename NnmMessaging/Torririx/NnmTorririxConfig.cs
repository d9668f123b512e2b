namespace NnmMessaging.Torririx {
    /// <summary>
    /// The configuration file (config.xml) as bytes, answer to NnmGetConfig.
    /// </summary>
    public class NnmTorririxConfigReturn : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxConfigReturn;

        public byte[] config = new byte[0];

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// A configuration file (config.xml) to load and save.
    /// </summary>
    public class NnmTorririxSaveConfig : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxConfigSave;

        public byte[] Config = new byte[0];

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Clears the call log.
    /// </summary>
    public class NnmAirLoggerClear : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxTransmitLoggerClear;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
