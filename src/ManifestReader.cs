/*
 * Parses an update manifest XML file into a Manifest in one forward pass. The main loop reads the
 * header attributes from one element. When it reaches a file or command container it hands the
 * reader to ReadFiles or ReadCommands, and each of those consumes nodes up to the matching end tag
 * before returning to the main loop. Any parse or conversion error makes Read return null rather
 * than a partial manifest.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

public sealed class ManifestReader
{
    public ManifestReader()
    {
    }

    public static Manifest ReadFile(string path)
    {
        FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read);
        Manifest manifest = Read(stream);
        stream.Close();
        return manifest;
    }

    private static Manifest Read(FileStream stream)
    {
        Manifest manifest = new Manifest();
        XmlTextReader reader = new XmlTextReader(stream);
        // A null resolver stops the reader from fetching external DTDs or entities.
        reader.XmlResolver = null;
        try
        {
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == StringTable.Lookup(1269179654))
                    {
                        if (reader.MoveToAttribute(StringTable.Lookup(1269179703)))
                        {
                            manifest.ProductName = reader.Value;
                        }
                        if (reader.MoveToAttribute(StringTable.Lookup(1269179685)))
                        {
                            manifest.MaxVersion = new Version(reader.Value);
                        }
                        if (reader.MoveToAttribute(StringTable.Lookup(1269179605)))
                        {
                            manifest.MinVersion = new Version(reader.Value);
                        }
                        if (reader.MoveToAttribute(StringTable.Lookup(1269179594)))
                        {
                            // A flag is true only when its value equals one table string exactly;
                            // any other text, including different casing, gives false.
                            manifest.IsQuiet = reader.Value == StringTable.Lookup(1269179647);
                        }
                        if (reader.MoveToAttribute(StringTable.Lookup(1269179626)))
                        {
                            manifest.NeedsAdmin = reader.Value == StringTable.Lookup(1269179647);
                        }
                        if (reader.MoveToAttribute(StringTable.Lookup(1269179548)))
                        {
                            // Convert.ToUInt64 throws on non-numeric or negative text, and the
                            // catch below turns that into a null result.
                            manifest.Checksum = Convert.ToUInt64(reader.Value);
                        }
                        if (reader.MoveToAttribute(StringTable.Lookup(1269179569)))
                        {
                            manifest.IsIncremental = reader.Value == StringTable.Lookup(1269179647);
                        }
                    }
                    if (reader.Name == StringTable.Lookup(1269179559))
                    {
                        ManifestReader.ReadFiles(reader, manifest);
                    }
                    if (reader.Name == StringTable.Lookup(1269179475))
                    {
                        ManifestReader.ReadCommands(reader, manifest);
                    }
                }
            }
        }
        catch
        {
            return null;
        }
        finally
        {
            reader.Close();
        }
        return manifest;
    }

    private static void ReadFiles(XmlTextReader reader, Manifest manifest)
    {
        while (reader.Read())
        {
            reader.MoveToContent();
            // Only elements with the file element name are collected. Path and Size are optional
            // attributes, so a missing one leaves null or 0.
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == StringTable.Lookup(1269179485)))
            {
                ManifestFile file = new ManifestFile();
                if (reader.MoveToAttribute(StringTable.Lookup(1269182166)))
                {
                    file.Path = reader.Value;
                }
                if (reader.MoveToAttribute(StringTable.Lookup(1269179464)))
                {
                    file.Size = Convert.ToUInt64(reader.Value);
                }
                manifest.Files.Add(file);
            }
            else if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == StringTable.Lookup(1269179559)))
            {
                // Returning on the container's end tag hands control back to Read's loop at the
                // next node.
                return;
            }
        }
    }

    private static void ReadCommands(XmlTextReader reader, Manifest manifest)
    {
        while (reader.Read())
        {
            reader.MoveToContent();
            // Every element inside the commands section becomes a command whatever its name, kept
            // in document order; RunCommands later executes them in that order.
            if (reader.NodeType == XmlNodeType.Element)
            {
                ManifestCommand command = new ManifestCommand();
                command.Action = reader.Name;
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    // Each attribute is stored as a string under its name, and Updater reads
                    // arguments back by name with a cast to string.
                    command.Arguments[reader.Name] = reader.Value;
                }
                manifest.Commands.Add(command);
            }
            else if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == StringTable.Lookup(1269179475)))
            {
                return;
            }
        }
    }
}
