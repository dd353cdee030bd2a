/*
 * Maps the connection settings of a probel server: its address and port, three integer settings
 * (level, matrix and multiplier) and an active flag.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("probel_server")]
    public class ProbelServer : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("server_adress")]
        public string ServerAdress { get; set; }

        [Column("server_port")]
        public int ServerPort { get; set; }

        [Column("probel_level")]
        public int ProbelLevel { get; set; }

        [Column("probel_matrix")]
        public int ProbelMatrix { get; set; }

        [Column("probel_multiplier")]
        public int ProbelMultiplier { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Joins address and port with a colon, so a ServerAdress of "router" with port 8000 gives
        /// "router:8000".
        /// </summary>
        public override string ToString() => $"{ServerAdress}:{ServerPort}";
    }
}
