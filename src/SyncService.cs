/*
 * Wraps each operation of the web service in a typed method. Each method passes its arguments, in
 * order, to the base class's Invoke under the operation's name and casts the first returned value
 * to its own return type. No state is kept here beyond what the base protocol class holds, such as
 * Url.
 */
namespace PELVAVIO.Synchronization
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// SOAP client of the synchronization web service (document/literal, SOAP 1.1). The service
    /// keeps the chosen repository in the session that its cookie names.
    /// </summary>
    [WebServiceBinding(Name = "SyncServiceSoap", Namespace = "http://tempuri.org/")]
    public sealed class SyncService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Sets only the endpoint; timeout and credentials keep the base class defaults.
        /// </summary>
        public SyncService(string url)
        {
            this.Url = url;
        }

        /// <summary>
        /// The name given to Invoke must be this method's name, since the base class looks up the
        /// method's attributes and parameters by that name.
        /// </summary>
        [SoapDocumentMethod]
        public void InitRepository(string repository)
        {
            this.Invoke("InitRepository", new object[] { repository });
        }

        [SoapDocumentMethod]
        public FileEntry[] GetUpdates(long since)
        {
            return (FileEntry[]) this.Invoke("GetUpdates", new object[] { since })[0];
        }

        [SoapDocumentMethod]
        public long GetFileModifiedTime(string name)
        {
            return (long) this.Invoke("GetFileModifiedTime", new object[] { name })[0];
        }

        [SoapDocumentMethod]
        public int GetRevision()
        {
            // Operations that take no input still pass an empty array, not null.
            return (int) this.Invoke("GetRevision", new object[0])[0];
        }

        [SoapDocumentMethod]
        public bool Lock()
        {
            return (bool) this.Invoke("Lock", new object[0])[0];
        }

        [SoapDocumentMethod]
        public bool Unlock()
        {
            return (bool) this.Invoke("Unlock", new object[0])[0];
        }

        [SoapDocumentMethod]
        public bool PutFile(FileEntry entry)
        {
            // The whole entry, bytes included, travels in the request body; the service's bool
            // answer is returned as it is.
            return (bool) this.Invoke("PutFile", new object[] { entry })[0];
        }

        [SoapDocumentMethod]
        public FileEntry GetFile(string name)
        {
            return (FileEntry) this.Invoke("GetFile", new object[] { name })[0];
        }
    }
}
