using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Manager.ViewModels
{
    /// <summary>
    /// A visible playlistField of a playlist item in the fields window. An edited value marks the playlistField
    /// Modified, because the repository saves only what ObjectState says.
    /// </summary>
    public class PlaylistFieldViewModel
    {
        private readonly PlaylistField playlistField;

        public PlaylistFieldViewModel(PlaylistField field)
        {
            this.playlistField = field;
        }

        public string FieldName => playlistField.FieldName;

        public string FieldValue
        {
            get => playlistField.FieldValue;
            set
            {
                playlistField.FieldValue = value;
                if (playlistField.ObjectState == ObjectState.Unchanged)
                    playlistField.ObjectState = ObjectState.Modified;
            }
        }
    }
}
