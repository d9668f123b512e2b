/*
 * Requests and replies for the box's stored voice prompts and firmware files: listing each kind,
 * deleting a prompt, removing a firmware file and upgrading from one. The list requests have empty
 * bodies. Both list replies carry a 32-bit count followed by length-prefixed names, and the file
 * operations each carry one name in the first encoding. When decoding, the visitor gives a list
 * reply a new list rather than refilling the one it was built with.
 */
using System.Collections.Generic;

namespace NnmMessaging.Torririx {
    public class NnmTorririxVoicePromptListReq : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxVoicePromptListReq;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmTorririxVoicePromptListResp : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxVoicePromptListResp;

        /// <summary>
        /// Decoding replaces this list object, so a reference taken before decoding no longer
        /// reflects the message.
        /// </summary>
        public List<string> VoicePromptList = new List<string>();

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Deletes one voice prompt file, or every one when VoicePromptFileName is "ALL".
    /// </summary>
    public class NnmTorririxFileTypePromptDelete : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxVoicePromptDelete;

        public string VoicePromptFileName = "";

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmFirmwareFileListReq : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxFirmwareFileListReq;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmFirmwareFileListResp : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxFirmwareFileListResp;

        /// <summary>
        /// This has the same wire layout as VoicePromptList: a count, then each name as a 16-bit
        /// length followed by its bytes.
        /// </summary>
        public List<string> FileNames = new List<string>();

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmFirmwareRemove : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxFirmwareRemove;

        public string FileName = "";

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Upgrades the box with a firmware file already sent to it.
    /// </summary>
    public class NnmFirmwareUpgrade : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxFirmwareFileUpgrade;

        /// <summary>
        /// This names a file on the box; the body holds only the name, not the file's content.
        /// </summary>
        public string FileName = "";

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
