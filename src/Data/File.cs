/*
 * Maps tbl_file rows that attach a named, typed file with a note to a form id.
 */
using SQLite;

namespace TorlaDor.Data
{
    [Table("tbl_file")]
    public class File
    {
        [PrimaryKey]
        [AutoIncrement]
        [Column("file_id")]
        public int FileId { get; set; }

        [Column("form_id")]
        public string FormId { get; set; }

        [Column("file_name")]
        public string FileName { get; set; }

        [Column("file_note")]
        public string FileNote { get; set; }

        [Column("file_type")]
        public string FileType { get; set; }

        /// <summary>
        /// The whole file content is held in memory as a byte array and stored as a SQLite blob.
        /// </summary>
        [Column("file_b")]
        public byte[] FileB { get; set; }
    }
}
