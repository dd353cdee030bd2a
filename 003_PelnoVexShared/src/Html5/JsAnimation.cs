/*
 * Generates jQuery JavaScript as strings for one template item's animation. Four public methods
 * each switch on AnimationId cast to AnimationType and return page-level variables, setup code,
 * the animation body, or helper functions; a type a method does not handle gives an empty string.
 * The pieces depend on one another. Setup declares the content variables that the fade, grow and
 * shrink bodies use. For crawl and roll, the global arrays and addNewElement must be defined
 * before the body, which calls addNewElement for each line. Generated names come from ScriptId and
 * FieldNameLower, so these must form valid JavaScript identifiers.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using System;
using System.Linq;
using System.Text;
using System.Web;

namespace PelnoVex.Shared.Html5
{
    public class JsAnimation
    {
        /// <summary>
        /// Only crawl and roll get page-level state. With isTest, the line array is pre-filled from
        /// the item's TemplateText instead of starting empty.
        /// </summary>
        public string GetGlobalVariables(TemplateItemAnimation animation, bool isTest = false)
        {
            switch ((AnimationType)animation.AnimationId)
            {
                case AnimationType.HorizontalCrawl:
                case AnimationType.VerticalCrawl:
                    return GetCrawlGlobalVariables(animation, isTest);
                case AnimationType.Roll:
                    return GetRollGlobalVariables(animation, isTest);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// useIndexes affects only the fade setup, which then selects its element by an id built at
        /// run time.
        /// </summary>
        public string GetAnimationSetup(TemplateItemAnimation animation, bool useIndexes = false)
        {
            switch ((AnimationType)animation.AnimationId)
            {
                case AnimationType.FadeIn:
                case AnimationType.FadeOut:
                    return GetFadeSetup(animation, useIndexes);
                case AnimationType.HorizontalGrow:
                    return GetHorizontalGrowSetup(animation);
                case AnimationType.HorizontalShrink:
                    return GetHorizontalShrinkSetup(animation);
                case AnimationType.VerticalGrow:
                    return GetVerticalGrowSetup(animation);
                case AnimationType.VerticalShrink:
                    return GetVerticalShrinkSetup(animation);
                case AnimationType.HorizontalCrawl:
                case AnimationType.VerticalCrawl:
                    return GetCrawlSetup(animation);
                case AnimationType.Roll:
                    return GetRollSetup(animation);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// rowDelay is used only by fade; every other type ignores it.
        /// </summary>
        public string GetAnimation(TemplateItemAnimation animation, int? rowDelay = null)
        {
            switch ((AnimationType)animation.AnimationId)
            {
                case AnimationType.FadeIn:
                    return GetFadeIn(animation, rowDelay);
                case AnimationType.FadeOut:
                    return GetFadeOut(animation, rowDelay);
                case AnimationType.HorizontalGrow:
                    return GetHorizontalGrow(animation);
                case AnimationType.HorizontalShrink:
                    return GetHorizontalShrink(animation);
                case AnimationType.VerticalGrow:
                    return GetVerticalGrow(animation);
                case AnimationType.VerticalShrink:
                    return GetVerticalShrink(animation);
                case AnimationType.HorizontalCrawl:
                    return GetHorizontalCrawl(animation);
                case AnimationType.VerticalCrawl:
                    return GetVerticalCrawl(animation);
                case AnimationType.Roll:
                    return GetRoll(animation);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Crawl and roll bodies call addNewElement, which only this output defines.
        /// </summary>
        public string GetOtherFunctions(TemplateItemAnimation animation)
        {
            switch ((AnimationType)animation.AnimationId)
            {
                case AnimationType.HorizontalCrawl:
                    return GetHorizontalCrawlFunctions(animation);
                case AnimationType.VerticalCrawl:
                    return GetVerticalCrawlFunctions(animation);
                case AnimationType.Roll:
                    return GetRollFunctions(animation);
                default:
                    return string.Empty;
            }
        }

        #region Basic

        //
        // Fade
        //
        private string GetFadeSetup(TemplateItemAnimation animation, bool useIndexes)
        {
            // With ScriptId "3" and no indexes this yields " var content3 = $('.content-3'); ".
            // The fade body refers to content3 by that name, so this setup must come first in the
            // same JavaScript scope.
            var setup = new StringBuilder()
                .AppendFormat(" var {0} = $({1}); ", GetVarName(animation.TemplateItem.ScriptId), GetClassName(animation.TemplateItem, useIndexes));

            return setup.ToString();
        }

        private string GetFadeIn(TemplateItemAnimation animation, int? rowDelay = null)
        {
            // Opacity is forced to 0 before animating, so the fade always starts from invisible
            // even if CSS showed the element.
            var fadeIn = new StringBuilder()
                .AppendFormat(" content{0}.css('opacity', 0); ", animation.TemplateItem.ScriptId).AppendLine();

            // The setTimeout opens whenever Delay or rowDelay is set. Exactly one of the two
            // closing branches below then closes it, which keeps the braces balanced.
            if (animation.Delay != null || rowDelay != null)
            {
                fadeIn.Append(" setTimeout(function () {");
            }

            fadeIn.AppendFormat(" content{0}.animate(", animation.TemplateItem.ScriptId)
                .Append("{ opacity: 1 }")
                .AppendFormat(", {0});", animation.Duration);

            if (rowDelay != null)
            {
                // Staggers rows. With Duration 500, Delay 200 and rowDelay 100 the output ends
                // "content3.animate({ opacity: 1 }, 500); }, 200 + index * 100); ", so row 2
                // starts at 400 ms. Delay falls back to 0 when only rowDelay is set, and "index"
                // must exist in the surrounding JavaScript.
                fadeIn.Append(" }").AppendFormat(", {0} + index * {1}); ", animation.Delay ?? 0, rowDelay ?? 0);
            }
            else if (animation.Delay != null)
            {
                fadeIn.Append(" }").AppendFormat(", {0}); ", animation.Delay ?? 0);
            }

            return fadeIn.ToString();
        }

        private string GetFadeOut(TemplateItemAnimation animation, int? rowDelay = null)
        {
            // Mirrors the fade-in: opacity is set to 1 first and animated to 0, with the same
            // delay wrapping.
            var fadeOut = new StringBuilder()
                .AppendFormat(" content{0}.css('opacity', 1); ", animation.TemplateItem.ScriptId).AppendLine();

            if (animation.Delay != null || rowDelay != null)
            {
                fadeOut.Append(" setTimeout(function () {");
            }

            fadeOut.AppendFormat(" content{0}.animate(", animation.TemplateItem.ScriptId)
                .Append("{ opacity: 0 }")
                .AppendFormat(", {0});", animation.Duration);

            if (rowDelay != null)
            {
                fadeOut.Append(" }").AppendFormat(", {0} + index * {1}); ", animation.Delay ?? 0, rowDelay ?? 0);
            }
            else if (animation.Delay != null)
            {
                fadeOut.Append(" }").AppendFormat(", {0}); ", animation.Delay ?? 0);
            }

            return fadeOut.ToString();
        }

        //
        // Horizontal Grow
        //
        private string GetHorizontalGrowSetup(TemplateItemAnimation animation)
        {
            // Records the element's rendered width and left padding before the grow body zeroes
            // them. The grow animates back to these values, so this setup must run first; the left
            // padding is reused for the right side.
            var setup = new StringBuilder()
                .AppendFormat(" var content{0} = $('.content-{0}'); ", animation.TemplateItem.ScriptId).AppendLine()
                .AppendFormat(" var content{0}Width = content{0}.css('width'); var content{0}Padding = content{0}.css('padding-left'); ", animation.TemplateItem.ScriptId);

            return setup.ToString();
        }

        private string GetHorizontalGrow(TemplateItemAnimation animation)
        {
            // Collapses width and both horizontal paddings to 0 at once, then animates back to the
            // recorded values over Duration milliseconds.
            var hGrow = new StringBuilder()
                .AppendFormat(" content{0}.css('width', 0); content{0}.css('padding-left', 0); content{0}.css('padding-right', 0); ", animation.TemplateItem.ScriptId).AppendLine();

            // A null Delay runs the animation at once, while a Delay of 0 still wraps it in a
            // setTimeout of 0 ms.
            if (animation.Delay != null)
            {
                hGrow.Append(" setTimeout(function () {");
            }

            hGrow.AppendFormat(" content{0}.animate(", animation.TemplateItem.ScriptId)
                .Append("{ ")
                .AppendFormat("width: content{0}Width, 'padding-left': content{0}Padding, 'padding-right': content{0}Padding ", animation.TemplateItem.ScriptId)
                .Append("}")
                .AppendFormat(", {0});", animation.Duration);

            if (animation.Delay != null)
            {
                hGrow.Append(" }").AppendFormat(", {0}); ", animation.Delay);
            }

            return hGrow.ToString();
        }

        //
        // Horizontal Shrink
        //
        private string GetHorizontalShrinkSetup(TemplateItemAnimation animation)
        {
            // Shrink records no sizes because it animates from the current width down to 0.
            var setup = new StringBuilder()
                .AppendFormat(" var content{0} = $('.content-{0}'); ", animation.TemplateItem.ScriptId);

            return setup.ToString();
        }

        private string GetHorizontalShrink(TemplateItemAnimation animation)
        {
            var hShrink = new StringBuilder();

            if (animation.Delay != null)
            {
                hShrink.Append(" setTimeout(function () {");
            }

            hShrink.AppendFormat(" content{0}.animate(", animation.TemplateItem.ScriptId)
                .Append("{ ")
                .AppendFormat("width: 0, 'padding-left': 0, 'padding-right': 0 ", animation.TemplateItem.ScriptId)
                .Append("}")
                .AppendFormat(", {0});", animation.Duration);

            if (animation.Delay != null)
            {
                hShrink.Append(" }").AppendFormat(", {0}); ", animation.Delay);
            }

            return hShrink.ToString();
        }

        //
        // Vertical Grow
        //
        private string GetVerticalGrowSetup(TemplateItemAnimation animation)
        {
            // Works like the horizontal grow setup but for height and top padding; the top padding
            // is reused for the bottom.
            var setup = new StringBuilder()
                .AppendFormat(" var content{0} = $('.content-{0}'); ", animation.TemplateItem.ScriptId).AppendLine()
                .AppendFormat(" var content{0}Height = content{0}.css('height'); var content{0}Padding = content{0}.css('padding-top'); ", animation.TemplateItem.ScriptId);

            return setup.ToString();
        }

        private string GetVerticalGrow(TemplateItemAnimation animation)
        {
            var vGrow = new StringBuilder()
                .AppendFormat(" content{0}.css('height', 0); content{0}.css('padding-top', 0); content{0}.css('padding-bottom', 0); ", animation.TemplateItem.ScriptId).AppendLine();

            if (animation.Delay != null)
            {
                vGrow.Append(" setTimeout(function () {");
            }

            vGrow.AppendFormat(" content{0}.animate(", animation.TemplateItem.ScriptId)
                .Append("{ ")
                .AppendFormat("height: content{0}Height, 'padding-top': content{0}Padding, 'padding-bottom': content{0}Padding ", animation.TemplateItem.ScriptId)
                .Append("}")
                .AppendFormat(", {0});", animation.Duration);

            if (animation.Delay != null)
            {
                vGrow.Append(" }").AppendFormat(", {0}); ", animation.Delay);
            }

            return vGrow.ToString();
        }

        //
        // Vertical Shrink
        //
        private string GetVerticalShrinkSetup(TemplateItemAnimation animation)
        {
            var setup = new StringBuilder()
                .AppendFormat(" var content{0} = $('.content-{0}'); ", animation.TemplateItem.ScriptId);

            return setup.ToString();
        }

        /// <summary>
        /// Animates height and vertical padding from their current values to 0, wrapped in
        /// setTimeout only when Delay is set.
        /// </summary>
        private string GetVerticalShrink(TemplateItemAnimation animation)
        {
            var vShrink = new StringBuilder();

            if (animation.Delay != null)
            {
                vShrink.Append(" setTimeout(function () {");
            }

            vShrink.AppendFormat(" content{0}.animate(", animation.TemplateItem.ScriptId)
                .Append("{ ")
                .AppendFormat("height: 0, 'padding-top': 0, 'padding-bottom': 0 ", animation.TemplateItem.ScriptId)
                .Append("}")
                .AppendFormat(", {0});", animation.Duration);

            if (animation.Delay != null)
            {
                vShrink.Append(" }").AppendFormat(", {0}); ", animation.Delay);
            }

            return vShrink.ToString();
        }

        #endregion

        #region Crawl

        //
        // Crawl
        //
        private string GetCrawlGlobalVariables(TemplateItemAnimation animation, bool isTest = false)
        {
            // Declares the crawl's line array, a LinesTemp buffer that replaces Lines when the
            // cycle wraps, the array of on-screen elements and the shared counters.
            var variables = new StringBuilder();

            if (isTest)
            {
                // Splits the test text on commas and semicolons and JavaScript-encodes each part,
                // so quotes and backslashes stay inside its single-quoted literal; "A,B;C" becomes
                // ['A','B','C'].
                var testText = string.Join("','", animation.TemplateItem.TemplateText.Split(new[] { ',', ';' }).Select(HttpUtility.JavaScriptStringEncode));
                variables.AppendFormat("var {0}Lines = ['{1}'], {0}LinesTemp = [], {0}Elements = [];", animation.TemplateItem.FieldNameLower, testText).AppendLine();
            }
            else
            {
                // Without isTest the arrays start empty, so the crawl body's loop adds no
                // elements.
                variables.AppendFormat("var {0}Lines = [], {0}LinesTemp = [], {0}Elements = [];", animation.TemplateItem.FieldNameLower).AppendLine();
            }

            // These names carry no field prefix, and the generated addNewElement and marquee code
            // read them as page-level globals. refreshInterval is the tick in milliseconds and
            // difference is the gap in pixels between elements. maxPause counts ticks of the
            // vertical crawl's pause, about 2.5 s at 25 ms per tick when one timer runs.
            variables.AppendLine("var indexToAdd = 0, pause = 0, maxPause = 100, refreshInterval = 25, difference = 20, separator = '&#8226;';");

            return variables.ToString();
        }

        private string GetCrawlSetup(TemplateItemAnimation animation)
        {
            // Height is read before empty() and written back after it, so the emptied box keeps
            // its size; its children are absolutely positioned and would not hold it open.
            var setup = new StringBuilder()
                .AppendFormat(" var height{0} = $('.content-{0}').height(); ", animation.TemplateItem.ScriptId).AppendLine()
                .AppendFormat(" $('.content-{0}').empty(); ", animation.TemplateItem.ScriptId).AppendLine()
                .AppendFormat(" $('.content-{0}').height(height{0});", animation.TemplateItem.ScriptId);

            return setup.ToString();
        }

        private string GetHorizontalCrawl(TemplateItemAnimation animation)
        {
            // Queues every line followed by a separator, so Lines ['A','B'] place A, •, B, • from
            // left to right.
            var hCrawl = new StringBuilder()
                .Append(" for (i = 0; i < ").Append(animation.TemplateItem.FieldNameLower).AppendLine("Lines.length; i++) {")
                .AppendFormat("  addNewElement({0}Lines[i]);", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine("  addNewElement(separator);")
                .AppendLine(" }");

            return hCrawl.ToString();
        }

        /// <summary>
        /// The first element starts just past the right edge, at the container width plus
        /// difference; each later one starts at the previous element's left plus its width plus
        /// difference. Each element runs its own interval, moving 2 px per 25 ms tick (80 px per
        /// second) until it is fully out on the left. It then stops its timer, leaves the DOM and
        /// is shifted off Elements, which holds the oldest element first because all elements move
        /// at the same speed.
        /// </summary>
        private string GetHorizontalCrawlFunctions(TemplateItemAnimation animation)
        {
            // Only a text element's removal queues the next line and a separator, so each pair
            // that leaves is replaced by one new pair. For Lines ['A','B']: when A leaves, A and •
            // are added and indexToAdd becomes 1; when B leaves, B and • are added and indexToAdd
            // wraps to 0, copying a non-empty LinesTemp into Lines. The text is concatenated into
            // the div's markup, so it is parsed as HTML, which is how the separator entity renders
            // as a bullet.
            var hCrawl = new StringBuilder()
                .AppendLine("function addNewElement(text) {")
                .AppendFormat("  var latestLeft = 0, latestWidth = 0, leftPosition = $('.content-{0}').width() + difference;", animation.TemplateItem.ScriptId).AppendLine()
                .Append("  if (").Append(animation.TemplateItem.FieldNameLower).AppendLine("Elements.length > 0) {")
                .AppendFormat("    latestLeft = parseInt({0}Elements[{0}Elements.length - 1].css('left'));", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendFormat("    latestWidth = parseInt({0}Elements[{0}Elements.length - 1].css('width'));", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine("    leftPosition = latestLeft + latestWidth + difference;")
                .AppendLine("  }")
                .AppendLine("  var newElement = $('<div style=\"position: absolute; left: ' + leftPosition + 'px;\">' + text + '</div>');")
                .AppendFormat("  {0}Elements.push(newElement);", animation.TemplateItem.FieldNameLower)
                .AppendFormat("  $('.content-{0}').append(newElement);", animation.TemplateItem.ScriptId).AppendLine()
                .AppendLine("  newElement.marquee = function () {")
                .AppendLine("    var left = parseInt(newElement.css('left'));")
                .AppendLine("    var widthLimit = parseInt(newElement.css('width')) * -1;")
                .AppendLine("    if (left > widthLimit) {")
                .AppendLine("      newElement.css('left', left - 2);")
                .AppendLine("    } else {")
                .AppendLine("      clearInterval(newElement.data('interval'));")
                .AppendLine("      newElement.remove();")
                .AppendFormat("      {0}Elements.shift();", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine("      if (text == separator) return;")
                .AppendFormat("      addNewElement({0}Lines[indexToAdd]);", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine("      addNewElement(separator);")
                .Append("      if (indexToAdd < ").Append(animation.TemplateItem.FieldNameLower).AppendLine("Lines.length - 1) {")
                .AppendLine("        indexToAdd++;")
                .AppendLine("      } else {")
                .AppendFormat("        if ({0}LinesTemp.length > 0) ", animation.TemplateItem.FieldNameLower).AppendLine("{")
                .AppendFormat("          {0}Lines = {0}LinesTemp.slice();", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine("        }")
                .AppendLine("        indexToAdd = 0;")
                .AppendLine("      }")
                .AppendLine("    }")
                .AppendLine("  };")
                .AppendLine("  newElement.data('interval', setInterval(newElement.marquee, refreshInterval));")
                .AppendLine("}");

            return hCrawl.ToString();
        }

        private string GetVerticalCrawl(TemplateItemAnimation animation)
        {
            // The zero-width space is an invisible first row. When it scrolls away, its removal
            // appends Lines[indexToAdd] like any other element.
            var vCrawl = new StringBuilder()
                .AppendLine(" addNewElement('&#8203;');")
                .Append(" for (i = 0; i < ").Append(animation.TemplateItem.FieldNameLower).AppendLine("Lines.length; i++) {")
                .AppendFormat("  addNewElement({0}Lines[i]);", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine(" }");

            return vCrawl.ToString();
        }

        /// <summary>
        /// Stacks elements downward: the first at top 10 px, each next one at the previous top plus
        /// its height plus difference; the variables named left and width hold top and height here.
        /// Each element rises 1 px per tick and is removed once its middle (top minus half its
        /// height) reaches difference below minus half the container height. With a 100 px
        /// container and a 30 px element the limit is -70, reached at top -55. Removal appends the
        /// next line, advances or wraps indexToAdd, and 10 ms later sets pause to maxPause.
        /// </summary>
        private string GetVerticalCrawlFunctions(TemplateItemAnimation animation)
        {
            // pause is a single global counter, and every element's interval decrements it while
            // all of them stand still. With three elements on screen, a maxPause of 100 therefore
            // ends after about 34 ticks, roughly 850 ms.
            var vCrawl = new StringBuilder()
                .AppendLine("function addNewElement(text) {")
                .AppendLine("  var latestLeft = 0, latestWidth = 0, leftPosition = 10;")
                .Append("  if (").Append(animation.TemplateItem.FieldNameLower).AppendLine("Elements.length > 0) {")
                .AppendFormat("    latestLeft = parseFloat({0}Elements[{0}Elements.length - 1].css('top'));", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendFormat("    latestWidth = parseFloat({0}Elements[{0}Elements.length - 1].css('height'));", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine("    leftPosition = latestLeft + latestWidth + difference;")
                .AppendLine("  }")
                .AppendLine("  var newElement = $('<div style=\"position: absolute; top: ' + leftPosition + 'px;\">' + text + '</div>');")
                .AppendFormat("  {0}Elements.push(newElement);", animation.TemplateItem.FieldNameLower)
                .AppendFormat("  $('.content-{0}').append(newElement);", animation.TemplateItem.ScriptId).AppendLine()
                .AppendLine("  newElement.marquee = function () {")
                .AppendLine("    var top = parseFloat(newElement.css('top'));")
                .AppendLine("    var height = parseFloat(newElement.css('height'));")
                .AppendLine("    var middle = top - height / 2;")
                .AppendFormat("    var heightLimit = parseFloat($('.content-{0}').css('height')) / -2;", animation.TemplateItem.ScriptId).AppendLine()
                .AppendLine("    if (pause > 0) {")
                .AppendLine("      pause--;")
                .AppendLine("    } else if (middle > heightLimit - difference) {")
                .AppendLine("      newElement.css('top', top - 1);")
                .AppendLine("    } else {")
                .AppendLine("      clearInterval(newElement.data('interval'));")
                .AppendLine("      newElement.remove();")
                .AppendFormat("      addNewElement({0}Lines[indexToAdd]);", animation.TemplateItem.FieldNameLower).AppendLine()
                .Append("      if (indexToAdd < ").Append(animation.TemplateItem.FieldNameLower).AppendLine("Lines.length - 1) {")
                .AppendLine("        indexToAdd++;")
                .AppendLine("      } else {")
                .AppendFormat("        if ({0}LinesTemp.length > 0) ", animation.TemplateItem.FieldNameLower).AppendLine("{")
                .AppendFormat("        {0}Lines = {0}LinesTemp.slice();", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine("        }")
                .AppendLine("        indexToAdd = 0;")
                .AppendLine("      }")
                .AppendFormat("      {0}Elements.shift();", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine("      setTimeout(function () { pause = maxPause; }, 10);")
                .AppendLine("    }")
                .AppendLine("  };")
                .AppendLine("  newElement.data('interval', setInterval(newElement.marquee, refreshInterval));")
                .AppendLine("}");

            return vCrawl.ToString();
        }

        #endregion

        #region Roll

        //
        // Roll
        //
        private string GetRollGlobalVariables(TemplateItemAnimation animation, bool isTest = false)
        {
            // Roll keeps no LinesTemp and no shared index, and it declares refreshInterval and
            // difference itself.
            var variables = new StringBuilder();

            if (isTest)
            {
                var testText = string.Join("','", animation.TemplateItem.TemplateText.Split(new[] { ',', ';' }).Select(HttpUtility.JavaScriptStringEncode));
                variables.AppendFormat("var {0}Lines = ['{1}'], {0}Elements = [];", animation.TemplateItem.FieldNameLower, testText).AppendLine();
            }
            else
            {
                variables.AppendFormat("var {0}Lines = [], {0}Elements = [];", animation.TemplateItem.FieldNameLower).AppendLine();
            }

            variables.AppendLine("var refreshInterval = 25, difference = 20;");

            return variables.ToString();
        }

        /// <summary>
        /// Unlike the crawl setup, this does not pin the container's height after empty().
        /// </summary>
        private string GetRollSetup(TemplateItemAnimation animation)
        {
            var setup = new StringBuilder()
                .AppendFormat(" $('.content-{0}').empty(); ", animation.TemplateItem.ScriptId).AppendLine();

            return setup.ToString();
        }

        private string GetRoll(TemplateItemAnimation animation)
        {
            // Adds every line at once. Each line is stacked below the container and rises into
            // view.
            var vRoll = new StringBuilder()
                .Append(" for (i = 0; i < ").Append(animation.TemplateItem.FieldNameLower).AppendLine("Lines.length; i++) {")
                .AppendFormat("  addNewElement({0}Lines[i]);", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine(" }");

            return vRoll.ToString();
        }

        /// <summary>
        /// The first element starts below the bottom edge, at the container height plus difference;
        /// later ones go below the previous element with a gap of difference. Each is centred
        /// horizontally, so a 120 px element in a 400 px container gets left 140. It rises 1 px per
        /// 25 ms tick (40 px per second) until its top reaches minus its height, then its timer
        /// stops and it leaves the DOM. Nothing is queued on removal, so the roll ends once the
        /// last line has passed.
        /// </summary>
        private string GetRollFunctions(TemplateItemAnimation animation)
        {
            var vRoll = new StringBuilder()
                .AppendLine("function addNewElement(text) {")
                .AppendFormat("  var latestTop = 0, latestHeight = 0, topPosition = parseFloat($('.content-{0}').css('height')) + difference;", animation.TemplateItem.ScriptId).AppendLine()
                .Append("  if (").Append(animation.TemplateItem.FieldNameLower).AppendLine("Elements.length > 0) {")
                .AppendFormat("    latestTop = parseInt({0}Elements[{0}Elements.length - 1].css('top'));", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendFormat("    latestHeight = parseInt({0}Elements[{0}Elements.length - 1].css('height'));", animation.TemplateItem.FieldNameLower).AppendLine()
                .AppendLine("    topPosition = latestTop + latestHeight + difference;")
                .AppendLine("  }")
                .AppendLine("  var newElement = $('<div style=\"position: absolute; top: ' + topPosition + 'px;\">' + text + '</div>');")
                .AppendFormat("  {0}Elements.push(newElement);", animation.TemplateItem.FieldNameLower)
                .AppendFormat("  $('.content-{0}').append(newElement);", animation.TemplateItem.ScriptId).AppendLine()
                .AppendFormat("  var parentWidth = parseFloat($('.content-{0}').css('width'));", animation.TemplateItem.ScriptId).AppendLine()
                .AppendLine("  newElement.css('left', (parentWidth - parseFloat(newElement.css('width'))) / 2);")
                .AppendLine("  newElement.marquee = function () {")
                .AppendLine("    var top = parseFloat(newElement.css('top'));")
                .AppendLine("    var height = parseFloat(newElement.css('height'));")
                .AppendLine("    if (top > height * -1) {")
                .AppendLine("      newElement.css('top', top - 1);")
                .AppendLine("    } else {")
                .AppendLine("      clearInterval(newElement.data('interval'));")
                .AppendLine("      newElement.remove();")
                .AppendLine("    }")
                .AppendLine("  };")
                .AppendLine("  newElement.data('interval', setInterval(newElement.marquee, refreshInterval));")
                .AppendLine("}");

            return vRoll.ToString();
        }

        #endregion

        /// <summary>
        /// The fade, grow and shrink generators write "content{ScriptId}" directly, so this prefix
        /// must stay in step with them.
        /// </summary>
        private string GetVarName(string scriptId)
        {
            return "content" + scriptId;
        }

        /// <summary>
        /// Returns JavaScript source with its quotes, not a selector value. With useIndexes and
        /// FieldName "price" it returns '#price' + groupIndex + '_' + index, which the page
        /// evaluates to, for example, "#price0_2", so groupIndex and index must exist there.
        /// Without a FieldName the id is built from "content-" and the ScriptId. Without useIndexes
        /// the result is the class selector literal, such as '.content-3' for ScriptId 3.
        /// </summary>
        private string GetClassName(TemplateItem templateItem, bool useIndexes)
        {            
            if (useIndexes)
            {
                var selector = !string.IsNullOrEmpty(templateItem.FieldName) ? templateItem.FieldName : "content-" + templateItem.ScriptId;
                return "'#" + selector + "' + groupIndex + '_' + index";
            }
            else
            {
                return "'.content-" + templateItem.ScriptId + "'";
            }
        }
    }
}
