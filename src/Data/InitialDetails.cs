/*
 * Maps tbl_initial_details rows that record the context of a visit: a uuid, database name,
 * username, province, road code and visit date, with Id assigned by SQLite.
 */
using SQLite;

namespace TorlaDor.Data
{
    [Table("tbl_initial_details")]
    public class InitialDetails
    {
        [PrimaryKey]
        [AutoIncrement]
        [Column("id")]
        public int Id { get; set; }

        [Column("uuid")]
        public string Uuid { get; set; }

        [Column("db_name")]
        public string DbName { get; set; }

        [Column("username")]
        public string Username { get; set; }

        [Column("province")]
        public string Province { get; set; }

        [Column("road_code")]
        public string RoadCode { get; set; }

        /// <summary>
        /// The visit date is kept as a string, not as a DateTime.
        /// </summary>
        [Column("visit_date")]
        public string VisitDate { get; set; }
    }
}
