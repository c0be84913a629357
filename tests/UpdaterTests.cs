/*
 * Runs the update command against a manifest served by TestHttpServer and checks what is left in
 * the staging folder. The theory varies the product name, the version and whether admin is needed
 * and given: only the matching product at 1.5 applies, 0.9 and 2.0 do not, and a manifest that
 * needs admin applies only with the admin flag. Either way the stale file is gone and the manifest
 * is saved as update.xml; only an applied update leaves made and moved.txt beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

public sealed class UpdaterTests
{
    private readonly TestHttpServer server = new TestHttpServer();

    [Theory]
    [InlineData("Product", "1.5", false, false, true)]
    [InlineData("Other", "1.5", false, false, false)]
    [InlineData("Product", "2.0", false, false, false)]
    [InlineData("Product", "0.9", false, false, false)]
    [InlineData("Product", "1.5", true, false, false)]
    [InlineData("Product", "1.5", true, true, true)]
    public void AppliesOnlyAManifestThatFits(string product, string version, bool needsAdmin, bool admin, bool applies)
    {
        string staging = TestFolders.Create();
        File.WriteAllText(staging + "stale.txt", "stale");
        // Payload and manifest are added in each test; every test instance has its own server.
        this.server.Add("payload.txt", Encoding.UTF8.GetBytes("payload"), "text/plain");
        this.server.Add("update.xml", this.BuildManifest(needsAdmin), "text/xml");
        // The query on the manifest URL is expected to be dropped, since only update.xml appears.
        List<string> args = new List<string> { "update", this.server.Url + "update.xml?v=2", staging, product, version };
        if (admin)
        {
            args.Add("admin");
        }

        Assert.Equal(0, Program.Main(args.ToArray()));

        // Tracing the manifest's commands: payload.txt is copied to copy.txt, moved to moved.txt,
        // copy.txt is deleted, gone/inner and made are created and gone is removed, leaving made
        // and moved.txt.
        string[] expected = applies ? new string[] { "made", "moved.txt", "update.xml" } : new string[] { "update.xml" };
        // Names are sorted ordinally so the comparison does not depend on the order the file
        // system returns.
        Assert.Equal(expected, Directory.GetFileSystemEntries(staging).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
        if (applies)
        {
            Assert.Equal("payload", File.ReadAllText(staging + "moved.txt"));
        }
    }

    /// <summary>
    /// A manifest for Product from 1.0 up to 2.0 with one file, payload.txt, and commands that copy,
    /// move and delete it, create two folders and remove one of them with its content.
    /// </summary>
    private byte[] BuildManifest(bool needsAdmin)
    {
        // The same looked-up value is written for every flag that is on; needsAdmin false writes
        // "no" instead.
        string yes = StringTable.Lookup(1269179647);
        MemoryStream stream = new MemoryStream();
        XmlWriter writer = XmlWriter.Create(stream);
        writer.WriteStartElement(StringTable.Lookup(1269179654));
        writer.WriteAttributeString(StringTable.Lookup(1269179703), "Product");
        writer.WriteAttributeString(StringTable.Lookup(1269179605), "1.0");
        writer.WriteAttributeString(StringTable.Lookup(1269179685), "2.0");
        writer.WriteAttributeString(StringTable.Lookup(1269179569), yes);
        writer.WriteAttributeString(StringTable.Lookup(1269179626), needsAdmin ? yes : "no");
        writer.WriteStartElement(StringTable.Lookup(1269179559));
        // The payload URL carries a query too, yet the command below refers to the file as
        // payload.txt.
        UpdaterTests.WriteElement(writer, 1269179485, 1269182166, this.server.Url + "payload.txt?v=2");
        writer.WriteEndElement();
        writer.WriteStartElement(StringTable.Lookup(1269179475));
        UpdaterTests.WriteElement(writer, 1269179511, 1269179490, "payload.txt", 1269179497, "copy.txt");
        UpdaterTests.WriteElement(writer, 1269179414, 1269179490, "payload.txt", 1269179497, "moved.txt");
        UpdaterTests.WriteElement(writer, 1269179421, 1269179406, "copy.txt");
        UpdaterTests.WriteElement(writer, 1269179445, 1269178433, "gone/inner");
        UpdaterTests.WriteElement(writer, 1269179445, 1269178433, "made");
        // The flag set here makes the removal take gone together with gone/inner, which was
        // created just above.
        UpdaterTests.WriteElement(writer, 1269179425, 1269178433, "gone", 1269179437, yes);
        // WriteEndDocument closes both elements still open, the command list and the root.
        writer.WriteEndDocument();
        writer.Close();
        return stream.ToArray();
    }

    /// <summary>
    /// An element named by a string table id, with attributes given as pairs of an id and a value.
    /// </summary>
    private static void WriteElement(XmlWriter writer, int name, params object[] attributes)
    {
        writer.WriteStartElement(StringTable.Lookup(name));
        // Attributes come in pairs of an id and a value: the first of each pair is cast to int and
        // the second to string, so an odd count or a wrong type throws.
        for (int i = 0; i < attributes.Length; i += 2)
        {
            writer.WriteAttributeString(StringTable.Lookup((int) attributes[i]), (string) attributes[i + 1]);
        }
        writer.WriteEndElement();
    }
}
