/*
 * Queues formatted text from any thread and hands it to one low-priority background thread, which
 * writes it to every registered TextWriter. Write and WriteLine append to a shared buffer under
 * its lock and pulse the worker. The worker drains the whole buffer into one string, releases the
 * lock and then writes that string to each output, so slow outputs do not hold up callers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

namespace TalleNia.Util
{
    public class DebugWriter
    {
        public List<TextWriter> registeredOutputs = new List<TextWriter>();

        List<string> outBuffer = new List<string>();
        volatile bool outWorkerRun = true;

        Thread outWorker = null;

        public DebugWriter()
        {
            outWorker = new Thread(delegate()
            {
                while (outWorkerRun)
                {
                    string toWrite = null;
                    lock (outBuffer)
                    {
                        if (outBuffer.Count == 0)
                        {
                            // Wait releases the buffer lock until a Write pulses it, and the next
                            // pass of the loop then finds the queued text.
                            Monitor.Wait(outBuffer);
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();

                            foreach (string str in outBuffer)
                            {
                                sb.Append(str);
                            }
                            toWrite = sb.ToString();
                            // Everything queued since the last pass becomes a single write, so
                            // several quick calls can reach an output as one Write.
                            outBuffer.Clear();
                        }
                    }

                    if (toWrite != null)
                    {
                        WriteBuffer(toWrite);
                    }
                    
                    Thread.Yield();
                }

            });

            outWorker.IsBackground = true;
            outWorker.Priority = ThreadPriority.Lowest;
            outWorker.Start();
        }

        private void WriteBuffer(string toWrite)
        {
            // The list is walked while this lock is held, so code that adds or removes outputs
            // should take the same lock.
            lock (registeredOutputs)
            registeredOutputs.ForEach(delegate(TextWriter output)
            {
                // A failing output is logged and skipped, and the remaining outputs still receive
                // the text.
                try
                {
                    output.Write(toWrite);
                }
                catch (Exception ex)
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "An error occurred in method DebugWriter.Write(). Error:{0}", ex);
                }
            });
        }

        public void Write(string format, params object[] args)
        {
            lock (outBuffer)
            {
                this.outBuffer.Add(String.Format(format, args));

                Monitor.PulseAll(outBuffer);
            }
        }

        public void WriteLine(string format, params object[] args)
        {
            lock (outBuffer)
            {
                this.outBuffer.Add(String.Format(format, args) + "\r\n");

                Monitor.PulseAll(outBuffer);
            }
        }
    }
}
