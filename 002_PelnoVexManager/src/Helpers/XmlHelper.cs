/*
 * Builds templateData strings in which each field becomes a componentData element holding one data
 * element whose value is the field's text. Overloads take view-model fields, league option
 * mappings, playlist fields, a single name and value, or a field read from a template's data
 * source. Every value passes through SecurityElement.Escape, and image fields are first resolved
 * to a path with FileHelper.GetImagePath. The league helper reuses the list overloads to write
 * these field elements ahead of its group data.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using PelnoVex.Manager.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Text;

namespace PelnoVex.Manager.Helpers
{
    public static class XmlHelper
    {
        /// <summary>
        /// Image paths are always resolved under the channel's server folder for every field
        /// built here.
        /// </summary>
        private const PathType pathType = PathType.ServerAbsolute;

        public static string GetTemplateData(ChannelConfig channel, List<DynamicFieldViewModel> dynamicFields)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<templateData>");
            foreach (DynamicFieldViewModel field in dynamicFields)
            {
                // The template reads each field through a data element with id "text"; image
                // fields with a value send a resolved path instead of the raw value, an empty one
                // is sent as it is. The backslash-quote escapes stay in the output so the string
                // can be embedded inside a quoted command argument.
                xml.AppendFormat("<componentData id=\\\"{0}\\\"><data id=\\\"text\\\" value=\\\"{1}\\\" /></componentData>", field.Name, SecurityElement.Escape(field.IsImage && !string.IsNullOrEmpty(field.FieldValue) ? FileHelper.GetImagePath(field.FieldValue, pathType, channel) : field.FieldValue));
            }
            xml.Append("</templateData>");

            return xml.ToString();
        }

        /// <summary>
        /// The mapping's FieldName becomes the element id and its ColumnName is sent as the value
        /// itself, resolved as an image path when the mapping is an image with a non-empty
        /// ColumnName.
        /// </summary>
        public static string GetTemplateData(ChannelConfig channel, List<LeagueOptionMapping> dynamicFields)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<templateData>");
            foreach (LeagueOptionMapping field in dynamicFields)
            {
                xml.AppendFormat("<componentData id=\\\"{0}\\\"><data id=\\\"text\\\" value=\\\"{1}\\\" /></componentData>", field.FieldName, SecurityElement.Escape(field.IsImage && !string.IsNullOrEmpty(field.ColumnName) ? FileHelper.GetImagePath(field.ColumnName, pathType, channel) : field.ColumnName));
            }
            xml.Append("</templateData>");

            return xml.ToString();
        }

        public static string GetTemplateData(ChannelConfig channel, List<PlaylistField> playlistFields)
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<templateData>");
            // Fields sharing a name are merged into one element, with their values joined by
            // semicolons in list order; for example, two entries named Score with values 1 and 2
            // give the value 1;2.
            var fields = from field in playlistFields
                         group field by field.FieldName into grp
                         select new { FieldName = grp.Key, FieldValue = string.Join(";", grp.Select(d => d.FieldValue).ToList()) };

            foreach (var field in fields)
            {
                // IsImage comes from the first entry with this name, and for images the whole
                // joined string is handed to GetImagePath.
                var isImage = playlistFields.First(t => t.FieldName == field.FieldName).IsImage;
                xml.AppendFormat("<componentData id=\\\"{0}\\\"><data id=\\\"text\\\" value=\\\"{1}\\\" /></componentData>", field.FieldName, SecurityElement.Escape(isImage && !string.IsNullOrEmpty(field.FieldValue) ? FileHelper.GetImagePath(field.FieldValue, pathType, channel) : field.FieldValue));
            }
            xml.Append("</templateData>");
            return xml.ToString();
        }

        public static string GetTemplateData(string fieldName, string fieldValue, Dictionary<string, string> additionalParams = null)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<templateData>");
            // fieldValue must not be null because Replace is called on it. Line breaks become
            // semicolons, so two lines A and B are sent as A;B, while extra parameter values are
            // escaped but not split.
            xml.AppendFormat("<componentData id=\\\"{0}\\\"><data id=\\\"text\\\" value=\\\"{1}\\\" /></componentData>", fieldName, SecurityElement.Escape(fieldValue.Replace(Environment.NewLine, ";")));
            // The null-conditional Count comparison is false for both a null and an empty
            // dictionary, so neither one adds elements.
            if (additionalParams?.Count > 0)
            {
                foreach (KeyValuePair<string, string> param in additionalParams)
                {
                    xml.AppendFormat("<componentData id=\\\"{0}\\\"><data id=\\\"text\\\" value=\\\"{1}\\\" /></componentData>", param.Key, SecurityElement.Escape(param.Value));
                }
            }
            xml.Append("</templateData>");

            return xml.ToString();
        }

        public static string GetTemplateData(Template template, DataSource dataSource, string fieldName, Dictionary<string, string> additionalParams = null)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<templateData>");

            var dataSourceService = new DataSourceService();
            DataTable data = dataSourceService.GetData(dataSource);
            var repository = new PlaylistRepository();
            // The field's mapping is looked up among the template's mappings for this data source.
            // SingleOrDefault throws when two mappings share the field name and yields null when
            // none matches, in which case the first column is read.
            var mappings = repository.GetTemplateDataSourceMappings(template.ID, dataSource.ID);
            var mapping = mappings.SingleOrDefault(t => t.FieldName == fieldName);
            string fieldValue = GetTextFromDataSource(data, mapping);
            xml.AppendFormat("<componentData id=\\\"{0}\\\"><data id=\\\"text\\\" value=\\\"{1}\\\" /></componentData>", fieldName, SecurityElement.Escape(fieldValue));

            if (additionalParams?.Count > 0)
            {
                foreach (KeyValuePair<string, string> param in additionalParams)
                {
                    xml.AppendFormat("<componentData id=\\\"{0}\\\"><data id=\\\"text\\\" value=\\\"{1}\\\" /></componentData>", param.Key, SecurityElement.Escape(param.Value));
                }
            }
            xml.Append("</templateData>");

            return xml.ToString();
        }

        /// <summary>
        /// Joins every row's value from the mapped column, or from column 0 without a mapping,
        /// using semicolons: rows A and B build A;B; and the trim leaves A;B. An empty table
        /// returns an empty string, and TrimEnd also drops semicolons left by empty last values, so
        /// rows A and an empty string give just A.
        /// </summary>
        public static string GetTextFromDataSource(DataTable dataSourceData, TemplateDataSourceMapping mapping)
        {
            string text = string.Empty;
            if (dataSourceData.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dataSourceData.Rows)
                {
                    text += mapping != null ? dataRow[mapping.ColumnName].ToString() + ";" : dataRow[0].ToString() + ";";
                }
                text = text.TrimEnd(';');
            }

            return text;
        }
    }
}
