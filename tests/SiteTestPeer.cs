using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TalleNia.Xrc.TrustedConnection.Messages;
using Xunit;

namespace TalleNia.Tests
{
    /// <summary>
    /// A radio site played over TCP on 127.0.0.1 (a free port): it accepts the service's link
    /// (again after each loss), answers a registration request with a registration response and a
    /// keep-alive with a keep-alive, and queues every other message it gets (the registration
    /// request too). Frames with a bad CRC are dropped.
    /// </summary>
    public class SiteTestPeer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly BlockingCollection<XrcTcMsg> received = new BlockingCollection<XrcTcMsg>();
        private readonly object sendLock = new object();
        private volatile TcpClient link;

        public SiteTestPeer()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    link = listener.AcceptTcpClient();
                    Read(link.GetStream());
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        // Until the link closes.
        private void Read(NetworkStream stream)
        {
            try
            {
                while (true)
                {
                    XrcTcMsg msg = ReadFrame(stream);
                    if (msg is XrcTcKeepAlive)
                    {
                        Send(new XrcTcKeepAlive());
                        continue;
                    }
                    if (msg is XrcTcRegReq)
                    {
                        Send(new XrcTcRegResp { MessageId = msg.MessageId });
                    }
                    if (msg != null)
                    {
                        received.Add(msg);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static XrcTcMsg ReadFrame(Stream stream)
        {
            byte[] header = ReadBytes(stream, XrcTcMsg.HEADER_LEN);
            uint len = XrcTcMsg.GetLen(header);
            byte[] body = ReadBytes(stream, len == 0 ? 0 : (int)len + 2);
            if (ByteShift.GetCrc16CCITT(header, 0, XrcTcMsg.HEADER_LEN - 2) != XrcTcMsg.GetHeaderCrc(header)
                || (len > 0 && ByteShift.GetCrc16CCITT(body, 0, len) != ByteShift.GetUshort(body, (int)len)))
            {
                return null;
            }
            var frame = new MemoryStream();
            frame.Write(header, 0, header.Length);
            frame.Write(body, 0, body.Length);
            var msg = (XrcTcMsg)Activator.CreateInstance(XrcTcMsg.OpCode2Type[XrcTcMsg.GetOpCode(header)]);
            frame.Position = 2;
            msg.Decode(frame);
            return msg;
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int done = 0, n; done < count; done += n)
            {
                n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                    throw new IOException("link closed");
            }
            return buffer;
        }

        /// <summary>
        /// Sends a message to the service on the current link (it throws when there is none).
        /// </summary>
        public void Send(XrcTcMsg msg)
        {
            lock (sendLock)
            {
                msg.Encode(link.GetStream());
            }
        }

        /// <summary>
        /// The next received message of type T (others are skipped); fails after 15 s.
        /// </summary>
        public T Expect<T>() where T : XrcTcMsg
        {
            XrcTcMsg msg;
            do
            {
                Assert.True(received.TryTake(out msg, 15000), "no " + typeof(T).Name + " from the service");
            }
            while (!(msg is T));
            return (T)msg;
        }

        /// <summary>
        /// Closes the current link, as a site that goes away does; the service's next connect is
        /// accepted again.
        /// </summary>
        public void Drop()
        {
            link.Close();
        }

        public void Dispose()
        {
            listener.Stop();
            if (link != null)
                link.Close();
        }
    }
}
