/*
 * Describes every message body once, so encoding and decoding cannot drift apart. Each Visit
 * passes each field to a primitive (Int, Bool, Bytes, Str) and assigns the result back. The
 * encoder writes the value and returns it unchanged; the decoder ignores the value and returns
 * what it reads. The order of calls inside a Visit is therefore the wire order, so reordering,
 * adding or removing a call changes the format for both sides. Composite values such as Long,
 * lists and nested user roles are built here from those primitives, so the subclasses only deal in
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NnmMessaging.auth;
using NnmMessaging.Connections;
using NnmMessaging.Failover;
using NnmMessaging.FileXfer;
using NnmMessaging.Torririx;

namespace NnmMessaging {
    /// <summary>
    /// The fields of every message in their wire order, shared by NtiNetMsgVisitorEncoder and
    /// NtiNetMsgVisitorDecoder: each field goes through one call that writes the value when
    /// encoding and reads it when decoding. Numbers are big-endian (Trident.ByteShift): int 32
    /// bits, long 64 bits, bool 1 byte, DateTime its ticks as a long; a string is a 16-bit byte
    /// count and its bytes; byte[] and lists a 32-bit count and the items. Strings of user roles
    /// and of the user messages (login, signed user role) use the second (I18N) encoding, all others
    /// the first.
    /// </summary>
    public abstract class NtiNetMsgVisitor : INtiNetMsgElementVisitor {
        private readonly Encoding encoding;
        private readonly Encoding i18nEncoding;

        protected NtiNetMsgVisitor(Encoding encoding, Encoding i18nEncoding) {
            this.encoding = encoding;
            this.i18nEncoding = i18nEncoding;
        }

        /// <summary>
        /// Tells the list helpers whether to walk the existing items or to clear the list and
        /// rebuild it from the count just read.
        /// </summary>
        protected abstract bool Decoding { get; }

        protected abstract int Int(int val);

        protected abstract bool Bool(bool val);

        protected abstract byte[] Bytes(byte[] val);

        protected abstract string Str(string val, Encoding enc);

        /// <summary>
        /// Sends the high 32 bits first, then the low 32 bits. For 0x00000001FFFFFFFF the encoder
        /// writes 1, then -1, and the result is (1 &lt;&lt; 32) | 0xFFFFFFFF. The (uint) cast
        /// matters: without it, -1 would sign-extend to all ones and erase the high half.
        /// </summary>
        private long Long(long val) {
            long high = Int((int)(val >> 32));
            return (high << 32) | (uint)Int((int)val);
        }

        private string Str(string val) {
            return Str(val, encoding);
        }

        private string Text(string val) {
            return Str(val, i18nEncoding);
        }

        /// <summary>
        /// The count goes first. When encoding, the list is walked in its own order; when decoding,
        /// it is cleared and filled with count fresh items, so a count of zero or less leaves it
        /// empty. The list must not be null in either direction, because Count is read before the
        /// direction is checked.
        /// </summary>
        private void Items<T>(ICollection<T> items, Action<T> fields) where T : new() {
            int count = Int(items.Count);
            if (!Decoding) {
                foreach (T item in items) {
                    fields(item);
                }
                return;
            }
            items.Clear();
            for (; count > 0; --count) {
                T item = new T();
                fields(item);
                items.Add(item);
            }
        }

        /// <summary>
        /// Unlike Items, decoding returns a new list instead of filling the one passed in, so
        /// callers must assign the result back. Str(null) is called only to read the next string.
        /// </summary>
        private List<string> Strings(List<string> list) {
            int count = Int(list.Count);
            if (!Decoding) {
                foreach (string s in list) {
                    Str(s);
                }
                return list;
            }
            List<string> read = new List<string>();
            for (; count > 0; --count) {
                read.Add(Str(null));
            }
            return read;
        }

        public void Visit(NnmXrtInfoResp msg) {
            // The field order here is the body layout of the XRT info reply. The enums travel as
            // their int values, so a received number with no named member is kept as it is.
            msg.XrtVersionType = (NnmXrtInfoResp.VersionType)Int((int)msg.XrtVersionType);
            msg.XrtVersion = Long(msg.XrtVersion);
            msg.NtiKey = Str(msg.NtiKey);
            // The ulong passes through long and back, so all 64 bits survive, including values
            // above long.MaxValue.
            msg.NtiReboots = (ulong)Long((long)msg.NtiReboots);
            msg.NtiVersionTypeNum = Int(msg.NtiVersionTypeNum);
            msg.AdccNoTalkpaths = Int(msg.AdccNoTalkpaths);
            msg.WindRiverVersion = Str(msg.WindRiverVersion);
            msg.Role = (FailoverRole)Int((int)msg.Role);
            msg.State = (FailoverState)Int((int)msg.State);
        }

        public void Visit(NnmXrtInfoRespSr14 msg) {
            // The cast picks the base overload, so this variant's body has exactly the base
            // layout; only the opcode tells them apart.
            Visit((NnmXrtInfoResp)msg);
        }

        public void Visit(rtd.NnmFindUserRequest msg) {
            msg.UserId = Int(msg.UserId);
        }

        /// <summary>
        /// Messages whose Visit is empty have a zero-length body.
        /// </summary>
        public void Visit(NnmAck msg) { }

        public void Visit(NnmNak msg) {
            msg.NakReasonCode = Int(msg.NakReasonCode);
        }

        public void Visit(NnmReboot msg) { }

        public void Visit(NnmEventLogClear msg) { }

        public void Visit(NnmGetConfig msg) { }

        public void Visit(NnmTimeGet msg) { }

        public void Visit(NnmTimeReturn msg) {
            msg.TimeString = Str(msg.TimeString);
        }

        public void Visit(NnmTimeSet msg) {
            msg.TimeString = Str(msg.TimeString);
        }

        public void Visit(NnmNtiInfoReq msg) { }

        public void Visit(NnmNtiInfoResp msg) {
            msg.NtiVersion = Long(msg.NtiVersion);
            msg.NtiVersionTypeNum = Int(msg.NtiVersionTypeNum);
            msg.NtiKey = Str(msg.NtiKey);
            msg.NtiReboots = Long(msg.NtiReboots);
        }

        public void Visit(NnmTorririxConfigReturn msg) {
            msg.config = Bytes(msg.config);
        }

        public void Visit(NnmTorririxSaveConfig msg) {
            msg.Config = Bytes(msg.Config);
        }

        public void Visit(NnmAirLoggerClear msg) { }

        public void Visit(NnmTorririxSiteStatusReq msg) { }

        public void Visit(NnmTorririxSiteStatusResp msg) {
            Items(msg.SiteStatusList, site => {
                site.SiteNo = Int(site.SiteNo);
                site.Alias = Str(site.Alias);
                site.Host = Str(site.Host);
                site.Connected = Bool(site.Connected);
            });
        }

        public void Visit(NnmTorririxGatewayStatusReq msg) { }

        public void Visit(NnmTorririxGatewayStatusResp msg) {
            Items(msg.GatewayStatusList, gateway => {
                gateway.Alias = Str(gateway.Alias);
                gateway.Host = Str(gateway.Host);
                gateway.Port = Int(gateway.Port);
                gateway.Connected = Bool(gateway.Connected);
            });
        }

        public void Visit(NnmTorririxVoicePromptListReq msg) { }

        public void Visit(NnmTorririxVoicePromptListResp msg) {
            msg.VoicePromptList = Strings(msg.VoicePromptList);
        }

        public void Visit(NnmTorririxFileTypePromptDelete msg) {
            msg.VoicePromptFileName = Str(msg.VoicePromptFileName);
        }

        public void Visit(NnmFirmwareFileListReq msg) { }

        public void Visit(NnmFirmwareFileListResp msg) {
            msg.FileNames = Strings(msg.FileNames);
        }

        public void Visit(NnmFirmwareRemove msg) {
            msg.FileName = Str(msg.FileName);
        }

        public void Visit(NnmFirmwareUpgrade msg) {
            msg.FileName = Str(msg.FileName);
        }

        public void Visit(NnmLoginReq msg) {
            msg.UserName = Text(msg.UserName);
            msg.Password = Text(msg.Password);
        }

        public void Visit(NnmLoginToken msg) {
            msg.Token = Str(msg.Token);
            msg.NetworkManagerVersion = Long(msg.NetworkManagerVersion);
        }

        public void Visit(NnmRebootStatusReq msg) { }

        public void Visit(NnmRebootStatusResp msg) {
            msg.IsRebooting = Bool(msg.IsRebooting);
        }

        public void Visit(NnmUserRolesReqI18N msg) { }

        public void Visit(NnmUserRolesRespI18N msg) {
            // The nested role file is handed to this same visitor through its Accept, so its roles
            // are encoded or decoded inline within this body.
            msg.UserRoleFile.Accept(this);
        }

        public void Visit(NnmSignedUserRoleReq msg) {
            msg.userName = Text(msg.userName);
        }

        public void Visit(NnmSignedUserRoleResp msg) {
            msg.AccessUserRole = Int(msg.AccessUserRole);
        }

        public void Visit(NtiUserRoleFileI18N file) {
            // While decoding, each role is created with its parameterless constructor and then
            // filled through its own Accept.
            Items(file.UserRoles, role => role.Accept(this));
        }

        public void Visit(NtiUserRoleI18N role) {
            role.Username = Text(role.Username);
            role.EncryptedPassword = Text(role.EncryptedPassword);
            // Decoding always yields a Utc DateTime, while encoding writes Ticks as they are,
            // whatever the Kind.
            role.ModifiedDate = new DateTime(Long(role.ModifiedDate.Ticks), DateTimeKind.Utc);
            role.UserType = Int(role.UserType);
        }

        public void Visit(NnmFileXferReq msg) {
            msg.FileType = Int(msg.FileType);
        }

        public void Visit(NnmFileXferReqPath msg) {
            msg.FileName = Str(msg.FileName);
        }

        public void Visit(NnmFileXferReady msg) {
            msg.FileTransferId = Int(msg.FileTransferId);
        }

        public void Visit(NnmFileXferHeader msg) {
            msg.FileTransferId = Int(msg.FileTransferId);
            msg.FileName = Str(msg.FileName);
            msg.FileSize = Long(msg.FileSize);
        }

        public void Visit(NnmFileXferData msg) {
            msg.FileTransferId = Int(msg.FileTransferId);
            // Data is a 32-bit length followed by the bytes, so one chunk's length must fit a
            // non-negative int to decode.
            msg.Data = Bytes(msg.Data);
        }

        public void Visit(NnmFileXferAbort msg) {
            msg.FileTransferId = Int(msg.FileTransferId);
        }
    }
}
