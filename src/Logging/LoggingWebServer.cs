/*
 * Streams log text to browsers over HTTP while UtilityFunctions.IsDebug() is true. A listener
 * accepts requests on pool threads: a request whose URL contains "/statistics" gets the renderer
 * statistics and is closed, and any other request's response is kept open in a shared list.
 * SendString only queues text and signals an event; a background thread drains the queue, turns
 * each message into HTML and writes it to every open connection, dropping connections whose write
 * fails. Stop signals that thread and shuts the listener, and CloseConnections ends each open page
 * before calling Stop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Utilities;
using System.Text;
using AudioAdapter = MultichannelAsioRenderer.AudioAdapter;

namespace Logging
{
    // Logging webserver
    [ComVisible(false)]
    public class LoggingWebServerBase
    {
        /// <summary>
        /// The base versions do nothing, so a base instance accepts every logging call and discards
        /// it.
        /// </summary>
        public virtual void Stop()
        {

        }

        public virtual void SendString(string textInfo)
        {
        }
        public virtual void SendRaw(HttpListenerContext ctx, string text)
        {
        }
    };

    [ComVisible(false)]
    public class LoggingWebServer : LoggingWebServerBase
    {
        private HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string> _responderMethod;
        private System.Threading.Tasks.Task task;
        /// <summary>
        /// Open connections that each queued message is written to; ordinary requests are added
        /// here and are removed when a write to them fails.
        /// </summary>
        List<HttpListenerContext> contexts = new List<HttpListenerContext>();
        /// <summary>
        /// Guards only the currentText queue, which SendString fills and loggingFunc drains.
        /// </summary>
        private object lockObject = new object();
        private Queue<string> currentText = new Queue<string>();
        /// <summary>
        /// Set by SendString and Stop to wake loggingFunc before its wait times out.
        /// </summary>
        ManagedManualResetEvent evLog = new ManagedManualResetEvent(false);

        public LoggingWebServer(string[] prefixes, Func<HttpListenerRequest, string> method)
        {
            // When this returns early, no prefixes are added, the listener is not started and no
            // threads run.
            if (!UtilityFunctions.IsDebug())
                return;

            if (!HttpListener.IsSupported)
                throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");

            if (prefixes == null || prefixes.Length == 0)
                throw new ArgumentException("prefixes");

            foreach (string s in prefixes)
                _listener.Prefixes.Add(s);

            _responderMethod = method;
            try
            {
                _listener.Start();
                // Run returns at once after queueing the accept loop on the thread pool.
                task = System.Threading.Tasks.Task.Factory.StartNew(() => this.Run());
                requestStop = false;
                loggingThread = new System.Threading.Thread(loggingFunc);
                loggingThread.IsBackground = true;
                loggingThread.Start();
            }
            catch (Exception) { }
        }

        public void loggingFunc()
        {
            while (!requestStop )
            {
                // The 500 ms timeout makes the loop recheck requestStop even when nothing signals
                // the event.
                evLog.WaitOne(500);
                // Resetting before draining means a SendString that arrives during the drain sets
                // the event again, so the next wait returns at once.
                evLog.Reset();
                while (currentText.Count > 0)
                {
                    String text = "";
                    lock (lockObject)
                    {
                        text = currentText.Dequeue();
                    }
                    if (text != null && text.Length != 0)
                    {
                        // Returning here ends the logging thread, not just this message.
                        if (!UtilityFunctions.IsDebug())
                            return;
                        // Padding happens before the newline replacement, e.g. "abc" becomes 3
                        // characters plus 1021 spaces, 1024 in all, before any markup is added.
                        while (text.Length < 1024)
                        {
                            text += " ";
                        }
                        text = text.Replace("\n","\n<br>");
                        text += "<br>\r\n";
                        // Each message carries this script, so the page scrolls to the newest line
                        // as it arrives.
                        text += "<script type=\"text/javascript\">window.scrollTo(0,document.body.scrollHeight);</script>\r\n";

                        byte[] buffer = Encoding.UTF8.GetBytes(text);

                        // The list is locked while it is written to, so no connection is added,
                        // written or closed by another thread meanwhile.
                        if (contexts != null)
                            lock (contexts)
                            foreach (HttpListenerContext ctx in new List<HttpListenerContext>(contexts))
                            {
                                try
                                {
                                    ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                    ctx.Response.OutputStream.Flush();
                                }
                                catch (Exception)
                                {
                                    // Removing is possible inside the loop because the loop runs
                                    // over a copy of the list.
                                    contexts.Remove(ctx);
                                }
                            }
                    }
                }
            }
        }

        public override void SendString(string textInfo)
        {
            lock (lockObject)
            {
                currentText.Enqueue(textInfo);
            }
            // Signalled after the lock is released; the logging thread does the actual writing.
            evLog.Set();
        }
        public override void SendRaw(HttpListenerContext ctx, string text)
        {
            // Locking _listener makes this write take turns with SendStatistics; write errors are
            // ignored.
            lock (_listener)
            {
                byte[] buffer;
                buffer = Encoding.UTF8.GetBytes(text);
                try
                {
                    ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
                    ctx.Response.OutputStream.Flush();
                }
                catch (Exception)
                {
                }
            }
        }
        public void SendStatistics(HttpListenerContext ctx)
        {
            lock (_listener)
            {
                string text = AudioAdapter.Instance.RendererStatistics;
                // Newlines become "\n<br>" so each statistics line shows on its own line in the
                // page.
                text = text.Replace("\n", "\n<br>");
                byte[] buffer;
                buffer = Encoding.UTF8.GetBytes(text);
                try
                {
                    ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
                    ctx.Response.OutputStream.Flush();
                    // Closing the response makes a statistics request one-shot; it is never added
                    // to contexts.
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Same as the other constructor, with the prefixes given as trailing arguments.
        /// </summary>
        public LoggingWebServer(Func<HttpListenerRequest, string> method, params string[] prefixes)
            : this(prefixes, method) { }
        public void Run()
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {

            try
            {
                while (_listener.IsListening)
                {
                        // GetContext blocks until a request arrives, and each request is then
                        // handled on its own pool item so the loop can accept the next one.
                        ThreadPool.QueueUserWorkItem((c) =>
                        {
                            var ctx = c as HttpListenerContext;
                            ctx.Response.ContentType = "text/html";
                            ctx.Response.KeepAlive = true;
                            // Keep-alive with chunked transfer lets the response stay open and
                            // receive messages as they are logged.
                            ctx.Response.SendChunked = true;
                            if (ctx.Request.RawUrl.Contains("/statistics"))
                            {
                                SendStatistics(ctx);
                                return;
                            }
                            lock (contexts)
                            {
                                contexts.Add(ctx);
                                // The StatisticsJS resource is written to the new connection
                                // before any log text reaches it.
                                SendRaw(ctx, MultichannelAsioRenderer.Properties.Resources.StatisticsJS);
                            }
                            // Goes through the queue, so this message reaches every open
                            // connection, not only the new one.
                            SendString("Logging Webserver running...");


                        }, _listener.GetContext());
                    }
                }
                catch { } // suppress any exceptions
            });
    }

    public override void Stop()
    {
                try
                {
                    requestStop = true;
                    // Setting the event wakes the logging thread so it sees requestStop without
                    // waiting out its timeout.
                    evLog.Set();
                    if (_listener != null)
                    {
                        // Stopping the listener ends the accept loop in Run, whose exceptions are
                        // caught there.
                        _listener.Stop();
                        _listener.Close();
                    }
                }
                catch (Exception)
                { }
    }
            public void CloseConnections()
            {
                lock (contexts)
                foreach (HttpListenerContext ctx in new List<HttpListenerContext>(contexts))
                {
                    try
                    {
                        // Written straight to the connection, which is closed right after.
                        SendRaw(ctx, "</body></html>\r\n");
                        ctx.Response.OutputStream.Flush();
                        ctx.Response.Close();
                    }
                    catch (Exception)
                    {
                        // A connection that fails while being closed is removed; the others stay
                        // in the list after being closed.
                        contexts.Remove(ctx);
                    }
                }
                // Stop runs after all pages are ended, so the listener is shut last.
                Stop();
            }
        ~LoggingWebServer()
        {
            // The finalizer ends the open pages and stops the listener first, then aborts it and
            // signals the logging thread before clearing the fields.
            CloseConnections();
            _listener.Abort();
            if (loggingThread!=null)
            {
                requestStop = true;
                evLog.Set();
                loggingThread = null;
            }
            if (task != null)
            {
                task.Dispose();
            }
            task = null;
            contexts = null;
            _listener = null;
        }
        private bool requestStop = false;
        private System.Threading.Thread loggingThread;

    }
}
