/*
 * One manifest command: its element name and its attributes keyed by name.
 */
using System;
using System.Collections;

public sealed class ManifestCommand
{
    public string Action;
    public Hashtable Arguments = new Hashtable();

    public ManifestCommand()
    {
    }
}
