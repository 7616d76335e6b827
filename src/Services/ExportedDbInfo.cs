namespace TorlaDor.Services;

/// <summary>One export file as Home lists it. A file whose name starts with "U_" has been uploaded.</summary>
public class ExportedDbInfo
{
    public string FileName { get; set; }

    public string FilePath { get; set; }

    public DateTime ExportedAt { get; set; }

    public double FileSizeKb { get; set; }

    public string StatusLabel => IsUploaded ? "UPLOADED" : "PENDING";

    public string StatusBg => IsUploaded ? "#e8f5e9" : "#fff3e0";

    public string StatusColor => IsUploaded ? "#2e7d32" : "#e65100";

    private bool IsUploaded => FileName.StartsWith("U_");
}
