/*
 * Maps one row of the SQLite api_data table through sqlite-net attributes, pairing a road code and
 * name with a province code and name.
 */
using SQLite;

namespace TorlaDor.Data
{
    [Table("api_data")]
    public class ApiData
    {
        /// <summary>
        /// SQLite assigns this key when a row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("id")]
        public int Id { get; set; }

        [Column("api_id")]
        public string ApiId { get; set; }

        [Column("road_code")]
        public string RoadCode { get; set; }

        [Column("road_name")]
        public string RoadName { get; set; }

        /// <summary>
        /// The property names differ from the stored column names pcode and pname, so raw SQL must
        /// use the column names.
        /// </summary>
        [Column("pcode")]
        public string ProvinceCode { get; set; }

        [Column("pname")]
        public string ProvinceName { get; set; }
    }
}
