/*
 * Maps one row of tbl_construction_observation_details, holding a single observation for a road
 * code and form, with its category, item, notes, quality rating, GPS position and date.
 */
using SQLite;

namespace TorlaDor.Data
{
    [Table("tbl_construction_observation_details")]
    public class ConstructionObservation
    {
        /// <summary>
        /// SQLite generates this key on insert. ConstructionType has an int column with the same
        /// name, but no foreign key is declared.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Column("cons_id")]
        public int ConsId { get; set; }

        [Column("uuid")]
        public string Uuid { get; set; }

        [Column("road_code")]
        public string RoadCode { get; set; }

        [Column("form_id")]
        public string FormId { get; set; }

        [Column("observation_category")]
        public string ObservationCategory { get; set; }

        [Column("observation_item")]
        public string ObservationItem { get; set; }

        [Column("location")]
        public string Location { get; set; }

        [Column("observation_notes")]
        public string ObservationNotes { get; set; }

        [Column("quality_rating")]
        public string QualityRating { get; set; }

        /// <summary>
        /// The coordinates are non-nullable doubles, so a missing reading is stored as 0 rather
        /// than null.
        /// </summary>
        [Column("latitude")]
        public double Latitude { get; set; }

        [Column("longitude")]
        public double Longitude { get; set; }

        [Column("altitude")]
        public double Altitude { get; set; }

        /// <summary>
        /// The date is kept as text, so sorting or comparing dates depends on the string format
        /// that callers write.
        /// </summary>
        [Column("obsdate")]
        public string ObsDate { get; set; }
    }
}
