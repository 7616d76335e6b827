using SQLite;
using TorlaDor.Data;
using File = TorlaDor.Data.File;

namespace TorlaDor.Services;

/// <summary>
/// The working database of the visit being recorded: its initial details, its observations and their
/// files. ExportService copies it out as the visit's export and reads exports back into it.
/// </summary>
public class ExternalDatabaseService
{
    private SQLiteAsyncConnection? _database;

    internal string DatabasePath { get; } = Path.Combine(FileSystem.AppDataDirectory, "external.db3");

    internal async Task<SQLiteAsyncConnection> GetDatabaseAsync()
    {
        if (_database == null)
        {
            _database = new SQLiteAsyncConnection(DatabasePath);
            await _database.CreateTablesAsync<InitialDetails, ConstructionObservation, File>();
        }
        return _database;
    }

    /// <summary>Empties all three tables, so a new visit starts from nothing.</summary>
    public async Task clearExternalDatabase()
    {
        var database = await GetDatabaseAsync();
        await database.DeleteAllAsync<InitialDetails>();
        await database.DeleteAllAsync<ConstructionObservation>();
        await database.DeleteAllAsync<File>();
    }

    public async Task SaveInitialDetailsAsync(InitialDetails details) => await (await GetDatabaseAsync()).InsertAsync(details);

    public async Task UpdateInitialDetailsAsync(InitialDetails details) => await (await GetDatabaseAsync()).UpdateAsync(details);

    public async Task<InitialDetails> GetInitialDetailsByDbNameAsync(string dbName)
        => await (await GetDatabaseAsync()).Table<InitialDetails>().Where(d => d.DbName == dbName).FirstOrDefaultAsync();

    public async Task SaveConstructionObservationAsync(ConstructionObservation observation) => await (await GetDatabaseAsync()).InsertAsync(observation);

    public async Task UpdateConstructionObservationAsync(ConstructionObservation observation) => await (await GetDatabaseAsync()).UpdateAsync(observation);

    public async Task<List<ConstructionObservation>> GetAllConstructionObservationsAsync()
        => await (await GetDatabaseAsync()).Table<ConstructionObservation>().ToListAsync();

    public async Task<ConstructionObservation> GetObservationByConsIdAsync(int consId)
        => await (await GetDatabaseAsync()).Table<ConstructionObservation>().Where(o => o.ConsId == consId).FirstOrDefaultAsync();

    /// <summary>
    /// Deletes the observations of a form and its files; true when an observation was deleted, false
    /// when none was found or the database failed.
    /// </summary>
    public async Task<bool> DeleteObservationAsync(string formId)
    {
        try
        {
            var database = await GetDatabaseAsync();
            var deleted = await database.Table<ConstructionObservation>().DeleteAsync(o => o.FormId == formId);
            await database.Table<File>().DeleteAsync(f => f.FormId == formId);
            return deleted > 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error deleting observation: " + ex.Message);
            return false;
        }
    }

    public async Task SaveFilesAsync(List<File> files) => await (await GetDatabaseAsync()).InsertAllAsync(files);

    public async Task UpdateFileAsync(File file) => await (await GetDatabaseAsync()).UpdateAsync(file);

    public async Task DeleteFileAsync(File file) => await (await GetDatabaseAsync()).DeleteAsync(file);

    public async Task<List<File>> GetFilesByFormIdAsync(string formId)
        => await (await GetDatabaseAsync()).Table<File>().Where(f => f.FormId == formId).ToListAsync();
}
