/*
 * Maps one entry of a playlist: the template that plays on a channel and layer, optionally fed
 * from a data source, together with its run state. The run state is a running flag, a finished
 * flag, status text, start and finish times and an update counter. Its field values and probel
 * rows hang off it as child lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("playlist_item")]
    public class PlaylistItem : ObjectBase
    {
        /// <summary>
        /// Starts both child lists empty, so code can add fields or probel rows to a new item
        /// without a null check.
        /// </summary>
        public PlaylistItem()
        {
            PlaylistFields = new List<PlaylistField>();
            PlaylistProbels = new List<PlaylistProbel>();
        }

        [Column("id")]
        public int ID { get; set; }

        [Column("playlist_id")]
        public int PlaylistId { get; set; }

        public Playlist Playlist { get; set; }

        [Column("channel_id")]
        public int ChannelId { get; set; }

        public ChannelConfig ChannelConfig { get; set; }

        /// <summary>
        /// The ID of a template or of an external template.
        /// </summary>
        [Column("template_id")]
        public string TemplateId { get; set; }

        /// <summary>
        /// Template and TemplateExternal both rest on the same TemplateId, so either may be null
        /// for a given item.
        /// </summary>
        public Template Template { get; set; }

        public TemplateExternal TemplateExternal { get; set; }

        [Column("data_source_id")]
        public int? DataSourceId { get; set; }

        public DataSource DataSource { get; set; }

        /// <summary>
        /// Seconds between two reads of the data source.
        /// </summary>
        [Column("data_source_interval")]
        public int? DataSourceInterval { get; set; }

        [Column("layer")]
        public int Layer { get; set; }

        /// <summary>
        /// Nullable, so code that sorts items by it has to handle items without a position.
        /// </summary>
        [Column("item_order")]
        public int? Order { get; set; }

        [Column("is_running")]
        public bool IsRunning { get; set; }

        [Column("is_finished")]
        public bool IsFinished { get; set; }

        [Column("status")]
        public string Status { get; set; }

        [Column("started_at")]
        public DateTime? StartedAt { get; set; }

        [Column("finished_at")]
        public DateTime? FinishedAt { get; set; }

        [Column("update_counter")]
        public int? UpdateCounter { get; set; }

        public List<PlaylistField> PlaylistFields { get; set; }

        public List<PlaylistProbel> PlaylistProbels { get; set; }

        /// <summary>
        /// A settable flag with no column attribute, unlike the mapped properties around it.
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// True whenever DataSourceId is set, even if the DataSource navigation is not loaded.
        /// </summary>
        public bool HasDataSource => DataSourceId.HasValue;
    }
}
