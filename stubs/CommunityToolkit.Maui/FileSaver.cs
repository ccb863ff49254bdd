// Stand-in for CommunityToolkit.Maui's FileSaver (the package is not served here). Where the real
// one asks the user where to save, this saves into the folder OSCLINK_SAVE_FOLDER names (by default
// the user's documents folder).
namespace CommunityToolkit.Maui.Storage;

public interface IFileSaver
{
    Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
}

public record FileSaverResult(string? FilePath, Exception? Exception)
{
    public bool IsSuccessful => Exception is null;
}

public sealed class FileSaver : IFileSaver
{
    public static IFileSaver Default { get; } = new FileSaver();

    public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
    {
        try
        {
            var folder = Environment.GetEnvironmentVariable("OSCLINK_SAVE_FOLDER")
                ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            Directory.CreateDirectory(folder);
            var path = Path.Join(folder, fileName);
            await using var file = File.Create(path);
            await stream.CopyToAsync(file, cancellationToken);
            return new FileSaverResult(path, null);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return new FileSaverResult(null, e);
        }
    }
}
