/*
 * Handles each concrete message type through double dispatch. Each shown message's Accept calls
 * visitor.Visit(this), and overload resolution picks the matching method below. Adding a message
 * type therefore means adding an overload here and implementing it in every visitor. The user role
 * file and role are visited the same way, although they are elements rather than messages.
 */
using NnmMessaging.auth;
using NnmMessaging.Connections;
using NnmMessaging.FileXfer;
using NnmMessaging.Torririx;

namespace NnmMessaging {
    /// <summary>
    /// One Visit per concrete message, so an encoder or decoder handles each message's fields.
    /// </summary>
    public interface INtiNetMsgElementVisitor {
        void Visit(NnmXrtInfoResp msg);
        void Visit(NnmXrtInfoRespSr14 msg);
        void Visit(rtd.NnmFindUserRequest msg);

        /// <summary>
        /// General messages: acknowledgements, reboot, event log, configuration, time and box
        /// information.
        /// </summary>
        void Visit(NnmAck msg);
        void Visit(NnmNak msg);
        void Visit(NnmReboot msg);
        void Visit(NnmEventLogClear msg);
        void Visit(NnmGetConfig msg);
        void Visit(NnmTimeGet msg);
        void Visit(NnmTimeReturn msg);
        void Visit(NnmTimeSet msg);
        void Visit(NnmNtiInfoReq msg);
        void Visit(NnmNtiInfoResp msg);

        /// <summary>
        /// Messages for site configuration, status, voice prompts and firmware.
        /// </summary>
        void Visit(NnmTorririxConfigReturn msg);
        void Visit(NnmTorririxSaveConfig msg);
        void Visit(NnmAirLoggerClear msg);
        void Visit(NnmTorririxSiteStatusReq msg);
        void Visit(NnmTorririxSiteStatusResp msg);
        void Visit(NnmTorririxGatewayStatusReq msg);
        void Visit(NnmTorririxGatewayStatusResp msg);
        void Visit(NnmTorririxVoicePromptListReq msg);
        void Visit(NnmTorririxVoicePromptListResp msg);
        void Visit(NnmTorririxFileTypePromptDelete msg);
        void Visit(NnmFirmwareFileListReq msg);
        void Visit(NnmFirmwareFileListResp msg);
        void Visit(NnmFirmwareRemove msg);
        void Visit(NnmFirmwareUpgrade msg);

        /// <summary>
        /// Login, reboot status and user role messages, followed by the user role file and role
        /// elements.
        /// </summary>
        void Visit(NnmLoginReq msg);
        void Visit(NnmLoginToken msg);
        void Visit(NnmRebootStatusReq msg);
        void Visit(NnmRebootStatusResp msg);
        void Visit(NnmUserRolesReqI18N msg);
        void Visit(NnmUserRolesRespI18N msg);
        void Visit(NnmSignedUserRoleReq msg);
        void Visit(NnmSignedUserRoleResp msg);
        void Visit(NtiUserRoleFileI18N file);
        void Visit(NtiUserRoleI18N role);

        /// <summary>
        /// File transfer messages; the last four derive from NnmFileXferMsg and carry a
        /// FileTransferId.
        /// </summary>
        void Visit(NnmFileXferReq msg);
        void Visit(NnmFileXferReqPath msg);
        void Visit(NnmFileXferReady msg);
        void Visit(NnmFileXferHeader msg);
        void Visit(NnmFileXferData msg);
        void Visit(NnmFileXferAbort msg);
    }
}
