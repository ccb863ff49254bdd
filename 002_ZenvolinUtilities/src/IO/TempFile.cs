namespace Zenvolin.Utilities.IO;

/// <summary>
/// A file name in the temporary folder that is deleted on dispose.
/// </summary>
public readonly struct TempFile : IDisposable
{
    public TempFile() : this(".tmp") { }

    /// <param name="extension">The file's extension, with its dot.</param>
    public TempFile(string extension)
    {
        Path = System.IO.Path.Join(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        File = new FileInfo(Path);
    }

    public string Path { get; }

    public FileInfo File { get; }

    /// <summary>
    /// Deletes the file; a file that was never written or is already gone is fine.
    /// </summary>
    public void Dispose()
    {
        if (Path is not null)
            System.IO.File.Delete(Path);
    }
}
