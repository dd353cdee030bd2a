/*
 * Builds a CSS rule and a wrapper div for a box that is absolutely positioned and starts fully
 * transparent, placed by a Template's margins, unit type and alignment. GetContainerCss and
 * GetContainerHtml are linked only by the shared "container" class name, so the rule applies to
 * whatever markup the wrapper encloses.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using System.Text;

namespace PelnoVex.Shared.Html5
{
    public class HtmlContainer
    {
        public string GetContainerCss(Template container)
        {
            // A null margin becomes an empty string, and its declaration is then skipped.
            // Non-pixel values use vmax for left and right but vmin for top and bottom.
            var left = container.LeftMargin != null
                ? $"{container.LeftMargin}" + (container.UnitTypeId == (int)Enums.UnitType.Pixel ? "px" : "vmax")
                : string.Empty;
            var right = container.RightMargin != null
                ? $"{container.RightMargin}" + (container.UnitTypeId == (int)Enums.UnitType.Pixel ? "px" : "vmax")
                : string.Empty;
            // Unlike the other margins, AlignMargin has no null check, so it is written whenever
            // the alignment is Top or Bottom.
            var top = $"{container.AlignMargin}" + (container.UnitTypeId == (int)Enums.UnitType.Pixel ? "px" : "vmin");
            var bottom = container.OtherMargin != null
                ? $"{container.OtherMargin}" + (container.UnitTypeId == (int)Enums.UnitType.Pixel ? "px" : "vmin")
                : string.Empty;

            var css = new StringBuilder();

            css.Append(".container { ");
            css.Append("position: absolute; ");
            css.Append("opacity: 0; ");

            // margin left
            if (!string.IsNullOrEmpty(left))
            {
                css.Append("left: ").Append(left).Append("; ");
            }

            // margin right
            if (!string.IsNullOrEmpty(right))
            {
                css.Append("right: ").Append(right).Append("; ");
            }

            // top
            if (container.AlignTypeId == (int) Enums.AlignType.Top)
            {
                css.Append("top: ").Append(top).Append("; ");
                if (!string.IsNullOrEmpty(bottom))
                {
                    css.Append("bottom: ").Append(bottom).Append("; ");
                }
            }

            // bottom
            if (container.AlignTypeId == (int)Enums.AlignType.Bottom)
            {
                // Bottom alignment swaps the roles of the margins. With Pixel units, AlignMargin
                // 20 and OtherMargin 5, this writes "bottom: 20px; top: 5px; ". Any other
                // AlignTypeId writes neither top nor bottom.
                css.Append("bottom: ").Append(top).Append("; ");
                if (!string.IsNullOrEmpty(bottom))
                {
                    css.Append("top: ").Append(bottom).Append("; ");
                }
            }

            css.Append("}");

            return css.ToString();
        }

        public string GetContainerHtml(string content)
        {
            var html = new StringBuilder();

            // The content is inserted as given, so it must already be markup.
            html.Append("<div class=\"container\">").Append(content).Append("</div>");

            return html.ToString();
        }
    }
}
