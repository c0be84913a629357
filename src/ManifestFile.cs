/// <summary>
/// One file listed in a manifest, with its path and size.
/// </summary>
public sealed class ManifestFile
{
    public string Path;
    public ulong Size;

    public ManifestFile()
    {
    }
}
