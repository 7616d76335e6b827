using SQLite;
using TorlaDor.Data;

namespace TorlaDor.Services;

/// <summary>
/// The reference data downloaded from the server, in its own SQLite file: roads with their provinces,
/// and the observation categories with their items.
/// </summary>
public class InternalDatabaseService
{
    private readonly string _databasePath = Path.Combine(FileSystem.AppDataDirectory, "internal.db3");
    private SQLiteAsyncConnection? _database;

    private async Task<SQLiteAsyncConnection> GetDatabaseAsync()
    {
        if (_database == null)
        {
            _database = new SQLiteAsyncConnection(_databasePath);
            await _database.CreateTablesAsync<ApiData, ConstructionType>();
        }
        return _database;
    }

    public async Task DeleteAllApiDataAsync() => await (await GetDatabaseAsync()).DeleteAllAsync<ApiData>();

    public async Task SaveApiDataAsync(List<ApiData> apiData) => await (await GetDatabaseAsync()).InsertAllAsync(apiData);

    /// <summary>One row per province code, the first road stored for it.</summary>
    public async Task<List<ApiData>> GetDistinctProvinceAsync()
    {
        var all = await (await GetDatabaseAsync()).Table<ApiData>().ToListAsync();
        return all.GroupBy(a => a.ProvinceCode).Select(g => g.First()).ToList();
    }

    public async Task<List<ApiData>> GetRoadsByProvinceAsync(string provinceCode)
        => await (await GetDatabaseAsync()).Table<ApiData>().Where(a => a.ProvinceCode == provinceCode).ToListAsync();

    public async Task DeleteAllConstructionTypesAsync() => await (await GetDatabaseAsync()).DeleteAllAsync<ConstructionType>();

    public async Task SaveConstructionTypesAsync(List<ConstructionType> types) => await (await GetDatabaseAsync()).InsertAllAsync(types);

    public async Task<List<string>> GetDistinctObservationCategoriesAsync()
    {
        var all = await (await GetDatabaseAsync()).Table<ConstructionType>().ToListAsync();
        return all.Select(t => t.ObservationCategory).Distinct().ToList();
    }

    /// <summary>The items of a category are the Type values of its rows.</summary>
    public async Task<List<string>> GetObservationItemsByCategoryAsync(string category)
    {
        var rows = await (await GetDatabaseAsync()).Table<ConstructionType>().Where(t => t.ObservationCategory == category).ToListAsync();
        return rows.Select(t => t.Type).ToList();
    }
}
