/*
 * Turns a flat list of TemplateItem rows into CSS rules and nested div markup. The rows form a
 * tree through ParentId, with exactly one root whose ParentId is null; Single throws if there is
 * no root or more than one. Both the CSS and the HTML walk the tree depth first from that root,
 * and both use the class name "content-{ScriptId}" so each rule matches its element. Rows flagged
 * IsDeleted are skipped together with their whole subtree, because their children are never
 * visited. The isPreview flag decides whether image paths are local relative paths or absolute
 * server paths.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelnoVex.Shared.Html5
{
    public class HtmlContent
    {
        /// <summary>
        /// Maps an animation id to the extra layout declarations it needs. Any unlisted animation
        /// adds nothing.
        /// </summary>
        private string GetCssForAnimation(TemplateItemAnimation animation)
        {
            switch ((TemplateAnimationType)animation.AnimationId)
            {
                case TemplateAnimationType.TypeWriter:
                case TemplateAnimationType.OutSide:
                    return "overflow: hidden; white-space: nowrap; ";
                case TemplateAnimationType.SkewInvert:
                case TemplateAnimationType.SkewMarquee:
                    return "overflow: hidden; white-space: nowrap; position: relative; ";
                case TemplateAnimationType.Flicker:
                    return "overflow: hidden; position: absolute; left: 0; right: 0; bottom: 0; top: 0; ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Writes one rule for the root and then the rules for its descendants. The root is used
        /// even if it is flagged deleted. Unlike child rules, the root rule applies no flex weight
        /// and no BackgroundImage preset handling.
        /// </summary>
        public string GetContentCss(List<TemplateItem> content, bool isPreview = false)
        {
            var contentRoot = content.Single(t => t.ParentId == null);
            var css = new StringBuilder();

            // class
            css.Append(".content-").Append(contentRoot.ScriptId).Append(" { ");

            // styles
            if (contentRoot.ItemStyles?.Count > 0)
            {
                // Styles are written as name and value pairs. The animation and direction
                // declarations come after them, so under CSS cascade rules they override a style
                // that sets the same property, such as overflow or display.
                foreach (var style in contentRoot.ItemStyles.Where(t => t.IsDeleted == false))
                {
                    css.Append(style.PropertyName).Append(": ").Append(style.PropertyValue).Append("; ");
                }
            }

            // animation
            if (contentRoot.ItemAnimations?.Count > 0)
            {
                foreach (var animation in contentRoot.ItemAnimations.Where(t => t.IsDeleted == false))
                {
                    css.Append(GetCssForAnimation(animation));
                }
            }

            // direction
            if (contentRoot.DirectionId.HasValue)
            {
                // When DirectionId is set, the Direction navigation property must be loaded, or
                // this line throws.
                css.Append("display: flex; ");
                css.Append("flex-direction: ").Append(contentRoot.Direction.HtmlValue).Append("; ");
            }

            // Each rule ends on its own line, and the child rules follow it.
            css.AppendLine("}");

            // children
            css.Append(GetChildCss(content, contentRoot, isPreview));

            return css.ToString();
        }

        /// <summary>
        /// Recurses once per non-deleted child, so each rule is followed by the rules of its
        /// descendants. The order here does not matter for the CSS, so children are not sorted,
        /// unlike in GetChildHtml.
        /// </summary>
        private string GetChildCss(List<TemplateItem> content, TemplateItem root, bool isPreview)
        {
            var children = content.Where(t => t.ParentId == root.ID && t.IsDeleted == false).ToList();

            if (children == null || children.Count == 0)
            {
                return string.Empty;
            }

            var css = new StringBuilder();

            foreach (var item in children)
            {
                css.Append(".content-").Append(item.ScriptId).Append(" { ");

                if (item.DirectionId.HasValue)
                {
                    css.Append("display: flex; ");
                    css.Append("flex-direction: ").Append(item.Direction.HtmlValue).Append("; ");
                }

                if (item.TemplateWeight.HasValue)
                {
                    // A weight of 2 produces "flex: 2; ", which sets the item's share of space in
                    // its parent's flex layout.
                    css.Append("flex: ").Append(item.TemplateWeight).Append("; ");
                }

                if (item.ItemStyles?.Count > 0)
                {
                    foreach (var style in item.ItemStyles.Where(t => t.IsDeleted == false))
                    {
                        if (style.IsPreset && style.Preset == "BackgroundImage")
                        {
                            // For the BackgroundImage preset, the stored value is resolved to a
                            // path and wrapped as url('...'). All other styles are copied as
                            // stored.
                            var path = FileHelper.GetImagePath(style.PropertyValue, isPreview ? PathType.LocalRelative : PathType.ServerAbsolute);
                            css.Append(style.PropertyName).Append(": ").Append("url('" + path + "')").Append("; ");
                        }
                        else
                        {
                            css.Append(style.PropertyName).Append(": ").Append(style.PropertyValue).Append("; ");
                        }
                    }
                }

                if (item.ItemAnimations?.Count > 0)
                {
                    foreach (var animation in item.ItemAnimations.Where(t => t.IsDeleted == false))
                    {
                        css.Append(GetCssForAnimation(animation));
                    }
                }

                css.AppendLine("}");

                css.Append(GetChildCss(content, item, isPreview));
            }

            return css.ToString();
        }

        public string GetContentHtml(List<TemplateItem> content, bool useIndex = false, bool useGroupIndex = false,
                        bool isPreview = false)
        {
            var root = content.Single(t => t.ParentId == null);

            var html = new StringBuilder()
                .Append("<div class=\"content-").Append(root.ScriptId).Append("\"");

            if (useIndex & useGroupIndex)
            {
                // These fragments close and reopen a single-quoted string literal. They only make
                // sense when the markup is embedded in such a literal in script that defines
                // groupIndex and index. For example, with ScriptId 7 and both flags set,
                // groupIndex 1 and index 3 produce the id "content-71_3".
                html.Append(" id=\"content-").Append(root.ScriptId).Append("' + groupIndex + '_' + index + '\"");
            }
            else if (useIndex)
            {
                html.Append(" id=\"content-").Append(root.ScriptId).Append("' + index + '\"");
            }
            else if (useGroupIndex)
            {
                html.Append(" id=\"content-").Append(root.ScriptId).Append("' + groupIndex + '\"");
            }
            else
            {
                html.Append(" id=\"content-").Append(root.ScriptId).Append("\"");
            }

            html.Append(">");
            html.Append(GetChildHtml(content, root, " ", useIndex, useGroupIndex, isPreview));
            html.Append("</div>");

            return html.ToString();
        }

        private string GetChildHtml(List<TemplateItem> content, TemplateItem root,
                                        string indent, bool useIndex, bool useGroupIndex,
                                        bool isPreview)
        {
            // Children are taken in their Order value. If no non-deleted children remain, the
            // item's own TemplateText becomes its content, so the text of an item that has
            // children is ignored.
            var children = content.Where(t => t.ParentId == root.ID && t.IsDeleted == false).OrderBy(t => t.Order).ToList();

            if (children == null || children.Count == 0)
            {
                return string.IsNullOrEmpty(root.TemplateText) ? string.Empty : root.TemplateText;
            }

            if (root.Direction?.IsReverse ?? false)
            {
                // A reverse direction flips the order of the markup, so Order values 1, 2, 3 are
                // written as 3, 2, 1.
                children.Reverse();
            }

            var html = new StringBuilder();
            // No newlines are written, so indentation is only inline spaces. Each level adds two
            // spaces: one here and one in the recursive call below.
            indent += " ";

            foreach (var item in children)
            {
                html.Append(indent).Append("<div class=\"content-").Append(item.ScriptId).Append("\"");
                // An id is written only for items that have a FieldName, using the same
                // placeholder scheme as the root.
                if (!string.IsNullOrEmpty(item.FieldName))
                {
                    if (useIndex & useGroupIndex)
                    {
                        html.Append(" id=\"").Append(item.FieldName).Append("' + groupIndex + '_' + index + '\"");
                    }
                    else if (useIndex)
                    {
                        html.Append(" id=\"").Append(item.FieldName).Append("' + index + '\"");
                    }
                    else if (useGroupIndex)
                    {
                        html.Append(" id=\"").Append(item.FieldName).Append("' + groupIndex + '\"");
                    }
                    else
                    {
                        html.Append(" id=\"").Append(item.FieldName).Append("\"");
                    }

                }
                html.Append(">");

                // An IsSingle item with text writes that text as is, and an IsImage item with text
                // writes an img tag. In both cases any children are skipped. Every other item
                // recurses, which yields either its children or its own text.
                if (!string.IsNullOrEmpty(item.TemplateText) && item.IsSingle)
                {
                    html.Append(item.TemplateText);
                }
                else if (!string.IsNullOrEmpty(item.TemplateText) && item.IsImage)
                {
                    var path = FileHelper.GetImagePath(item.TemplateText, isPreview ? PathType.LocalRelative : PathType.ServerAbsolute);
                    html.Append("<img src=\"").Append(path).Append("\" width=\"100%\" style=\"display:block\" />");
                }
                else
                {
                    html.Append(GetChildHtml(content, item, indent + " ", useIndex, useGroupIndex, isPreview));
                }

                html.Append(indent).Append("</div>");
            }

            return html.ToString();
        }
    }
}
