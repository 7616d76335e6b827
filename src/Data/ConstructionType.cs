/*
 * Maps tbl_construction_type rows, each tagging a type and observation category with an integer
 * ConsId, with Id assigned by SQLite on insert.
 */
using SQLite;

namespace TorlaDor.Data
{
    [Table("tbl_construction_type")]
    public class ConstructionType
    {
        [PrimaryKey]
        [AutoIncrement]
        [Column("id")]
        public int Id { get; set; }

        [Column("cons_id")]
        public int ConsId { get; set; }

        [Column("type")]
        public string Type { get; set; }

        [Column("observation_category")]
        public string ObservationCategory { get; set; }
    }
}
