/*
 * Builds leagueData strings for schedules, results and standings. Each public overload first
 * writes the field elements from XmlHelper.GetTemplateData, then a templateGroups block from the
 * matching private overload. In that block, each groupData holds groupRows of rowData elements
 * carrying named data values. The two public overloads of each kind differ only in whether the
 * fields come from view models or from league option mappings. Club names and logo paths are
 * escaped, and logos are resolved through FileHelper.GetImagePath, while dates, times, scores and
 * counts are written as their formatted strings.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using PelnoVex.Manager.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace PelnoVex.Manager.Helpers
{
    public static class XmlLeagueHelper
    {
        /// <summary>
        /// This is the same path type XmlHelper uses for image fields, so club logos and field
        /// images are resolved the same way.
        /// </summary>
        private const PathType pathType = PathType.ServerAbsolute;

        /// <summary>
        /// groupByDay picks the layout: false puts every match in one group with id 0, and true
        /// makes one group per calendar day with a date header.
        /// </summary>
        public static string GetScheduleData(ChannelConfig channel, List<DynamicFieldViewModel> dynamicFields, List<Match> matches, bool groupByDay = false)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<leagueData>");
            xml.Append(XmlHelper.GetTemplateData(channel, dynamicFields));
            if (groupByDay)
            {
                xml.Append(GetScheduleDataGrouped(channel, matches));
            }
            else
            {
                xml.Append(GetScheduleData(channel, matches));
            }
            xml.Append("</leagueData>");

            return xml.ToString();
        }

        public static string GetScheduleData(ChannelConfig channel, List<LeagueOptionMapping> dynamicFields, List<Match> matches, bool groupByDay = false)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<leagueData>");
            xml.Append(XmlHelper.GetTemplateData(channel, dynamicFields));
            if (groupByDay)
            {
                xml.Append(GetScheduleDataGrouped(channel, matches));
            }
            else
            {
                xml.Append(GetScheduleData(channel, matches));
            }
            xml.Append("</leagueData>");

            return xml.ToString();
        }

        /// <summary>
        /// Rows are numbered from 0 in list order inside a single group; an empty list still yields
        /// the group with an empty groupRows element.
        /// </summary>
        private static string GetScheduleData(ChannelConfig channel, List<Match> matches)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<templateGroups>");
            xml.AppendFormat("<groupData id=\\\"{0}\\\">", 0);
            xml.Append("<groupRows>");
            for (int i = 0; i < matches.Count; i++)
            {
                xml.AppendFormat("<rowData id=\\\"{0}\\\">", i);
                xml.AppendFormat("<data id=\\\"HomeClub\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(matches[i].HomeClub.Name));
                // The logo path is resolved before escaping, so any characters the resolved path
                // contains are escaped as well.
                xml.AppendFormat("<data id=\\\"HomeLogo\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(FileHelper.GetImagePath(matches[i].HomeClub.ImagePath, pathType, channel)));
                xml.AppendFormat("<data id=\\\"AwayClub\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(matches[i].AwayClub.Name));
                xml.AppendFormat("<data id=\\\"AwayLogo\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(FileHelper.GetImagePath(matches[i].AwayClub.ImagePath, pathType, channel)));
                // The preformatted date and time strings are inserted without escaping, unlike the
                // club names above.
                xml.AppendFormat("<data id=\\\"StartDateTime\\\" value=\\\"{0}\\\" />", matches[i].sStartDateTime);
                xml.AppendFormat("<data id=\\\"StartTime\\\" value=\\\"{0}\\\" />", matches[i].sStartTime);
                xml.Append("</rowData>");
            }
            xml.Append("</groupRows>");
            xml.Append("</groupData>");
            xml.Append("</templateGroups>");

            return xml.ToString();
        }

        /// <summary>
        /// Groups follow the distinct dates of Start, and each group's id is that date's index in
        /// distinctDates while row ids restart at 0. For matches on Saturday, Saturday and Sunday,
        /// this gives group 0 with rows 0 and 1 and group 1 with row 0.
        /// </summary>
        private static string GetScheduleDataGrouped(ChannelConfig channel, List<Match> matches)
        {
            StringBuilder xml = new StringBuilder();

            List<DateTime> distinctDates = matches.Select(t => t.Start.Date).Distinct().ToList();
            xml.Append("<templateGroups>");
            for (int groupIndex = 0; groupIndex < distinctDates.Count; groupIndex++)
            {
                // Time of day is ignored because Start.Date is compared, and filtering the full
                // list keeps the input order of matches within a day.
                List<Match> day = matches.Where(t => t.Start.Date == distinctDates[groupIndex]).ToList();
                // Every date was taken from a match, so each day holds at least one match and
                // day[0] below exists.
                if (day?.Count > 0)
                {
                    xml.AppendFormat("<groupData id=\\\"{0}\\\">", groupIndex);
                    xml.Append("<groupHeader>");
                    // The header dates come from the day's first match, since all matches in the
                    // group share the same date.
                    xml.AppendFormat("<headerData id=\\\"ShortStartDate\\\" value=\\\"{0}\\\" />", day[0].sStartDate);
                    xml.AppendFormat("<headerData id=\\\"LongStartDate\\\" value=\\\"{0}\\\" />", day[0].sStartDateLong);
                    xml.Append("</groupHeader>");
                    xml.Append("<groupRows>");
                    for (int i = 0; i < day.Count; i++)
                    {
                        xml.AppendFormat("<rowData id=\\\"{0}\\\">", i);
                        xml.AppendFormat("<data id=\\\"HomeClub\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(day[i].HomeClub.Name));
                        xml.AppendFormat("<data id=\\\"HomeLogo\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(FileHelper.GetImagePath(day[i].HomeClub.ImagePath, pathType, channel)));
                        xml.AppendFormat("<data id=\\\"AwayClub\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(day[i].AwayClub.Name));
                        xml.AppendFormat("<data id=\\\"AwayLogo\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(FileHelper.GetImagePath(day[i].AwayClub.ImagePath, pathType, channel)));
                        xml.AppendFormat("<data id=\\\"StartDateTime\\\" value=\\\"{0}\\\" />", day[i].sStartDateTime);
                        xml.AppendFormat("<data id=\\\"StartTime\\\" value=\\\"{0}\\\" />", day[i].sStartTime);
                        xml.Append("</rowData>");
                    }
                    xml.Append("</groupRows>");
                    xml.Append("</groupData>");
                }
            }
            xml.Append("</templateGroups>");

            return xml.ToString();
        }

        public static string GetResultsData(ChannelConfig channel, List<DynamicFieldViewModel> dynamicFields, List<Match> matches)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<leagueData>");
            xml.Append(XmlHelper.GetTemplateData(channel, dynamicFields));
            // Results have no grouped layout; they always go into the single group with id 0.
            xml.Append(GetResultsData(channel, matches));
            xml.Append("</leagueData>");

            return xml.ToString();
        }

        public static string GetResultsData(ChannelConfig channel, List<LeagueOptionMapping> dynamicFields, List<Match> matches)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<leagueData>");
            xml.Append(XmlHelper.GetTemplateData(channel, dynamicFields));
            xml.Append(GetResultsData(channel, matches));
            xml.Append("</leagueData>");

            return xml.ToString();
        }

        /// <summary>
        /// Uses the same row layout as the flat schedule, but HomeScore and AwayScore take the
        /// place of the start date and time.
        /// </summary>
        private static string GetResultsData(ChannelConfig channel, List<Match> matches)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<templateGroups>");
            xml.AppendFormat("<groupData id=\\\"{0}\\\">", 0);
            xml.Append("<groupRows>");
            for (int i = 0; i < matches.Count; i++)
            {
                xml.AppendFormat("<rowData id=\\\"{0}\\\">", i);
                xml.AppendFormat("<data id=\\\"HomeClub\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(matches[i].HomeClub.Name));
                xml.AppendFormat("<data id=\\\"HomeLogo\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(FileHelper.GetImagePath(matches[i].HomeClub.ImagePath, pathType, channel)));
                xml.AppendFormat("<data id=\\\"AwayClub\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(matches[i].AwayClub.Name));
                xml.AppendFormat("<data id=\\\"AwayLogo\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(FileHelper.GetImagePath(matches[i].AwayClub.ImagePath, pathType, channel)));
                xml.AppendFormat("<data id=\\\"HomeScore\\\" value=\\\"{0}\\\" />", matches[i].HomeScore);
                xml.AppendFormat("<data id=\\\"AwayScore\\\" value=\\\"{0}\\\" />", matches[i].AwayScore);
                xml.Append("</rowData>");
            }
            xml.Append("</groupRows>");
            xml.Append("</groupData>");
            xml.Append("</templateGroups>");

            return xml.ToString();
        }

        public static string GetStandingsData(ChannelConfig channel, List<DynamicFieldViewModel> dynamicFields, List<Standing> standings)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<leagueData>");
            xml.Append(XmlHelper.GetTemplateData(channel, dynamicFields));
            // Standings also use one flat group, with club and table columns in each row instead
            // of two clubs.
            xml.Append(GetStandingsData(channel, standings));
            xml.Append("</leagueData>");

            return xml.ToString();
        }

        public static string GetStandingsData(ChannelConfig channel, List<LeagueOptionMapping> dynamicFields, List<Standing> standings)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<leagueData>");
            xml.Append(XmlHelper.GetTemplateData(channel, dynamicFields));
            xml.Append(GetStandingsData(channel, standings));
            xml.Append("</leagueData>");

            return xml.ToString();
        }

        /// <summary>
        /// Standings are written in list order. The row id is the zero-based position, while Rank
        /// is taken from each Standing, so row order and Rank do not depend on each other.
        /// </summary>
        private static string GetStandingsData(ChannelConfig channel, List<Standing> standings)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<templateGroups>");
            xml.AppendFormat("<groupData id=\\\"{0}\\\">", 0);
            xml.Append("<groupRows>");
            for (int i = 0; i < standings.Count; i++)
            {
                xml.AppendFormat("<rowData id=\\\"{0}\\\">", i);
                xml.AppendFormat("<data id=\\\"Rank\\\" value=\\\"{0}\\\" />", standings[i].Rank);
                xml.AppendFormat("<data id=\\\"ClubName\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(standings[i].ClubName));
                // ClubLogo is treated as an image path and resolved like the match logos, while
                // the numeric columns below are inserted without escaping.
                xml.AppendFormat("<data id=\\\"ClubLogo\\\" value=\\\"{0}\\\" />", SecurityElement.Escape(FileHelper.GetImagePath(standings[i].ClubLogo, pathType, channel)));
                xml.AppendFormat("<data id=\\\"Matches\\\" value=\\\"{0}\\\" />", standings[i].Matches);
                xml.AppendFormat("<data id=\\\"Wins\\\" value=\\\"{0}\\\" />", standings[i].Wins);
                xml.AppendFormat("<data id=\\\"Ties\\\" value=\\\"{0}\\\" />", standings[i].Ties);
                xml.AppendFormat("<data id=\\\"Losses\\\" value=\\\"{0}\\\" />", standings[i].Losses);
                xml.AppendFormat("<data id=\\\"Score\\\" value=\\\"{0}\\\" />", standings[i].Score);
                xml.AppendFormat("<data id=\\\"ScoreDiff\\\" value=\\\"{0}\\\" />", standings[i].ScoreDiff);
                xml.AppendFormat("<data id=\\\"Points\\\" value=\\\"{0}\\\" />", standings[i].Points);
                xml.Append("</rowData>");
            }
            xml.Append("</groupRows>");
            xml.Append("</groupData>");
            xml.Append("</templateGroups>");

            return xml.ToString();
        }
    }
}
