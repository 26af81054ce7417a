// Stand-in for the sign-in web service that AuthSession talks to: an HttpListener on 127.0.0.1
// at a free port. Sign-in answers with a new session key, sign-out with the OK text, and every
// other request gets its method, path with query and body back as text. Its names come from
// EncodedStringTable, as its callers' do.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

/// <summary>
/// The sign-in web service, and an echo for other requests.
/// </summary>
public sealed class SignInService
{
    private readonly HttpListener listener = new HttpListener();

    private string baseUrl;

    /// <summary>
    /// Starts listening on 127.0.0.1 at a free port.
    /// </summary>
    public void Start()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();

        listener.Prefixes.Add(baseUrl);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>
    /// The service's base URL, ending in a slash.
    /// </summary>
    public string BaseUrl()
    {
        return baseUrl;
    }

    /// <summary>
    /// Stops listening.
    /// </summary>
    public void Stop()
    {
        listener.Close();
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;

            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            Reply(context);
        }
    }

    private static void Reply(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string body = new StreamReader(request.InputStream).ReadToEnd();
        string reply;

        if (request.Url.AbsolutePath == "/" + EncodedStringTable.ResolveString(905007506))
        {
            reply = new XElement(EncodedStringTable.ResolveString(905007474),
                new XAttribute(EncodedStringTable.ResolveString(905003552), Guid.NewGuid())).ToString();
        }
        else if (request.Url.AbsolutePath == "/" + EncodedStringTable.ResolveString(905007415))
        {
            reply = EncodedStringTable.ResolveString(905015352);
        }
        else
        {
            reply = request.HttpMethod + " " + request.Url.PathAndQuery + "\n" + body;
        }

        byte[] data = Encoding.UTF8.GetBytes(reply);
        context.Response.ContentLength64 = data.Length;
        context.Response.OutputStream.Write(data, 0, data.Length);
        context.Response.Close();
    }
}
