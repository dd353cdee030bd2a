/*
 * Builds a complete HTML page, returned as one string, for a league table whose rows are filled in
 * the browser from XML data. GetDocument loads a main template, a row template, and optional
 * alternate-row and group templates from editorRepository. It writes their CSS into one style
 * block, then emits the script functions play, stop and update, plus getRowTemplate and, when
 * there is a group template, getGroupTemplate. The generated script keeps the last data given to
 * update in the global appData, and play and stop parse that value again, so update has to run
 * before either. update rebuilds the rows container from scratch on every call.
 */
using PelnoVex.Shared.DTOs;
using PelnoVex.Shared.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelnoVex.Shared.Html5
{
    /// <summary>
    /// Relies on the editorRepository, htmlContainer, htmlContent and jsAnimation members and the
    /// CSS and script helpers of its HtmlDocument base.
    /// </summary>
    public class HtmlLeagueDocument : HtmlDocument
    {
        /// <summary>
        /// templateId and rowTemplateId are always looked up, while a null alterRowTemplateId or
        /// groupTemplateId skips that template entirely. rowMappings is enumerated without a null
        /// check when update is built, so it must not be null. groupMappings alone decides whether
        /// update calls getGroupTemplate, and it may be null or empty.
        /// </summary>
        public string GetDocument(
            string templateId,
            string rowTemplateId,
            string alterRowTemplateId,
            string groupTemplateId,
            string rowsContainerId,
            List<LeagueMappingDto> rowMappings,
            List<LeagueMappingDto> groupMappings)
        {
            // Get main model objects
            var template = this.editorRepository.GetTemplate(templateId);
            var content = this.editorRepository.GetTemplateItems(templateId);

            // Get row templates
            var rowTemplate = this.editorRepository.GetTemplate(rowTemplateId);
            var rowTemplateItems = this.editorRepository.GetTemplateItems(rowTemplateId);

            // A null alternate template leaves alterRowTemplateItems null, and play and stop then
            // fall back to rowTemplateItems for odd rows.
            var alterRowTemplate = alterRowTemplateId != null ? this.editorRepository.GetTemplate(alterRowTemplateId) : null;
            var alterRowTemplateItems = alterRowTemplateId != null ? this.editorRepository.GetTemplateItems(alterRowTemplateId) : null;

            // Get group template
            var groupTemplate = groupTemplateId != null ? this.editorRepository.GetTemplate(groupTemplateId) : null;
            var groupTemplateItems = groupTemplateId != null ? this.editorRepository.GetTemplateItems(groupTemplateId) : null;

            // Build HTML document
            var htmlBuilder = new StringBuilder();
            htmlBuilder.AppendLine("<!DOCTYPE html>");
            htmlBuilder.AppendLine("<html>");
            htmlBuilder.AppendLine("<head>");
            htmlBuilder.AppendLine("<style>");
            // CSS is written in this order: page, container, main content, row, alternate row,
            // group. Because all of it goes into one style block, a later rule of equal
            // specificity overrides an earlier one.
            htmlBuilder.AppendLine(GetHtmlCss(template, false));
            htmlBuilder.AppendLine(this.htmlContainer.GetContainerCss(template));
            htmlBuilder.AppendLine(this.htmlContent.GetContentCss(content, false));
            htmlBuilder.AppendLine(this.htmlContent.GetContentCss(rowTemplateItems, false));
            if (alterRowTemplateItems != null)
            {
                htmlBuilder.AppendLine(this.htmlContent.GetContentCss(alterRowTemplateItems, false));
            }
            if (groupTemplateItems != null)
            {
                htmlBuilder.AppendLine(this.htmlContent.GetContentCss(groupTemplateItems, false));
            }
            htmlBuilder.AppendLine("</style>");
            // Every generated function calls jQuery's $ (parseXML, find, append, empty), so this
            // script tag comes before the inline script.
            htmlBuilder.AppendLine("<script src=\"https://ajax.googleapis.com/ajax/libs/jquery/3.4.1/jquery.min.js\"></script>");
            htmlBuilder.AppendLine("<script type=\"text/javascript\">");
            // appData is declared once at page scope. update writes it, and play and stop read it
            // back.
            htmlBuilder.AppendLine(" var appData;");
            htmlBuilder.AppendLine(this.GetGlobalVariables(content, false));
            htmlBuilder.AppendLine(this.GetPlayRowsFunction(content, rowTemplateItems, alterRowTemplateItems));
            htmlBuilder.AppendLine(this.GetStopRowsFunction(content, rowTemplateItems, alterRowTemplateItems));
            htmlBuilder.AppendLine(this.GetUpdateRowsFunction(content, rowsContainerId, rowMappings, groupMappings));
            htmlBuilder.AppendLine(this.GetOtherFunctions(content));
            // getRowTemplate is always emitted because update always calls it for each row.
            // getGroupTemplate exists only when a group template was loaded.
            htmlBuilder.AppendLine(GetRowTemplateFunction(rowsContainerId, rowTemplateItems, alterRowTemplateItems));
            if (groupTemplateItems != null)
            {
                htmlBuilder.AppendLine(GetGroupTemplateFunction(rowsContainerId, groupTemplateItems));
            }
            htmlBuilder.AppendLine("</script>");
            htmlBuilder.AppendLine("</head>");
            htmlBuilder.AppendLine("<body>");

            // The body holds only the main template inside its container. Rows and groups are
            // appended later by update into the element with rowsContainerId, which must therefore
            // be part of this main content HTML.
            htmlBuilder.AppendLine(this.htmlContainer.GetContainerHtml(this.htmlContent.GetContentHtml(content, false, false, false)));

            htmlBuilder.AppendLine("</body>");
            htmlBuilder.AppendLine("</html>");

            return htmlBuilder.ToString();
        }
        /// <summary>
        /// Emits the JavaScript play function. For the main template it writes the setup of every
        /// Play-phase animation in one pass and all the animation calls in a second pass, so every
        /// setup precedes the first animation. It then loops over the groups and rows parsed from
        /// appData and emits row animations inside that loop.
        /// </summary>
        protected string GetPlayRowsFunction(List<TemplateItem> templateItems, List<TemplateItem> rowTemplateItems, List<TemplateItem> alterRowTemplateItems)
        {
            StringBuilder builder = new StringBuilder()
                .AppendLine("function play() {")
                .AppendLine(" var xmlDocument = $.parseXML(appData);")
                .AppendLine(" $('.container').css('opacity', 1); ");

            foreach (var item in templateItems)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    // Play
                    foreach (var animation in item.ItemAnimations.Where(t => t.PhaseId == (int)Enums.PhaseType.Play && !t.IsDeleted))
                    {
                        builder.AppendLine(this.jsAnimation.GetAnimationSetup(animation, false));
                    }
                }
            }

            foreach (var item in templateItems)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    // Play
                    foreach (var animation in item.ItemAnimations.Where(t => t.PhaseId == (int)Enums.PhaseType.Play && !t.IsDeleted))
                    {
                        builder.AppendLine(this.jsAnimation.GetAnimation(animation, null));
                    }
                }
            }

            // The generated loop walks the same templateGroups/groupRows structure as update.
            // index restarts at 0 in every group, so parity is per group: a group of three rows
            // uses the row, alternate and row branches in that order.
            builder.AppendLine(" $(xmlDocument).find('templateGroups').children().each(function(groupIndex) {");
            builder.AppendLine(" $(this).find(\"groupRows\").children().each(function(index) {");
            builder.AppendLine("if (index % 2 == 0) {");
            foreach (var item in rowTemplateItems)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    // Play
                    foreach (var animation in item.ItemAnimations.Where(t => t.PhaseId == (int)Enums.PhaseType.Play && !t.IsDeleted))
                    {
                        // Row animations pass true to GetAnimationSetup and 200 to GetAnimation,
                        // whereas main-template animations pass false and null.
                        builder.AppendLine(this.jsAnimation.GetAnimationSetup(animation, true));
                        builder.AppendLine(this.jsAnimation.GetAnimation(animation, 200));
                    }
                }
            }
            builder.AppendLine("} else {");
            // Without an alternate template the odd branch uses rowTemplateItems, so both branches
            // contain the same code.
            foreach (var item in alterRowTemplateItems ?? rowTemplateItems)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    // Play
                    foreach (var animation in item.ItemAnimations.Where(t => t.PhaseId == (int)Enums.PhaseType.Play && !t.IsDeleted))
                    {
                        builder.AppendLine(this.jsAnimation.GetAnimationSetup(animation, true));
                        builder.AppendLine(this.jsAnimation.GetAnimation(animation, 200));
                    }
                }
            }
            builder.AppendLine("}");
            builder.AppendLine(" });");
            builder.AppendLine(" });");
            builder.AppendLine(" console.log('Play finished');");
            builder.Append("}");

            return builder.ToString();
        }
        /// <summary>
        /// Emits the JavaScript stop function. It has the same structure as play but selects
        /// Stop-phase animations, and it does not change the container's opacity.
        /// </summary>
        protected string GetStopRowsFunction(List<TemplateItem> templateItems, List<TemplateItem> rowTemplateItems, List<TemplateItem> alterRowTemplateItems)
        {
            StringBuilder builder = new StringBuilder()
                .AppendLine("function stop() {")
                .AppendLine(" var xmlDocument = $.parseXML(appData);");

            foreach (var item in templateItems)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (var animation in item.ItemAnimations.Where(t => t.PhaseId == (int)Enums.PhaseType.Stop && !t.IsDeleted))
                    {
                        builder.AppendLine(this.jsAnimation.GetAnimationSetup(animation, false));
                    }
                }
            }

            foreach (var item in templateItems)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (var animation in item.ItemAnimations.Where(t => t.PhaseId == (int)Enums.PhaseType.Stop && !t.IsDeleted))
                    {
                        builder.AppendLine(this.jsAnimation.GetAnimation(animation, null));
                    }
                }
            }

            builder.AppendLine(" $(xmlDocument).find('templateGroups').children().each(function(groupIndex) {");
            builder.AppendLine(" $(this).find(\"groupRows\").children().each(function(index) {");
            builder.AppendLine("if (index % 2 == 0) {");
            foreach (var item in rowTemplateItems)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (var animation in item.ItemAnimations.Where(t => t.PhaseId == (int)Enums.PhaseType.Stop && !t.IsDeleted))
                    {
                        builder.AppendLine(this.jsAnimation.GetAnimationSetup(animation, true));
                        builder.AppendLine(this.jsAnimation.GetAnimation(animation, 200));
                    }
                }
            }
            builder.AppendLine("} else {");
            foreach (var item in alterRowTemplateItems ?? rowTemplateItems)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (var animation in item.ItemAnimations.Where(t => t.PhaseId == (int)Enums.PhaseType.Stop && !t.IsDeleted))
                    {
                        builder.AppendLine(this.jsAnimation.GetAnimationSetup(animation, true));
                        builder.AppendLine(this.jsAnimation.GetAnimation(animation, 200));
                    }
                }
            }
            builder.AppendLine("}");
            builder.AppendLine(" });");
            builder.AppendLine(" });");
            builder.AppendLine(" console.log('Stop finished');");
            builder.Append("}");

            return builder.ToString();
        }

        /// <summary>
        /// Emits update(data). It stores and parses the XML, fills single-value and image fields of
        /// the main template, then clears the rows container and appends and fills one group block
        /// per templateGroups child and one row per groupRows child.
        /// </summary>
        private string GetUpdateRowsFunction(List<TemplateItem> content, string rowsContainerId, List<LeagueMappingDto> rowMappings, List<LeagueMappingDto> groupMappings)
        {
            var builder = new StringBuilder();

            // Update function
            builder.AppendLine("function update(data) {");

            builder.AppendLine(" appData = data;");
            builder.AppendLine(" var xmlDocument = $.parseXML(data);");

            // A main item is filled only when it has a FieldName. That name serves both as the
            // element id and as the componentData id in the XML.
            foreach (var item in content.Where(t => !string.IsNullOrEmpty(t.FieldName) && t.IsSingle))
            {
                // For FieldName "title" the generated code sets the innerHTML of element "title"
                // to the value attribute of the data element under componentData with id 'title'.
                builder.AppendFormat(" document.getElementById(\"{0}\").innerHTML = $(xmlDocument).find(\"componentData[id = '{0}'] data\").attr('value');", item.FieldName).AppendLine();
            }
            foreach (var item in content.Where(t => !string.IsNullOrEmpty(t.FieldName) && t.IsImage))
            {
                // For image fields the src is set on the element's first child, so that child has
                // to be the image node.
                builder.AppendFormat(" document.getElementById(\"{0}\").firstChild.src = $(xmlDocument).find(\"componentData[id = '{0}'] data\").attr('value');", item.FieldName).AppendLine();
            }

            // The groups and rows of the previous data are removed before they are added again
            builder.AppendFormat(" $('#{0}').empty();", rowsContainerId).AppendLine();
            builder.AppendLine(" $(xmlDocument).find('templateGroups').children().each(function(groupIndex) {");

            // The null-conditional Count test is false for a null list and for an empty one, so
            // neither emits any group code.
            if (groupMappings?.Count > 0)
            {
                // getGroupTemplate runs before the lookups below, so the group's elements exist
                // when getElementById searches for them.
                builder.AppendLine("  getGroupTemplate(groupIndex);");

                foreach (var item in groupMappings.Where(t => !t.IsImage))
                {
                    // The element id is FieldName followed by groupIndex, so "teamName" in group 2
                    // becomes "teamName2". The value comes from the headerData element of that
                    // group whose id is ColumnName.
                    builder.AppendFormat("  document.getElementById(\"{0}\" + groupIndex).innerHTML = $(this).find(\"headerData[id = '{1}']\").attr('value');", item.FieldName, item.ColumnName).AppendLine();
                }
                foreach (var item in groupMappings.Where(t => t.IsImage))
                {
                    builder.AppendFormat("  document.getElementById(\"{0}\" + groupIndex).firstChild.src = $(this).find(\"headerData[id = '{1}']\").attr('value');", item.FieldName, item.ColumnName).AppendLine();
                }
            }

            builder.AppendLine(" $(this).find(\"groupRows\").children().each(function(index) {");

            // Each row's HTML is appended first, then its fields are filled. The ids are FieldName
            // + groupIndex + '_' + index, so "points" in group 1, row 3 becomes "points1_3".
            // Values come from the data element with id ColumnName inside that row.
            builder.AppendLine("  getRowTemplate(groupIndex, index);");

            foreach (var item in rowMappings.Where(t => !t.IsImage))
            {
                builder.AppendFormat("  document.getElementById(\"{0}\" + groupIndex + '_' + index).innerHTML = $(this).find(\"data[id = '{1}']\").attr('value');", item.FieldName, item.ColumnName).AppendLine();
            }
            foreach (var item in rowMappings.Where(t => t.IsImage))
            {
                builder.AppendFormat("  document.getElementById(\"{0}\" + groupIndex + '_' + index).firstChild.src = $(this).find(\"data[id = '{1}']\").attr('value');", item.FieldName, item.ColumnName).AppendLine();
            }

            builder.AppendLine(" });");
            builder.AppendLine(" });");
            builder.AppendLine(" console.log('Update finished');");

            builder.Append("}");

            return builder.ToString();
        }
        /// <summary>
        /// Emits getRowTemplate, which appends one row of HTML to the rows container. The even/odd
        /// split is used only when alterContent is non-null and non-empty: even indexes get content
        /// and odd indexes get alterContent.
        /// </summary>
        private string GetRowTemplateFunction(string rowsContainerId, List<TemplateItem> content, List<TemplateItem> alterContent = null)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("function getRowTemplate(groupIndex, index) {");

            // Add content
            if (alterContent?.Count > 0)
            {
                // The HTML from GetContentHtml is inserted verbatim between single quotes of a
                // JavaScript string literal.
                builder.AppendLine("if (index % 2 == 0) {")
                    .AppendFormat("$('#{0}').append('{1}');", rowsContainerId, htmlContent.GetContentHtml(content, true, true, false)).AppendLine()
                    .AppendLine("} else {")
                    .AppendFormat("$('#{0}').append('{1}');", rowsContainerId, htmlContent.GetContentHtml(alterContent, true, true, false)).AppendLine()
                    .AppendLine("}");
            }
            else
            {
                // With no usable alternate content, every row gets the same HTML.
                builder.AppendFormat("$('#{0}').append('{1}');", rowsContainerId, htmlContent.GetContentHtml(content, true, true, false)).AppendLine();
            }

            builder.AppendLine("}");

            return builder.ToString();
        }
        /// <summary>
        /// Emits getGroupTemplate, which appends the group template HTML to the same rows container
        /// as the rows. The generated function body does not use its groupIndex argument.
        /// </summary>
        private string GetGroupTemplateFunction(string rowsContainerId, List<TemplateItem> content)
        {
            // GetContentHtml receives false as its second argument here, whereas the row HTML
            // receives true.
            StringBuilder builder = new StringBuilder()
                .AppendLine("function getGroupTemplate(groupIndex) {")
                .AppendFormat("$('#{0}').append('{1}');", rowsContainerId, htmlContent.GetContentHtml(content, false, true, false)).AppendLine()
                .AppendLine("}");

            return builder.ToString();
        }
    }
}
