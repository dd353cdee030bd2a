/*
 * Turns a playlist item's fields (season, round, export type and optional paging) into a league
 * graphic on the playout server. The league option and its mappings are loaded, an HTML document
 * is built from the option's template ids and uploaded to the item's template, and then the
 * matching schedule, results or standings data is fetched, optionally paged, converted to XML,
 * given season and round values and played on the item's channel and layer. The upload happens
 * before the play call, so the played template already holds the new document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.DTOs;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Html5;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;

namespace PelnoVex.Manager.Services
{
    public class LeagueService
    {
        /// <summary>
        /// Each service instance creates its own repositories and helpers and keeps them for its
        /// lifetime.
        /// </summary>
        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly LeagueRepository leagueRepository = new LeagueRepository();
        private readonly CasparService casparService = new CasparService();
        private readonly HtmlLeagueDocument htmlDocument = new HtmlLeagueDocument();

        public void PlayLeagueModuleTemplate(PlaylistItem playlistItem)
        {
            // Single throws if SeasonId is missing or appears more than once, and Convert.ToInt32
            // throws on non-numeric text; RoundNumber and ExportType are read the same way.
            var seasonId = Convert.ToInt32(playlistItem.PlaylistFields.Single(t => t.FieldName == "SeasonId").FieldValue);
            var roundNumber = Convert.ToInt32(playlistItem.PlaylistFields.Single(t => t.FieldName == "RoundNumber").FieldValue);
            // Enum.Parse throws when the stored text is not a LeagueExportType name.
            var exportType = (LeagueExportType)Enum.Parse(typeof(LeagueExportType), playlistItem.PlaylistFields.Single(t => t.FieldName == "ExportType").FieldValue);
            // SingleOrDefault gives null when the field is absent, which turns paging off further
            // down.
            var pageSize = playlistItem.PlaylistFields.SingleOrDefault(t => t.FieldName == "PageSize");
            var pageNumber = playlistItem.PlaylistFields.SingleOrDefault(t => t.FieldName == "PageNumber");

            var leagueOption = leagueRepository.GetLeagueOption(seasonId, (int)exportType);
            // Header mappings go to the XML helpers as entities, while row and group mappings are
            // projected to DTOs for the HTML document.
            var cellMappings = leagueRepository.GetMappings(leagueOption.ID, (int)LeagueMappingType.Header);
            var rowMappings = leagueRepository.GetMappings(leagueOption.ID, (int)LeagueMappingType.Row).Select(t => new LeagueMappingDto()
            {
                FieldName = t.FieldName,
                ColumnName = t.ColumnName,
                IsImage = t.IsImage
            }).ToList();
            // The null check lets an option have no group header mappings, in which case null is
            // passed on to GetDocument.
            var groupMappingsDbQuery = leagueRepository.GetMappings(leagueOption.ID, (int)LeagueMappingType.GroupHeader);
            var groupMappings = groupMappingsDbQuery != null ? groupMappingsDbQuery.Select(t => new LeagueMappingDto()
            {
                FieldName = t.FieldName,
                ColumnName = t.ColumnName,
                IsImage = t.IsImage
            }).ToList() : null;

            var htmlData = htmlDocument.GetDocument(
                leagueOption.TemplateId,
                leagueOption.RowTemplateId,
                leagueOption.AlterRowTemplateId,
                leagueOption.GroupTemplateId,
                leagueOption.RowsContainerField,
                rowMappings,
                groupMappings
            );

            PelnoVex.Shared.Helpers.FileHelper.Upload(playlistItem.Template, htmlData);

            // The three export checks are separate ifs; any other export type still uploads the
            // HTML but plays nothing.
            if (exportType == LeagueExportType.Schedule)
            {
                var matches = leagueRepository.GetMatches(seasonId, roundNumber);

                // Paging depends only on PageSize; PageNumber is then read as well, so both fields
                // are expected together.
                if (pageSize != null)
                    matches = ApplyPaging<Match>(matches, Convert.ToInt32(pageSize.FieldValue), Convert.ToInt32(pageNumber.FieldValue));

                // The last argument is true only when the option has a non-empty group template
                // id.
                var xmlData = XmlLeagueHelper.GetScheduleData(playlistItem.ChannelConfig,cellMappings, matches, !String.IsNullOrEmpty(leagueOption.GroupTemplateId));
                var templateData = UpdateVariables(xmlData, leagueRepository.GetSeasonById(seasonId), roundNumber);
                casparService.PlayTemplate(playlistItem.ChannelConfig, playlistItem.Layer, playlistItem.Template, templateData);
            }

            if (exportType == LeagueExportType.Results)
            {
                var matches = leagueRepository.GetMatches(seasonId, roundNumber);

                if (pageSize != null)
                    matches = ApplyPaging<Match>(matches, Convert.ToInt32(pageSize.FieldValue), Convert.ToInt32(pageNumber.FieldValue));

                var xmlData = XmlLeagueHelper.GetResultsData(playlistItem.ChannelConfig, cellMappings, matches);
                var templateData = UpdateVariables(xmlData, leagueRepository.GetSeasonById(seasonId), roundNumber);
                casparService.PlayTemplate(playlistItem.ChannelConfig, playlistItem.Layer, playlistItem.Template, templateData);
            }

            if (exportType == LeagueExportType.Standings)
            {
                var standings = leagueRepository.GetStandings(seasonId, roundNumber);

                if (pageSize != null)
                    standings = ApplyPaging<Standing>(standings, Convert.ToInt32(pageSize.FieldValue), Convert.ToInt32(pageNumber.FieldValue));

                var xmlData = XmlLeagueHelper.GetStandingsData(playlistItem.ChannelConfig, cellMappings, standings);
                var templateData = UpdateVariables(xmlData, leagueRepository.GetSeasonById(seasonId), roundNumber);
                casparService.PlayTemplate(playlistItem.ChannelConfig, playlistItem.Layer, playlistItem.Template, templateData);
            }
        }

        /// <summary>
        /// string.Replace swaps every occurrence of each placeholder, using the ToString text of
        /// the season and of its league.
        /// </summary>
        public string UpdateVariables(string templateData, Season selectedSeason, int round)
        {
            templateData = templateData.Replace("@@LeagueName", selectedSeason.League.ToString());
            templateData = templateData.Replace("@@SeasonName", selectedSeason.ToString());
            templateData = templateData.Replace("@@RoundNumber", round.ToString());

            return templateData;
        }

        /// <summary>
        /// With pageSize 10 and pageNumber 3, Skip(20).Take(10) returns items 21 to 30; a page past
        /// the end returns an empty list, and pageNumber 1 or lower starts at the first item.
        /// </summary>
        public List<T> ApplyPaging<T>(List<T> data, int pageSize, int pageNumber)
        {
            return data.Skip(pageSize * (pageNumber-1)).Take(pageSize).ToList();
        }
    }
}
