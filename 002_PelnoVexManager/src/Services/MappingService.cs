using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Manager.Services
{
    /// <summary>
    /// Loads, applies and saves which data-source column fills which template field. The saved
    /// mapping is what a data-source item reads when it plays.
    /// </summary>
    public class MappingService
    {
        private readonly EditorRepository editorRepository = new EditorRepository();
        private readonly PlaylistRepository playlistRepository = new PlaylistRepository();

        /// <summary>
        /// The template's named fields of the given field types, each with its saved column. Null
        /// while the template, the data source or its data is missing.
        /// </summary>
        public List<DynamicFieldMappingViewModel> ReloadMappings(Template template, DataSource dataSource, DataTable data, List<int> fieldTypeIds)
        {
            if (template == null)
                return null;

            var fieldNames = editorRepository.GetTemplateItems(template.ID)
                .Where(t => !string.IsNullOrEmpty(t.FieldName) && t.FieldTypeId.HasValue && fieldTypeIds.Contains(t.FieldTypeId.Value))
                .Select(t => t.FieldName);
            return ReloadMappings(template.ID, fieldNames, dataSource, data);
        }

        /// <summary>
        /// The fields are the comma list of the external template.
        /// </summary>
        public List<DynamicFieldMappingViewModel> ReloadMappings(TemplateExternal template, DataSource dataSource, DataTable data)
        {
            if (string.IsNullOrEmpty(template?.Fields))
                return null;

            return ReloadMappings(template.ID, template.Fields.Split(','), dataSource, data);
        }

        /// <summary>
        /// The mapped column of every row in the grid, one line a row; without a mapping, the
        /// first column, as a data-source item plays.
        /// </summary>
        public string ApplyCollectionMapping(List<DynamicFieldMappingViewModel> mappings, string fieldName, DataGrid grid)
        {
            var columnName = mappings?.FirstOrDefault(t => t.FieldName == fieldName)?.SelectedColumnName;
            var rows = grid.Items.OfType<DataRowView>();
            return string.Join(Environment.NewLine, rows.Select(t => columnName != null ? t[columnName].ToString() : t[0].ToString()));
        }

        /// <summary>
        /// Copies the mapped columns of the grid's selected row into the fields.
        /// </summary>
        public void ApplySingleMapping(List<DynamicFieldMappingViewModel> mappings, List<DynamicFieldViewModel> fields, DataGrid grid)
        {
            if (!(grid.SelectedItem is DataRowView row) || mappings == null || fields == null)
                return;

            foreach (var mapping in mappings.Where(t => t.SelectedColumnName != null))
            {
                fields.Where(t => t.Name == mapping.FieldName).ToList().ForEach(t => t.FieldValue = row[mapping.SelectedColumnName].ToString());
            }
        }

        /// <summary>
        /// Replaces the saved mapping of the template and data source with the columns chosen on
        /// screen; a field without a column loses its mapping.
        /// </summary>
        public void SaveMappings(string templateId, DataSource dataSource, List<DynamicFieldMappingViewModel> mappings)
        {
            if (templateId == null || dataSource == null || mappings == null)
                return;

            var saved = playlistRepository.GetTemplateDataSourceMappings(templateId, dataSource.ID);
            saved.ForEach(t => t.ObjectState = ObjectState.Deleted);
            foreach (var mapping in mappings.Where(t => t.SelectedColumnName != null))
            {
                var item = saved.FirstOrDefault(t => t.FieldName == mapping.FieldName && t.ObjectState == ObjectState.Deleted);
                if (item != null)
                {
                    item.ObjectState = ObjectState.Modified;
                }
                else
                {
                    item = new TemplateDataSourceMapping { ObjectState = ObjectState.Added, TemplateId = templateId, DataSourceId = dataSource.ID, FieldName = mapping.FieldName };
                    saved.Add(item);
                }
                item.ColumnName = mapping.SelectedColumnName;
            }
            playlistRepository.SaveTemplateDataSourceMappings(saved);
        }

        private List<DynamicFieldMappingViewModel> ReloadMappings(string templateId, IEnumerable<string> fieldNames, DataSource dataSource, DataTable data)
        {
            if (dataSource == null || data == null)
                return null;

            var columns = data.Columns.Cast<DataColumn>().Select(t => t.ColumnName).ToList();
            var saved = playlistRepository.GetTemplateDataSourceMappings(templateId, dataSource.ID);
            return fieldNames.Distinct().OrderBy(t => t)
                .Select(t => new DynamicFieldMappingViewModel(t, columns, saved.FirstOrDefault(d => d.FieldName == t)?.ColumnName))
                .ToList();
        }
    }
}
