// Stands in for the streaming server (TORRIRIXStreamingServerConsole.exe), the program that bridges
// call audio between the phone side (RTP/PCM) and the radio side (IPSC) at the service's request.
// It moves no audio: it answers the service's pipe messages and reports the phone's keypad digits
// (RTP telephone-events, RFC 4733) that reach the PCM receive port of each setup.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TalleNia.TorririxPipes;
using TalleNia.TorririxPipes.Messages;
using TorririxConfigurationLib;

namespace TorririxStreamingServer
{
    internal static class Program
    {
        /// <summary>
        /// How long the stand-in "plays" a wave: it has no audio of its own
        /// </summary>
        private const int PLAY_MS = 500;

        private static readonly NamedPipeClientStream pipe = new NamedPipeClientStream(".", TorririxNamedPipeServer.PIPE_NAME, PipeDirection.InOut);
        private static readonly List<DtmfListener> listeners = new List<DtmfListener>();
        private static readonly Dictionary<string, Timer> plays = new Dictionary<string, Timer>();

        private static void Main()
        {
            // The service opens the pipe just after starting this program: retry for a minute
            for (int i = 0; !pipe.IsConnected; i++)
            {
                try
                {
                    pipe.Connect(1000);
                }
                catch (TimeoutException)
                {
                    if (i == 60) return;
                }
            }
            Console.WriteLine("Streaming server connected to pipe {0}.", TorririxNamedPipeServer.PIPE_NAME);
            try
            {
                byte[] frame;
                while ((frame = TorririxNamedPipeServer.ReadFrame(pipe)) != null)
                {
                    Handle(new BinaryReader(new MemoryStream(frame)));
                }
            }
            catch (IOException)
            {
            }
            Console.WriteLine("Pipe closed; streaming server ends.");
        }

        private static void Send(TorririxStreamingServerMessage msg)
        {
            try
            {
                lock (pipe)
                {
                    TorririxNamedPipeServer.WriteFrame(pipe, msg);
                }
            }
            catch (IOException)
            {
                // the pipe has closed: Main ends the program
            }
        }

        private static void Handle(BinaryReader br)
        {
            int opCode = br.ReadUInt16();
            switch (opCode)
            {
                case XssSetupRequest.OP_CODE:
                    Setup(br);
                    break;
                case TorririxStreamingServerMessage.XSS_PLAY_WAV:
                    XssPlayWave play = new XssPlayWave();
                    play.Decode(br);
                    Play(play.ServerId, play.MessageId);
                    break;
                case TorririxStreamingServerMessage.XSS_PLAY_WAV_FILE:
                    XssPlayWaveFile playFile = new XssPlayWaveFile();
                    playFile.Decode(br);
                    Play(playFile.ServerId, playFile.MessageId);
                    break;
                case TorririxStreamingServerMessage.XSS_STOP_WAV:
                    XssStopWave stop = new XssStopWave();
                    stop.Decode(br);
                    StopPlay(stop.ServerId);
                    break;
                case XssTeardown.OP_CODE:
                    XssTeardown teardown = new XssTeardown();
                    teardown.Decode(br);
                    StopPlay(teardown.StreamingServerId);
                    lock (listeners)
                    {
                        listeners.FindAll(l => l.ServerId.SequenceEqual(teardown.StreamingServerId)).ForEach(l => l.Close());
                    }
                    Console.WriteLine("Teardown {0}", BitConverter.ToString(teardown.StreamingServerId));
                    break;
                case XssAddTarget.OP_CODE:
                    // It moves no audio: audio targets and dialled digits are only logged
                    XssAddTarget target = new XssAddTarget();
                    target.Decode(br);
                    Console.WriteLine("Add target type {0} {1}:{2}", target.TargetType, target.IpAddr.TrimEnd('\0'), target.Port);
                    break;
                case XssDial.OP_CODE:
                    XssDial dial = new XssDial();
                    dial.Decode(br);
                    Console.WriteLine("Dial {0}", dial.DialString);
                    break;
                case XssAck.OP_CODE:
                    Console.WriteLine("Op code {0} taken.", opCode);
                    break;
                default:
                    Console.WriteLine("Unknown op code {0}.", opCode);
                    break;
            }
        }

        /// <summary>
        /// Answers a setup request with a fresh server id and listens for keypad digits on its
        /// PCM receive port
        /// </summary>
        private static void Setup(BinaryReader br)
        {
            XssSetupRequest req;
            switch (br.ReadBytes(5)[4])
            {
                case TorririxStreamingServerMessage.XSS_SERVER_TYPE_PCM_TO_IPSC: req = new XssSetupPcmToIpsc(); break;
                case TorririxStreamingServerMessage.XSS_SERVER_TYPE_GROUP_INTERCONNECT: req = new XssSetupGroupInterconnect(); break;
                case TorririxStreamingServerMessage.XSS_SERVER_TYPE_PRIVATE_INTERCONNECT: req = new XssSetupPrivateInterconnect(); break;
                case TorririxStreamingServerMessage.XSS_SERVER_TYPE_PROMPT_INTERCONNECT: req = new XssSetupPromptInterconnect(); break;
                case TorririxStreamingServerMessage.XSS_SERVER_TYPE_PROMPT_TO_GROUP_INTERCONNECT: req = new XssPromptToInterconnectGroupCall(); break;
                default: req = new XssPromptToInterconnectPrivateCall(); break;
            }
            br.BaseStream.Position = 2;
            req.Decode(br);
            if (req is XssSetupPcmToIpsc)
            {
                ((XssSetupPcmToIpsc)req).Decode(req.MessageId, br);
            }

            XssSetupPcmToIpscResp resp = new XssSetupPcmToIpscResp { MessageId = req.MessageId, ServerType = req.ServerType, Result = TorririxStreamingServerMessage.SESSION_RESPONSE_OK };
            resp.ServerId = Guid.NewGuid().ToByteArray();

            // A prompt session handed on to a call keeps its phone audio (and its digits)
            var promptId = req.GetType().GetField("SessionId");
            var port = req.GetType().GetProperty("PcmReceivePort");
            lock (listeners)
            {
                if (promptId != null)
                {
                    listeners.FindAll(l => l.ServerId.SequenceEqual((byte[])promptId.GetValue(req))).ForEach(l => l.ServerId = resp.ServerId);
                }
                else
                {
                    try
                    {
                        listeners.Add(new DtmfListener(resp.ServerId, Convert.ToInt32(port.GetValue(req))));
                    }
                    catch (SocketException e)
                    {
                        Console.WriteLine("No keypad digits for {0}: {1}", BitConverter.ToString(resp.ServerId), e.Message);
                    }
                }
            }
            Console.WriteLine("Setup {0} type {1}: {2}", req.MessageId, req.ServerType, BitConverter.ToString(resp.ServerId));
            Send(resp);
        }

        private static void Play(byte[] serverId, int messageId)
        {
            StopPlay(serverId);
            lock (plays)
            {
                plays[BitConverter.ToString(serverId)] = new Timer(state =>
                {
                    StopPlay(serverId);
                    Send(new XssSendBufferDry { MessageId = messageId, ServerId = serverId });
                }, null, PLAY_MS, Timeout.Infinite);
            }
        }

        private static void StopPlay(byte[] serverId)
        {
            lock (plays)
            {
                Timer play;
                if (plays.TryGetValue(BitConverter.ToString(serverId), out play))
                {
                    play.Dispose();
                    plays.Remove(BitConverter.ToString(serverId));
                }
            }
        }

        /// <summary>
        /// Turns the RTP telephone-events (RFC 4733) reaching one PCM port into PhoneDtmf events
        /// </summary>
        private class DtmfListener
        {
            public volatile byte[] ServerId;
            private readonly UdpClient udp;

            public DtmfListener(byte[] serverId, int port)
            {
                ServerId = serverId;
                udp = new UdpClient(port);
                new Thread(Listen) { IsBackground = true }.Start();
            }

            public void Close()
            {
                udp.Close();
                listeners.Remove(this);
            }

            private void Listen()
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                uint started = 0, ended = 0;
                try
                {
                    while (true)
                    {
                        byte[] rtp = udp.Receive(ref from);
                        int payload = 12 + 4 * (rtp.Length > 0 ? rtp[0] & 0x0F : 0);
                        // A telephone-event: a dynamic payload type and a 4-byte event after the
                        // header (event, E bit with volume, duration); the RTP timestamp marks the
                        // event, its packets repeat
                        if (rtp.Length < payload + 4 || (rtp[1] & 0x7F) < 96 || rtp[payload] > 11) continue;
                        uint timestamp = (uint)(rtp[4] << 24 | rtp[5] << 16 | rtp[6] << 8 | rtp[7]);
                        bool end = (rtp[payload + 1] & 0x80) != 0;
                        if (timestamp == (end ? ended : started)) continue;
                        int digit = rtp[payload];
                        XssTelephoneEvents te = digit == 10 ? XssTelephoneEvents.TE_STAR : digit == 11 ? XssTelephoneEvents.TE_POUND : XssTelephoneEvents.TE_0 + digit;
                        if (!end || started != timestamp)
                        {
                            started = timestamp;
                            Send(new XssPhoneDtmfEvent { ServerId = ServerId, TelephoneEvent = te });
                        }
                        if (end)
                        {
                            ended = timestamp;
                            Send(new XssPhoneDtmfEvent { ServerId = ServerId, TelephoneEvent = te, End = true });
                        }
                    }
                }
                catch (SocketException)
                {
                    // closed by a teardown
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
