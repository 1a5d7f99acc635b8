// Stand-in for the beam prescription web service (http://webapp.beamservice.example/...):
// a small HTTP/1.1 server on 127.0.0.1 that the unchanged add-in reaches through http_proxy.
// It accepts proxy-style absolute-form request lines (which Mono's HttpListener refuses) as well
// as origin-form ones, and dispatches on the "command" query parameter whatever the host or path:
// get_constants and compute_beams (form field input_data). See BeamSizer for the rules.
//
// Usage: BeamService.exe [--port N]   (default: environment MIVODOR_SERVICE_PORT, else 8765;
// 0 picks a free port). Prints "BeamService listening on 127.0.0.1:<port>" once ready, logs one
// line per request to stderr.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BeamService
{
    /// <summary>
    /// The server: port setting, accept loop, one thread per client, one request per connection.
    /// </summary>
    internal static class Program
    {
        const int DefaultPort = 8765;
        const int MaxHeaderBytes = 64 * 1024;
        const int MaxBodyBytes = 64 * 1024 * 1024;

        static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            int port;
            string portText = Environment.GetEnvironmentVariable("MIVODOR_SERVICE_PORT");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    portText = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("Usage: BeamService.exe [--port N]   (or MIVODOR_SERVICE_PORT; default " + DefaultPort + ", 0 = a free port)");
                    return 2;
                }
            }
            if (string.IsNullOrWhiteSpace(portText))
            {
                port = DefaultPort;
            }
            else if (!int.TryParse(portText.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > 65535)
            {
                Console.Error.WriteLine("BeamService: invalid port '" + portText + "'");
                return 2;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("BeamService: cannot listen on 127.0.0.1:" + port + ": " + ex.Message);
                return 1;
            }
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Console.WriteLine("BeamService listening on 127.0.0.1:" + port);
            Console.Out.Flush();

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread t = new Thread(() => Serve(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>Reads one request, answers it and closes the connection.</summary>
        static void Serve(TcpClient client)
        {
            DateTime start = DateTime.Now;
            string requestLine = "";
            string command = "";
            string note = "";
            int status = 500;
            try
            {
                client.ReceiveTimeout = 30000;
                client.SendTimeout = 30000;
                NetworkStream net = client.GetStream();
                BufferedStream input = new BufferedStream(net);

                requestLine = ReadLine(input);
                if (requestLine == null)
                {
                    return;  // connection opened and closed without a request
                }
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                int headerBytes = requestLine.Length;
                string line;
                while (!string.IsNullOrEmpty(line = ReadLine(input)))
                {
                    headerBytes += line.Length;
                    if (headerBytes > MaxHeaderBytes)
                    {
                        throw new InvalidDataException("headers too large");
                    }
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        string name = line.Substring(0, colon).Trim();
                        string value = line.Substring(colon + 1).Trim();
                        headers[name] = headers.ContainsKey(name) ? headers[name] + ", " + value : value;
                    }
                }

                string[] parts = requestLine.Split(' ');
                if (parts.Length != 3 || !parts[2].StartsWith("HTTP/1.", StringComparison.Ordinal))
                {
                    status = 400;
                    Respond(net, status, "text/plain", "Bad request line");
                    return;
                }
                string target = parts[1];
                if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    int slash = target.IndexOf('/', target.IndexOf("//", StringComparison.Ordinal) + 2);
                    target = slash < 0 ? "/" : target.Substring(slash);   // absolute form → path and query
                }

                string expect;
                if (headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    net.Write(cont, 0, cont.Length);
                    net.Flush();
                }
                byte[] body = ReadBody(input, headers);

                int q = target.IndexOf('?');
                Dictionary<string, string> fields = ParseForm(q < 0 ? "" : target.Substring(q + 1));
                fields.TryGetValue("command", out command);
                Dictionary<string, string> form = ParseForm(Encoding.UTF8.GetString(body));
                foreach (KeyValuePair<string, string> kv in form)
                {
                    fields[kv.Key] = kv.Value;
                }
                string inputData;
                fields.TryGetValue("input_data", out inputData);

                if (command == "get_constants")
                {
                    status = 200;
                    Respond(net, status, "text/xml", BeamSizer.Constants());
                }
                else if (command == "compute_beams")
                {
                    if (string.IsNullOrWhiteSpace(inputData))
                    {
                        status = 400;
                        Respond(net, status, "text/plain", "compute_beams: missing form field input_data");
                        return;
                    }
                    string answer;
                    int count;
                    try
                    {
                        answer = BeamSizer.ComputeBeams(inputData, out count);
                    }
                    catch (System.Xml.XmlException ex)
                    {
                        status = 400;
                        note = ex.Message;
                        Respond(net, status, "text/plain", "compute_beams: input_data is not valid XML: " + ex.Message);
                        return;
                    }
                    status = 200;
                    note = count + " beam(s)";
                    Respond(net, status, "text/xml", answer);
                }
                else
                {
                    status = 404;
                    Respond(net, status, "text/plain", "Unknown command '" + command + "' (get_constants, compute_beams)");
                }
            }
            catch (Exception ex)
            {
                status = 500;
                note = ex.GetType().Name + ": " + ex.Message;
                try
                {
                    Respond(client.GetStream(), 500, "text/plain", "Internal error: " + ex.Message);
                }
                catch (Exception)
                {
                    // the client is gone
                }
            }
            finally
            {
                if (requestLine != null)
                {
                    Console.Error.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss} {1} command={2} -> {3} {4} ({5:0} ms)",
                        start, requestLine, command, status, note, (DateTime.Now - start).TotalMilliseconds));
                }
                try
                {
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception)
                {
                }
                client.Close();
            }
        }

        /// <summary>A CRLF (or LF) terminated line in ISO-8859-1, or null at end of stream.</summary>
        static string ReadLine(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    return sb.ToString().TrimEnd('\r');
                }
                if (sb.Length > MaxHeaderBytes)
                {
                    throw new InvalidDataException("line too long");
                }
                sb.Append((char)b);
            }
            return sb.Length == 0 ? null : sb.ToString();
        }

        static byte[] ReadBody(Stream s, Dictionary<string, string> headers)
        {
            string te, cl;
            MemoryStream body = new MemoryStream();
            if (headers.TryGetValue("Transfer-Encoding", out te) && te.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                while (true)
                {
                    string sizeLine = (ReadLine(s) ?? "0").Split(';')[0].Trim();
                    int size = int.Parse(sizeLine, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    if (size == 0)
                    {
                        while (!string.IsNullOrEmpty(ReadLine(s)))
                        {
                            // trailers
                        }
                        break;
                    }
                    CopyExactly(s, body, size);
                    ReadLine(s);
                }
            }
            else if (headers.TryGetValue("Content-Length", out cl))
            {
                long length = long.Parse(cl, NumberStyles.None, CultureInfo.InvariantCulture);
                CopyExactly(s, body, length);
            }
            return body.ToArray();
        }

        static void CopyExactly(Stream s, MemoryStream to, long count)
        {
            if (to.Length + count > MaxBodyBytes)
            {
                throw new InvalidDataException("body too large");
            }
            byte[] buffer = new byte[8192];
            while (count > 0)
            {
                int n = s.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                if (n <= 0)
                {
                    throw new EndOfStreamException("body shorter than announced");
                }
                to.Write(buffer, 0, n);
                count -= n;
            }
        }

        /// <summary>Parses "a=1&amp;b=2" (query string or x-www-form-urlencoded body); empty pairs are skipped.</summary>
        static Dictionary<string, string> ParseForm(string text)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                result[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return result;
        }

        static void Respond(Stream s, int status, string contentType, string text)
        {
            string reason = status == 200 ? "OK" : status == 400 ? "Bad Request" : status == 404 ? "Not Found" : "Internal Server Error";
            byte[] body = new UTF8Encoding(false).GetBytes(text);
            string head = "HTTP/1.1 " + status + " " + reason + "\r\n"
                + "Content-Type: " + contentType + "; charset=utf-8\r\n"
                + "Content-Length: " + body.Length + "\r\n"
                + "Connection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            s.Write(headBytes, 0, headBytes.Length);
            s.Write(body, 0, body.Length);
            s.Flush();
        }
    }
}
