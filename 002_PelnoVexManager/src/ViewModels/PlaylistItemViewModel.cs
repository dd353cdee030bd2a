using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Manager.ViewModels
{
    /// <summary>
    /// A row of the playlist grid. Setters of stored values mark the item Modified, because the
    /// repository saves only what ObjectState says, and tell the grid of the change.
    /// </summary>
    public class PlaylistItemViewModel : INotifyPropertyChanged
    {
        public PlaylistItemViewModel(PlaylistItem item)
        {
            PlaylistItem = item;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PlaylistItem PlaylistItem { get; }

        public int ID => PlaylistItem.ID;

        public int? Order => PlaylistItem.Order;

        public ChannelConfig ChannelConfig => PlaylistItem.ChannelConfig;

        public int Layer => PlaylistItem.Layer;

        public Template Template => PlaylistItem.Template;

        public TemplateExternal TemplateExternal => PlaylistItem.TemplateExternal;

        public DataSource DataSource => PlaylistItem.DataSource;

        public List<PlaylistField> PlaylistFields => PlaylistItem.PlaylistFields;

        public List<PlaylistProbel> PlaylistProbels => PlaylistItem.PlaylistProbels;

        public bool HasDataSource => PlaylistItem.HasDataSource;

        /// <summary>
        /// The interval is in seconds.
        /// </summary>
        public bool HasDataSourceInterval => HasDataSource && PlaylistItem.DataSourceInterval > 0;

        /// <summary>
        /// The leagues screen adds its items with the hidden field Module = Leagues.
        /// </summary>
        public bool IsLeaguesModule => PlaylistFields.Any(t => t.IsHidden && t.FieldName == "Module" && t.FieldValue == "Leagues");

        /// <summary>
        /// Not stored; the grid's tick box.
        /// </summary>
        public bool IsChecked
        {
            get => PlaylistItem.IsChecked;
            set
            {
                PlaylistItem.IsChecked = value;
                OnPropertyChanged();
            }
        }

        public bool IsRunning
        {
            get => PlaylistItem.IsRunning;
            set => SetStored(() => PlaylistItem.IsRunning = value);
        }

        public bool IsFinished
        {
            get => PlaylistItem.IsFinished;
            set => SetStored(() => PlaylistItem.IsFinished = value);
        }

        public string Status
        {
            get => PlaylistItem.Status;
            set => SetStored(() => PlaylistItem.Status = value);
        }

        public DateTime? StartedAt
        {
            get => PlaylistItem.StartedAt;
            set => SetStored(() => PlaylistItem.StartedAt = value);
        }

        public DateTime? FinishedAt
        {
            get => PlaylistItem.FinishedAt;
            set => SetStored(() => PlaylistItem.FinishedAt = value);
        }

        /// <summary>
        /// How many data-source updates were sent since the start.
        /// </summary>
        public int? UpdateCounter
        {
            get => PlaylistItem.UpdateCounter;
            set => SetStored(() => PlaylistItem.UpdateCounter = value);
        }

        /// <summary>
        /// One interval after the start for each update sent, so 10 s after a 20:00:00 start with
        /// two updates sent is 20:00:30. Null without an interval or before the start.
        /// </summary>
        public DateTime? NextUpdateTime => HasDataSourceInterval
            ? StartedAt?.AddSeconds(PlaylistItem.DataSourceInterval.Value * ((UpdateCounter ?? 0) + 1))
            : null;

        /// <summary>
        /// The start plus the duration in milliseconds of the template, or of the external
        /// template when the item has no other. Null when neither has a duration.
        /// </summary>
        public DateTime? StopTime
        {
            get
            {
                var duration = Template != null ? Template.Duration : TemplateExternal?.Duration;
                return duration.HasValue ? StartedAt?.AddMilliseconds(duration.Value) : null;
            }
        }

        public override string ToString() => $"{ID} {ChannelConfig}-{Layer} {Template?.ToString() ?? TemplateExternal?.ToString()}";

        private void SetStored(Action set, [CallerMemberName] string propertyName = null)
        {
            set();
            if (PlaylistItem.ObjectState == ObjectState.Unchanged)
                PlaylistItem.ObjectState = ObjectState.Modified;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
