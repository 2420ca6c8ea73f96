// Stand-in for IIS: serves <siteDir> on http://127.0.0.1:<port>/ through System.Web, requests side by side.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    /// <summary>
    /// Accepts each request on a thread-pool thread, copies it into a serializable Exchange and
    /// passes it to Host, which lives in the ASP.NET application domain for the site folder and
    /// never expires. Worker feeds the Exchange to HttpRuntime and gathers status, headers and body
    /// back into it. It then signals EndOfRequest, which Process waits for before Serve sends the
    /// buffered reply.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var dir = Path.GetFullPath(args[1]);
            var exe = typeof(Program).Assembly.Location;
            var copy = Directory.CreateDirectory(dir + "/bin").FullName + "/WebHost.exe";
            // CreateApplicationHost loads Host's assembly in the new domain from the site's bin
            // folder, so the exe is copied there and refreshed whenever the running one is newer.
            if (!File.Exists(copy) || File.GetLastWriteTimeUtc(copy) < File.GetLastWriteTimeUtc(exe))
            {
                File.Copy(exe, copy, true);
            }
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", dir);
            ThreadPool.SetMinThreads(32, 32);
            var listener = new HttpListener();
            var url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("Listening on " + url);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(host, context, port));
            }
        }

        static void Serve(Host host, HttpListenerContext context, int port)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                var x = new Exchange { Verb = request.HttpMethod, RawUrl = request.RawUrl,
                    Remote = request.RemoteEndPoint.Address.ToString(), RemotePort = request.RemoteEndPoint.Port, Port = port, Body = body.ToArray(), Headers = request.Headers };
                x = host.Process(x);
                response.StatusCode = x.Status;
                response.StatusDescription = x.Description;
                for (var i = 0; i < x.ReplyHeaders.Count; i += 2)
                {
                    var name = x.ReplyHeaders[i].ToLowerInvariant();
                    if (name == "content-type")
                    {
                        response.ContentType = x.ReplyHeaders[i + 1];
                    }
                    else if (name != "content-length")
                    {
                        response.Headers.Add(x.ReplyHeaders[i], x.ReplyHeaders[i + 1]);
                    }
                }
                response.ContentLength64 = x.Reply.Length;
                x.Reply.WriteTo(response.OutputStream);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                response.StatusCode = 500;
            }
            response.Close();
        }
    }

    [Serializable]
    public class Exchange
    {
        public string Verb, RawUrl, Remote, Description;
        public int RemotePort, Port, Status;
        public byte[] Body;
        public NameValueCollection Headers;
        public List<string> ReplyHeaders = new List<string>();
        public MemoryStream Reply = new MemoryStream();
    }

    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public Exchange Process(Exchange x)
        {
            var worker = new Worker(x);
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne();
            return x;
        }
    }

    class Worker : HttpWorkerRequest
    {
        readonly Exchange _x;
        readonly string _path, _query, _file, _pathInfo = "";
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public Worker(Exchange x)
        {
            _x = x;
            var q = x.RawUrl.IndexOf('?');
            _path = _file = Uri.UnescapeDataString(q < 0 ? x.RawUrl : x.RawUrl.Substring(0, q));
            _query = q < 0 ? "" : x.RawUrl.Substring(q + 1);
            // Path info starts after the first prefix of the path that names an existing file: if
            // api.ashx exists, /api.ashx/items/3 gives file /api.ashx and path info /items/3.
            for (var i = _path.IndexOf('/', 1); i > 0 && _pathInfo == ""; i = _path.IndexOf('/', i + 1))
            {
                if (File.Exists(MapPath(_path.Substring(0, i))))
                {
                    _file = _path.Substring(0, i);
                    _pathInfo = _path.Substring(i);
                }
            }
        }

        public override string MapPath(string path) { return Path.Combine(HttpRuntime.AppDomainAppPath, path.TrimStart('/')); }
        public override string GetUriPath() { return _path; }
        public override string GetFilePath() { return _file; }
        public override string GetFilePathTranslated() { return MapPath(_file); }
        public override string GetPathInfo() { return _pathInfo; }
        public override string GetAppPath() { return "/"; }
        public override string GetAppPathTranslated() { return HttpRuntime.AppDomainAppPath; }
        public override string GetQueryString() { return _query; }
        public override string GetRawUrl() { return _x.RawUrl; }
        public override string GetHttpVerbName() { return _x.Verb; }
        // The host buffers the whole reply and sends it with its length, so System.Web must not chunk it.
        public override string GetHttpVersion() { return "HTTP/1.0"; }
        public override string GetRemoteAddress() { return _x.Remote; }
        public override int GetRemotePort() { return _x.RemotePort; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return _x.Port; }
        public override string GetServerName() { return _x.Headers["Host"].Split(':')[0]; }
        public override string GetKnownRequestHeader(int index) { return _x.Headers[GetKnownRequestHeaderName(index)]; }
        public override string GetUnknownRequestHeader(string name) { return _x.Headers[name]; }

        public override string[][] GetUnknownRequestHeaders()
        {
            var list = new List<string[]>();
            foreach (string name in _x.Headers)
            {
                if (GetKnownRequestHeaderIndex(name) < 0)
                {
                    list.Add(new[] { name, _x.Headers[name] });
                }
            }
            return list.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return _x.Body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override void SendStatus(int code, string description) { _x.Status = code; _x.Description = description; }
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
        public override void SendUnknownResponseHeader(string name, string value) { _x.ReplyHeaders.Add(name); _x.ReplyHeaders.Add(value); }
        public override void SendResponseFromMemory(byte[] data, int length) { _x.Reply.Write(data, 0, length); }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { throw new NotSupportedException(); }

        public override void SendResponseFromFile(string file, long offset, long length)
        {
            using (var s = File.OpenRead(file))
            {
                s.Position = offset;
                var data = new byte[length < 0 ? s.Length - offset : length];
                SendResponseFromMemory(data, s.Read(data, 0, data.Length));
            }
        }

        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { Done.Set(); }
    }
}
