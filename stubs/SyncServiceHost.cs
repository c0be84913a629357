// Stand-in for the synchronization web service, which can't be had here: a small HttpListener
// program that answers the document/literal SOAP 1.1 operations that SyncService sends. Each
// repository is a folder under the root folder, kept through the project's LocalStore; the
// repository that InitRepository chooses is remembered by a session cookie.
// Usage: SyncServiceHost.exe <prefix, such as http://127.0.0.1:8080/> <root-folder>
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

public sealed class SyncServiceHost
{
    private const string ServiceNamespace = "http://tempuri.org/";
    private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
    private const string SessionCookie = "session";

    private string rootFolder;
    private Hashtable sessions = new Hashtable();
    private string session;

    public SyncServiceHost(string rootFolder)
    {
        this.rootFolder = rootFolder;
    }

    public static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        Console.Out.WriteLine("Serving " + args[1] + " at " + args[0]);
        SyncServiceHost host = new SyncServiceHost(args[1]);
        for (;;)
        {
            host.Answer(listener.GetContext());
        }
    }

    public void InitRepository(string repository)
    {
        string folder = Path.Combine(this.rootFolder, repository) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(folder);
        this.session = Guid.NewGuid().ToString("N");
        this.sessions[this.session] = new LocalStore(folder);
    }

    public FileEntry[] GetUpdates(long since)
    {
        return this.GetStore().FetchUpdates(since);
    }

    public long GetFileModifiedTime(string name)
    {
        return this.GetStore().GetFileModifiedTime(name);
    }

    public int GetRevision()
    {
        return this.GetStore().GetRevision();
    }

    public bool Lock()
    {
        return this.GetStore().AcquireLock();
    }

    public bool Unlock()
    {
        return this.GetStore().ReleaseLock();
    }

    public bool PutFile(FileEntry entry)
    {
        return this.GetStore().PushFile(entry);
    }

    public FileEntry GetFile(string name)
    {
        return this.GetStore().GetFile(name);
    }

    private LocalStore GetStore()
    {
        LocalStore store = (LocalStore) this.sessions[this.session];
        if (store == null)
        {
            throw new InvalidOperationException("No repository: call InitRepository first.");
        }
        return store;
    }

    private void Answer(HttpListenerContext context)
    {
        Cookie cookie = context.Request.Cookies[SessionCookie];
        this.session = cookie == null ? null : cookie.Value;
        XmlDocument request = new XmlDocument();
        request.Load(context.Request.InputStream);
        XmlElement operation = (XmlElement) request.DocumentElement["Body", SoapNamespace].FirstChild;
        MethodInfo method = typeof(SyncServiceHost).GetMethod(operation.LocalName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        MemoryStream body = new MemoryStream();
        XmlTextWriter writer = new XmlTextWriter(body, new UTF8Encoding(false));
        writer.WriteStartDocument();
        writer.WriteStartElement("soap", "Envelope", SoapNamespace);
        writer.WriteStartElement("Body", SoapNamespace);
        try
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                values[i] = SyncServiceHost.CreateSerializer(parameters[i].ParameterType, parameters[i].Name).Deserialize(new XmlNodeReader(operation[parameters[i].Name, ServiceNamespace]));
            }
            object result = method.Invoke(this, values);
            writer.WriteStartElement(method.Name + "Response", ServiceNamespace);
            if (method.ReturnType != typeof(void))
            {
                SyncServiceHost.CreateSerializer(method.ReturnType, method.Name + "Result").Serialize(writer, result);
            }
            writer.WriteEndElement();
            if (method.Name == "InitRepository")
            {
                context.Response.AppendCookie(new Cookie(SessionCookie, this.session));
            }
        }
        catch (Exception exception)
        {
            context.Response.StatusCode = 500;
            writer.WriteStartElement("Fault", SoapNamespace);
            writer.WriteElementString("faultcode", "soap:Server");
            writer.WriteElementString("faultstring", (exception.InnerException ?? exception).Message);
            writer.WriteEndElement();
        }
        writer.WriteEndDocument();
        writer.Flush();
        context.Response.ContentType = "text/xml; charset=utf-8";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body.GetBuffer(), 0, (int) body.Length);
        context.Response.Close();
    }

    private static XmlSerializer CreateSerializer(Type type, string elementName)
    {
        XmlRootAttribute root = new XmlRootAttribute(elementName);
        root.Namespace = ServiceNamespace;
        return new XmlSerializer(type, root);
    }
}
