using System.Collections.Generic;

namespace PelnoVex.Manager.ViewModels
{
    /// <summary>
    /// A template field and the data-source column chosen for it in the mapping view.
    /// </summary>
    public class DynamicFieldMappingViewModel
    {
        public DynamicFieldMappingViewModel(string fieldName, List<string> columns, string selectedColumnName)
        {
            FieldName = fieldName;
            Columns = columns;
            SelectedColumnName = selectedColumnName;
        }

        public string FieldName { get; }

        /// <summary>
        /// The column names of the selected data source.
        /// </summary>
        public List<string> Columns { get; }

        public string SelectedColumnName { get; set; }
    }
}
