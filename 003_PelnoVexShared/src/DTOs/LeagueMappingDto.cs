namespace PelnoVex.Shared.DTOs
{
    /// <summary>
    /// A template field filled from a data column of a league row or group.
    /// </summary>
    public class LeagueMappingDto
    {
        public string FieldName { get; set; }
        public string ColumnName { get; set; }
        public bool IsImage { get; set; }
    }
}
