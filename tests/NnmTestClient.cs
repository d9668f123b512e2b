/*
 * Plays the client end of a TCP link to a server on this machine. Send stamps each outgoing
 * message with the next id and frames it onto the stream, and Receive reads the next framed
 * message. Login and the file helpers are built from these two calls. One instance owns one
 * connection, which Dispose closes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using NnmMessaging;
using NnmMessaging.auth;
using NnmMessaging.FileXfer;

namespace TalleNia.Tests
{
    /// <summary>
    /// The network manager program's side of the link, as far as the tests need it.
    /// </summary>
    public class NnmTestClient : IDisposable
    {
        /// <summary>
        /// Largest data piece that SendFile puts in one message.
        /// </summary>
        private const int PIECE_SIZE = 30000;
        private readonly TcpClient tcp;
        private readonly NetworkStream stream;
        /// <summary>
        /// Send pre-increments this, so the first message carries id 1, the next 2.
        /// </summary>
        private int lastMessageId = 0;

        public NnmTestClient(int port)
        {
            // A read that gets no reply within 10 s throws instead of hanging the test.
            tcp = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 10000 };
            stream = tcp.GetStream();
        }

        public int Send(NtiNetMsg msg)
        {
            msg.MessageId = ++lastMessageId;
            NtiNetMsgFrame.Write(msg, stream);
            return msg.MessageId;
        }

        public NtiNetMsg Receive()
        {
            return NtiNetMsgFrame.Read(stream);
        }

        public NtiNetMsg Login(string userName, string password)
        {
            Send(new NnmLoginReq { UserName = userName, Password = password });
            return Receive();
        }

        /// <summary>
        /// Sends the header of the whole file, then only its first sendBytes bytes; gives the
        /// header's MessageId.
        /// </summary>
        public int SendFile(int fileTransferId, string fileName, byte[] file, int sendBytes)
        {
            int headerId = Send(new NnmFileXferHeader { FileTransferId = fileTransferId, FileName = fileName, FileSize = file.Length });
            // A 100000-byte file sent whole goes as pieces of 30000, 30000, 30000 and 10000 bytes.
            // With sendBytes 50000 the pieces are 30000 and 20000, while the header still
            // announces 100000.
            for (int sent = 0; sent < sendBytes; sent += PIECE_SIZE)
            {
                byte[] piece = new byte[Math.Min(PIECE_SIZE, sendBytes - sent)];
                Array.Copy(file, sent, piece, 0, piece.Length);
                Send(new NnmFileXferData { FileTransferId = fileTransferId, Data = piece });
            }
            return headerId;
        }

        public byte[] ReceiveFile(NnmFileXferHeader header)
        {
            var file = new MemoryStream();
            // Stops once the gathered bytes reach the announced size; any received message that is
            // not file data throws on the cast.
            while (file.Length < header.FileSize)
            {
                byte[] piece = ((NnmFileXferData)Receive()).Data;
                file.Write(piece, 0, piece.Length);
            }
            return file.ToArray();
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }
}
