/*
 * Builds a complete HTML page as one string from a template and its items. A style block holds the
 * page, container and content CSS, then jQuery is loaded, then an inline script defines the global
 * variables, play(), stop(), update(data) and the per-animation helper functions. Finally the body
 * holds the container markup wrapped around the content markup. The JavaScript for each animation
 * comes from the shared JsAnimation field, and the container and content CSS and markup come from
 * the HtmlContainer and HtmlContent fields. isPreview switches script and font paths from
 * server-absolute to local-relative and adds a preview background.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelnoVex.Shared.Html5
{
    public class HtmlDocument
    {
        protected readonly EditorRepository editorRepository = new EditorRepository();

        /// <summary>
        /// Generators for the container and content CSS and markup. GetDocument calls each of their
        /// methods once per page it builds.
        /// </summary>
        protected readonly HtmlContainer htmlContainer = new HtmlContainer();
        protected readonly HtmlContent htmlContent = new HtmlContent();
        protected readonly JsAnimation jsAnimation = new JsAnimation();

        /// <summary>
        /// The order of the sections matters. jQuery is referenced before the inline script that
        /// uses $, and the global variables are emitted ahead of the functions that read them.
        /// Without isTest the page never starts by itself, so play, stop and update are left for
        /// the host page to call.
        /// </summary>
        public string GetDocument(Template container, List<TemplateItem> content, bool isTest = false, bool isPreview = false)
        {
            StringBuilder docBuilder = new StringBuilder();
            docBuilder.AppendLine("<!DOCTYPE html>");
            docBuilder.AppendLine("<html>");
            docBuilder.AppendLine("<head>");
            docBuilder.AppendLine("<style>");
            docBuilder.AppendLine(GetHtmlCss(container, isPreview));
            docBuilder.AppendLine(htmlContainer.GetContainerCss(container));
            docBuilder.AppendLine(htmlContent.GetContentCss(content, isPreview));
            docBuilder.AppendLine("</style>");
            // This must come before the inline script, because every generated function calls
            // $(...).
            docBuilder.Append("<script src=\"")
                    .Append(FileHelper.GetScriptPath("jquery.min.js", isPreview ? PathType.LocalRelative : PathType.ServerAbsolute))
                    .AppendLine("\"></script>");
            docBuilder.AppendLine("<script type=\"text/javascript\">");
            docBuilder.AppendLine(GetGlobalVariables(content, isTest));
            docBuilder.AppendLine(GetPlayFunction(content));
            docBuilder.AppendLine(GetStopFunction(content));
            docBuilder.AppendLine(GetUpdateFunction(content));
            docBuilder.AppendLine(GetOtherFunctions(content));
            if (isTest)
            {
                if (container.Duration > 0)
                {
                    // setTimeout takes milliseconds, so Duration is used as milliseconds. For
                    // example, Duration 5000 emits "setTimeout(stop, 5000)", which stops the page
                    // five seconds after it starts playing.
                    docBuilder.Append("  $(document).ready(function() { play(); setTimeout(stop, ")
                            .Append(container.Duration).AppendLine("); });");
                }
                else
                {
                    docBuilder.AppendLine("  $(document).ready(function() { play(); });");
                }
            }
            docBuilder.AppendLine("</script>");
            docBuilder.AppendLine("</head>");
            docBuilder.AppendLine("<body>");
            // The content markup is generated first and passed in as an argument, so the container
            // markup wraps it.
            docBuilder.AppendLine(htmlContainer.GetContainerHtml(htmlContent.GetContentHtml(content, false, false, isPreview)));
            docBuilder.AppendLine("</body>");
            docBuilder.AppendLine("</html>");
            return docBuilder.ToString();
        }

        protected static string GetHtmlCss(Template template, bool isPreview = false)
        {
            StringBuilder cssBuilder = new StringBuilder();
            // The null-conditional means a template without a Font, or a Font without a file,
            // skips the @font-face rule.
            if (!string.IsNullOrEmpty(template.Font?.FilePath))
            {
                var path = FileHelper.GetFontPath(template, isPreview ? PathType.LocalRelative : PathType.ServerAbsolute);

                cssBuilder.Append("@font-face { font-family: '")
                        .Append(template.Font.Name)
                        .Append("'; src: url('")
                        .Append(path)
                        .AppendLine("'); }");
            }
            cssBuilder.Append("html { background-color: transparent; box-sizing: border-box; overflow: hidden; ");
            if (isPreview)
            {
                cssBuilder.Append("background-image: url('")
                        .Append(FileHelper.GetPreviewBackground())
                        .Append("'); ");
            }
            // This uses the same test as the @font-face rule, so font-family names the face
            // declared above. A Font without a file uses its HtmlValue instead, and a null Font
            // adds no font-family at all.
            if (!string.IsNullOrEmpty(template.Font?.FilePath))
            {
                cssBuilder.Append("font-family: ")
                        .Append(template.Font.Name)
                        .Append("; ");
            }
            else if (template.Font != null)
            {
                cssBuilder.Append("font-family: ")
                        .Append(template.Font.HtmlValue)
                        .Append("; ");
            }
            // Pixel units give "px" and any other unit gives "vmin". For example, FontSize 12
            // gives "font-size: 12px;" for Pixel and "font-size: 12vmin;" otherwise.
            cssBuilder.Append("font-size: ")
                    .Append(template.FontSize)
                    .Append(template.UnitTypeId == (int)Enums.UnitType.Pixel ? "px" : "vmin")
                    .AppendLine("; }");
            cssBuilder.Append("*, *:before, *:after { box-sizing: inherit; }");
            return cssBuilder.ToString();
        }

        /// <summary>
        /// Emits the global variables of every animation on every item, with no phase or IsDeleted
        /// filter, unlike play and stop. Each call's output goes on its own line.
        /// </summary>
        protected string GetGlobalVariables(List<TemplateItem> content, bool isTest = false)
        {
            var result = new StringBuilder();
            foreach (TemplateItem item in content)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (TemplateItemAnimation itemAnimation in item.ItemAnimations)
                    {
                        result.AppendLine(jsAnimation.GetGlobalVariables(itemAnimation, isTest));
                    }
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// The generated play() first makes .container visible. It then makes two passes over the
        /// non-deleted Play-phase animations, so all setup code comes before all animation code in
        /// the emitted function. With no content, play() only shows the container and logs.
        /// </summary>
        protected string GetPlayFunction(List<TemplateItem> content)
        {
            StringBuilder builder = new StringBuilder()
                    .AppendLine("function play() {")
                    .AppendLine(" $('.container').css('opacity', 1); ");
            foreach (TemplateItem item in content)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (TemplateItemAnimation itemAnimation in item.ItemAnimations.Where(t => t.PhaseId == (int)PhaseType.Play && !t.IsDeleted))
                    {
                        builder.AppendLine(jsAnimation.GetAnimationSetup(itemAnimation, false));
                    }
                }
            }
            foreach (TemplateItem item in content)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (TemplateItemAnimation itemAnimation in item.ItemAnimations.Where(t => t.PhaseId == (int)PhaseType.Play && !t.IsDeleted))
                    {
                        builder.AppendLine(jsAnimation.GetAnimation(itemAnimation));
                    }
                }
            }
            builder.AppendLine(" console.log('Play finished');");
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Emits stop(), which works like play() for Stop-phase animations and then hides
        /// .container. The duration variable tracks the largest Duration plus Delay, with null
        /// counted as 0.
        /// </summary>
        protected string GetStopFunction(List<TemplateItem> content)
        {
            int duration = 0;
            StringBuilder builder = new StringBuilder().AppendLine("function stop() {");
            foreach (TemplateItem item in content)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (TemplateItemAnimation itemAnimation in item.ItemAnimations.Where(t => t.PhaseId == (int)PhaseType.Stop && !t.IsDeleted))
                    {
                        builder.AppendLine(jsAnimation.GetAnimationSetup(itemAnimation, false));
                        // Worked example: one animation with Duration 500 and Delay 200 (total
                        // 700) and another with Duration 1000 and no Delay give 1000. The
                        // container then hides 1000 ms after stop() is called.
                        if ((itemAnimation.Duration ?? 0) + (itemAnimation.Delay ?? 0) > duration)
                        {
                            duration = (itemAnimation.Duration ?? 0) + (itemAnimation.Delay ?? 0);
                        }
                    }
                }
            }
            foreach (TemplateItem item in content)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (TemplateItemAnimation itemAnimation in item.ItemAnimations.Where(t => t.PhaseId == (int)PhaseType.Stop && !t.IsDeleted))
                    {
                        builder.AppendLine(jsAnimation.GetAnimation(itemAnimation));
                    }
                }
            }
            if (duration > 0)
            {
                builder.Append(" setTimeout(function() { $('.container').css('opacity', 0); }, ").Append(duration).AppendLine(");");
            }
            else
            {
                // If there are no Stop animations, or every total is 0, the container is hidden at
                // once.
                builder.AppendLine(" $('.container').css('opacity', 0);");
            }
            builder.AppendLine(" console.log('Stop finished');");
            builder.Append("}");
            return builder.ToString();
        }
        /// <summary>
        /// Emits update(data), which parses data as XML and reads the "value" attribute of the data
        /// element inside each componentData whose id matches an item's FieldName. Items with an
        /// empty FieldName and deleted items are skipped. An item with several of the flags
        /// IsSingle, IsImage and IsCollection gets one block for each flag.
        /// </summary>
        private string GetUpdateFunction(List<TemplateItem> content)
        {
            var result = new System.Text.StringBuilder();
            result.AppendLine("function update(data) {");
            result.AppendLine(" var xmlDocument = $.parseXML(data);");
            foreach (TemplateItem item in content.Where(t => !string.IsNullOrEmpty(t.FieldName) && t.IsSingle && !t.IsDeleted))
            {
                result.AppendFormat(" document.getElementById(\"{0}\").innerHTML = $(xmlDocument).find(\"componentData[id = '{0}'] data\").attr('value');", item.FieldName).AppendLine();
            }
            foreach (TemplateItem item in content.Where(t => !string.IsNullOrEmpty(t.FieldName) && t.IsImage && !t.IsDeleted))
            {
                // Image items change the src of the first child of the element with that id,
                // rather than the element's own content.
                result.AppendFormat(" document.getElementById(\"{0}\").firstChild.src = $(xmlDocument).find(\"componentData[id = '{0}'] data\").attr('value');", item.FieldName).AppendLine();
            }
            foreach (TemplateItem item in content.Where(t => !string.IsNullOrEmpty(t.FieldName) && t.IsCollection && !t.IsDeleted))
            {
                // FieldNameLower names the JavaScript variables, while FieldName is both the
                // element id and the XML id. The first update fills {lower}Lines, and later
                // updates fill {lower}LinesTemp while Lines is non-empty. For example, the value
                // "a;b;c" splits into ['a','b','c'].
                result.AppendFormat(" if ({0}Lines.length == 0)", item.FieldNameLower).AppendLine(" {")
                        .AppendFormat("  {0}Lines = $(xmlDocument).find(\"componentData[id = '{1}'] data\").attr('value').split(';');", item.FieldNameLower, item.FieldName).AppendLine()
                        .AppendLine(" } else {")
                        .AppendFormat("  {0}LinesTemp = $(xmlDocument).find(\"componentData[id = '{1}'] data\").attr('value').split(';');", item.FieldNameLower, item.FieldName).AppendLine()
                        .AppendLine(" }");
            }
            // These four settings are read from componentData elements with fixed ids. They are
            // assigned without var, so they set script-level names rather than locals.
            result.AppendLine("refreshInterval = parseInt($(xmlDocument).find(\"componentData[id = 'refreshInterval'] data\").attr('value'));");
            result.AppendLine("difference = parseInt($(xmlDocument).find(\"componentData[id = 'difference'] data\").attr('value'));");
            result.AppendLine("separator = $(xmlDocument).find(\"componentData[id = 'separator'] data\").attr('value');");
            result.AppendLine("maxPause = parseInt($(xmlDocument).find(\"componentData[id = 'maxPause'] data\").attr('value'));");
            result.AppendLine(" console.log('Update finished');");
            result.Append("}");
            return result.ToString();
        }
        /// <summary>
        /// Like GetGlobalVariables, this appends the helper functions of every animation on every
        /// item, with no phase or IsDeleted filter.
        /// </summary>
        protected string GetOtherFunctions(List<TemplateItem> content)
        {
            var result = new StringBuilder();
            foreach (TemplateItem item in content)
            {
                if (item.ItemAnimations.Count > 0)
                {
                    foreach (TemplateItemAnimation itemAnimation in item.ItemAnimations)
                    {
                        result.AppendLine(jsAnimation.GetOtherFunctions(itemAnimation));
                    }
                }
            }
            return result.ToString();
        }
    }
}
