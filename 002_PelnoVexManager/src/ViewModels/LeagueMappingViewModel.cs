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
        /// The export type and the group flag name the data the column comes from; the column
        /// itself is typed by the operator.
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
