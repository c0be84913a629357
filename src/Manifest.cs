/*
 * Holds one parsed update manifest. Files and Commands start as empty lists, so ManifestReader can
 * append to them directly.
 */
using System;
using System.Collections;

public sealed class Manifest
{
    public string ProductName;
    public Version MaxVersion;
    public Version MinVersion;
    public bool IsQuiet;
    public bool NeedsAdmin;
    public ulong Checksum;
    public bool IsIncremental;
    public ArrayList Files;
    public ArrayList Commands;

    public Manifest()
    {
        Files = new ArrayList();
        Commands = new ArrayList();
    }
}
