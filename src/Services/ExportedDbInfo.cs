namespace TorlaDor.Services;

/// <summary>One export file as Home lists it. A file whose name starts with "U_" has been uploaded.</summary>
public class ExportedDbInfo
{
    public string FileName { get; set; }

    public string FilePath { get; set; }

    public DateTime ExportedAt { get; set; }

    public double FileSizeKb { get; set; }

    public string StatusLabel => FileName.StartsWith("U_") ? "UPLOADED" : "PENDING";

    public string StatusBg => FileName.StartsWith("U_") ? "#e8f5e9" : "#fff3e0";

    public string StatusColor => FileName.StartsWith("U_") ? "#2e7d32" : "#e65100";
}
