using SQLite;
using TorlaDor.Data;
using File = TorlaDor.Data.File;

namespace TorlaDor.Services;

/// <summary>
/// Each visit is exported as one SQLite file, "&lt;dbName&gt;.db3", a copy of the working database.
/// Uploading renames it "U_&lt;dbName&gt;.db3".
/// </summary>
public class ExportService
{
    private readonly ExternalDatabaseService _databaseEx;
    private readonly string _exportFolder = Path.Combine(FileSystem.AppDataDirectory, "exports");

    public ExportService(ExternalDatabaseService databaseEx)
    {
        _databaseEx = databaseEx;
    }

    public async Task ExportDatabaseByDbNameAsync(string dbName)
    {
        await _databaseEx.GetDatabaseAsync(); // the working database exists, with its tables
        Directory.CreateDirectory(_exportFolder);
        var exportPath = Path.Combine(_exportFolder, $"{dbName}.db3");

        // The copy is made through a connection of its own, so the pages' queries may run
        // meanwhile; it is written aside and then moved over the old export, so a reader never
        // finds the file missing or half written.
        var copyPath = $"{exportPath}.{Guid.NewGuid():N}.tmp";
        await Task.Run(() =>
        {
            using var source = new SQLiteConnection(_databaseEx.DatabasePath, SQLiteOpenFlags.ReadOnly);
            source.Execute("VACUUM INTO ?", copyPath);
        });
        System.IO.File.Move(copyPath, exportPath, overwrite: true);

        // The visit has changed since any upload, so its uploaded copy gives way to the new export.
        System.IO.File.Delete(Path.Combine(_exportFolder, $"U_{dbName}.db3"));
    }

    /// <summary>The export files, newest first.</summary>
    public Task<List<ExportedDbInfo>> GetExportedDatabasesAsync()
    {
        var exports = new DirectoryInfo(_exportFolder);
        var list = !exports.Exists ? new List<ExportedDbInfo>() : exports.GetFiles("*.db3")
            .OrderByDescending(f => f.LastWriteTime)
            .Select(f => new ExportedDbInfo
            {
                FileName = f.Name,
                FilePath = f.FullName,
                ExportedAt = f.LastWriteTime,
                FileSizeKb = Math.Round(f.Length / 1024.0, 1),
            })
            .ToList();
        return Task.FromResult(list);
    }

    /// <summary>Replaces the working database's rows with exactly those of the export, keys included.</summary>
    public async Task<ImportResult> ImportExportedDbAsync(string? filePath)
    {
        if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
            return new ImportResult { Success = false, Message = "The export file was not found." };

        var source = new SQLiteAsyncConnection(filePath, SQLiteOpenFlags.ReadOnly);
        try
        {
            var details = await source.Table<InitialDetails>().ToListAsync();
            var observations = await source.Table<ConstructionObservation>().ToListAsync();
            var files = await source.Table<File>().ToListAsync();

            await _databaseEx.clearExternalDatabase();
            var database = await _databaseEx.GetDatabaseAsync();
            await database.InsertAllAsync(details, "OR REPLACE");
            await database.InsertAllAsync(observations, "OR REPLACE");
            await database.InsertAllAsync(files, "OR REPLACE");

            return new ImportResult { Success = true, Message = $"Imported {Path.GetFileName(filePath)}." };
        }
        catch (Exception ex)
        {
            return new ImportResult { Success = false, Message = "Could not import the export: " + ex.Message };
        }
        finally
        {
            await source.CloseAsync();
        }
    }

    /// <summary>The position of every observation in every readable export.</summary>
    public async Task<List<(double latitude, double longitude)>> GetAllObservationCoordinatesAsync()
    {
        var coordinates = new List<(double latitude, double longitude)>();
        foreach (var export in await GetExportedDatabasesAsync())
        {
            var source = new SQLiteAsyncConnection(export.FilePath, SQLiteOpenFlags.ReadOnly);
            try
            {
                foreach (var observation in await source.Table<ConstructionObservation>().ToListAsync())
                    coordinates.Add((observation.Latitude, observation.Longitude));
            }
            catch (SQLiteException ex)
            {
                // As on the view page, a file that is no export adds nothing.
                Console.WriteLine("Error reading export: " + ex.Message);
            }
            finally
            {
                await source.CloseAsync();
            }
        }
        return coordinates;
    }
}

public class ImportResult
{
    public bool Success { get; set; }

    public string Message { get; set; }
}
