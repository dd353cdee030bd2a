/*
 * Maps one row of the image_sequence table to an object, with each property bound to a column by
 * its attribute.
 */
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    /// <summary>
    /// These table and column names must match the image_sequence table that
    /// DatabaseService.UpdateSchema creates.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("image_sequence")]
    public class ImageSequence : ObjectBase
    {
        [System.ComponentModel.DataAnnotations.Schema.Column("id")]
        public int ID { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.Column("image_sequence_name")]
        public string Name { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.Column("file_path")]
        public string FilePath { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.Column("is_active")]
        public bool IsActive { get; set; }

        public override string ToString()
        {
            // Returns the name alone, so text output shows only it; null if Name is unset.
            return Name;
        }
    }
}
