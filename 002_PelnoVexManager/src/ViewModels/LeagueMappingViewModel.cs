using PelnoVex.Shared.Enums;

namespace PelnoVex.Manager.ViewModels
{
    /// <summary>
    /// A field of a league row or group template and the data id typed for it, for example
    /// HomeClub for a schedule row or LongStartDate for a group header.
    /// </summary>
    public class LeagueMappingViewModel
    {
        /// <summary>
        /// The export type and the group flag are not kept: the operator types the data id, one
        /// of those that export sends for a row or a group header.
        /// </summary>
        public LeagueMappingViewModel(string fieldName, int? fieldTypeId, LeagueExportType exportType, bool isGroup)
        {
            FieldName = fieldName;
            FieldTypeId = fieldTypeId;
        }

        public string FieldName { get; }

        public int? FieldTypeId { get; }

        public bool IsImage => FieldTypeId == (int)FieldType.Image;

        public string SelectedColumnsName { get; set; }
    }
}
