/*
 * Reads and writes playlists, their ordered items, each item's field and probel rows, and
 * template-to-data-source mappings through PelnoVexContext. Every method opens its own short-lived
 * context, so entities come back detached, and any navigation data a caller needs has to be loaded
 * with Include before the context closes. Writes attach the caller's entity and pass its
 * ObjectState to the context through SyncObjectState before SaveChanges, so callers set
 * ObjectState first. Item order is kept as a per-playlist number: new items are appended after the
 * highest value, and UpdatePlaylistItemOrder swaps an item with its neighbour by saving both items
 * again.
 */
using PelnoVex.Shared.Context;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace PelnoVex.Shared.Repository
{
  public  class PlaylistRepository
    {
        #region Playlists

        /// <summary>
        /// When onlyActive is false, the IsActive filter is skipped and every playlist is returned;
        /// in both cases the list is sorted by Name.
        /// </summary>
        public List<Playlist> GetPlaylists(bool onlyActive)
        {

            using (var ctx = new PelnoVexContext())
            {
                IQueryable<Playlist> playlists = ctx.Playlists;
                if (onlyActive)
                {
                    playlists = playlists.Where(t => t.IsActive);
                }

                return playlists.OrderBy(t => t.Name).ToList();
            }

        }
        /// <summary>
        /// The caller must set playlist.ObjectState beforehand, because that value decides what
        /// SaveChanges does with the attached entity; the same instance is returned.
        /// </summary>
        public Playlist SavePlaylist(Playlist playlist)
        {

            using (var ctx = new PelnoVexContext())
            {
                ctx.Playlists.Attach(playlist);
                ctx.SyncObjectState(playlist);
                ctx.SaveChanges();

                return playlist;
            }


        }

        /// <summary>
        /// Child rows are marked for deletion before their parents: for each item its probels and
        /// fields are marked first, then the item, and the playlist last. A single SaveChanges then
        /// writes every deletion in one call. Single throws if no playlist has playlistId, and in
        /// that case nothing is saved.
        /// </summary>
        public void DeletePlaylist(int playlistId)
        {

            using (var ctx = new PelnoVexContext())
            {
                var items = ctx.PlaylistItems.Where(t => t.PlaylistId == playlistId).ToList();
                foreach (var item in items)
                {

                    var probels = ctx.PlaylistProbels.Where(t => t.PlaylistItemId == item.ID).ToList();
                    foreach (var probel in probels)
                    {
                        probel.ObjectState = ObjectState.Deleted;

                        ctx.PlaylistProbels.Attach(probel);
                        ctx.SyncObjectState(probel);
                    }

                    var fields = ctx.PlaylistFields.Where(t => t.PlaylistItemId == item.ID).ToList();
                    foreach (var field in fields)
                    {
                        field.ObjectState = ObjectState.Deleted;

                        ctx.PlaylistFields.Attach(field);
                        ctx.SyncObjectState(field);
                    }

                    item.ObjectState = ObjectState.Deleted;

                    ctx.PlaylistItems.Attach(item);
                    ctx.SyncObjectState(item);

                }
                var playlist = ctx.Playlists.Single(t => t.ID == playlistId);
                playlist.ObjectState = ObjectState.Deleted;

                ctx.Playlists.Attach(playlist);
                ctx.SyncObjectState(playlist);
                ctx.SaveChanges();
            }

        }
        #endregion
        #region PlaylistItems


        /// <summary>
        /// The related entities are eager-loaded with Include so they stay usable after the context
        /// is disposed; the items are returned by ascending Order.
        /// </summary>
        public List<PlaylistItem> GetPlaylistItems(Playlist playlist)
        {

            using (var ctx = new PelnoVexContext())
            {

                return ctx.PlaylistItems
                    .Include(t => t.ChannelConfig)
                    .Include(t => t.Template)
                    .Include(t=> t.TemplateExternal)
                    .Include(t => t.DataSource)
                    .Include(t=> t.PlaylistFields)
                    .Include(t=> t.PlaylistProbels)
                    .Where(t => t.PlaylistId == playlist.ID)
                    .OrderBy(t => t.Order).ToList();
            }

        }

        /// <summary>
        /// This uses the same includes as GetPlaylistItems but filters on IsRunning across all
        /// playlists, so the result can mix items from different playlists, still sorted by Order.
        /// </summary>
        public List<PlaylistItem> GetRunningPlaylistItems()
        {

            using (var ctx = new PelnoVexContext())
            {

                return ctx.PlaylistItems
                     .Include(t => t.ChannelConfig)
                    .Include(t => t.Template)
                    .Include(t => t.TemplateExternal)
                    .Include(t => t.DataSource)
                    .Include(t => t.PlaylistFields)
                    .Include(t=> t.PlaylistProbels)
                    .Where(t =>  t.IsRunning)
                    .OrderBy(t => t.Order).ToList();
            }

        }

        /// <summary>
        /// This returns null when no item in the playlist has that Order; SingleOrDefault throws if
        /// two items share it.
        /// </summary>
        public PlaylistItem GetPlaylistItem(int playlistId,int order)
        {

            using (var ctx = new PelnoVexContext())
            {

                return ctx.PlaylistItems
                    .Include(t => t.ChannelConfig)
                    .Include(t => t.Template)
                    .Include(t => t.TemplateExternal)
                    .Include(t => t.DataSource)
                    .Include(t => t.PlaylistFields)
                    .Include(t=> t.PlaylistProbels)
                    .SingleOrDefault(t => t.PlaylistId == playlistId && t.Order == order);
            }

        }

        public PlaylistItem SavePlaylistItem(PlaylistItem playlistItem)
        {

            using (var ctx = new PelnoVexContext())
            {
                // A new item is placed after the current maximum Order in its playlist. For
                // example, orders 1, 2 and 3 give 4. When the playlist has no items, Max yields
                // null and the item gets 1. Items that are not new keep whatever Order the caller
                // set.
                if (playlistItem.ObjectState == ObjectState.Added)
                {
                    var max = ctx.PlaylistItems.Where(t => t.PlaylistId == playlistItem.PlaylistId).Max(t => t.Order);
                    playlistItem.Order = (max ?? 0) + 1;
                }
                ctx.PlaylistItems.Attach(playlistItem);
                ctx.SyncObjectState(playlistItem);
                ctx.SaveChanges();

                return playlistItem;
            }


        }
        /// <summary>
        /// Moving up means lowering Order by one. For example, an item at 3 moving up finds the
        /// item at 2, which is saved as 3, and the item itself is then saved as 2. When no
        /// neighbour exists at Order±1, as at either end of the list, nothing is saved. item.Order
        /// must have a value or .Value throws.
        /// </summary>
        public void UpdatePlaylistItemOrder(PlaylistItem item, bool up)
        {
            if (up)
            {
                var downitem = GetPlaylistItem(item.PlaylistId, item.Order.Value - 1);
                if (downitem != null)
                {
                    downitem.ObjectState = ObjectState.Modified;
                    downitem.Order = downitem.Order + 1;
                    // Each SavePlaylistItem call opens its own context, so the neighbour and the
                    // item are written in two separate saves.
                    SavePlaylistItem(downitem); //set new order

                    item.ObjectState = ObjectState.Modified;
                    item.Order = item.Order - 1;
                    SavePlaylistItem(item);
                }
            }
            else
            {
                var upitem = GetPlaylistItem(item.PlaylistId, item.Order.Value+1);
                if (upitem != null)
                {
                    upitem.ObjectState = ObjectState.Modified;
                    upitem.Order = upitem.Order - 1;
                    SavePlaylistItem(upitem); //set new order

                    item.ObjectState = ObjectState.Modified;
                    item.Order = item.Order + 1;
                    SavePlaylistItem(item);
                }
            }
        }

        public  void AddPlaylistItem(PlaylistItem playlistItem,List<PlaylistField> fieldValues, Dictionary<string,string> hiddenFieldValues =null,List<PlaylistProbel> probelParams = null)
        {
            playlistItem.ObjectState = ObjectState.Added;
            // The item is saved first so its ID is available as PlaylistItemId for the field and
            // probel rows created below.
            playlistItem = SavePlaylistItem(playlistItem);


            // Visible fields copy name, value and type from the caller's list, while hidden fields
            // come from the dictionary with no type and IsHidden set; both kinds go out together
            // in one SavePlaylistFields call, even when the list is empty.
            var nf = new List<PlaylistField>();
            if (fieldValues?.Count>0)
            {
                foreach (var fv in fieldValues)
                {
                    var f = new PlaylistField()
                    {
                        ObjectState = ObjectState.Added,
                        PlaylistItemId = playlistItem.ID,
                        FieldName = fv.FieldName,
                        FieldValue = fv.FieldValue,
                        FieldTypeId = fv.FieldTypeId,
                        IsHidden = false
                    };
                    nf.Add(f);
                }
            }
            if (hiddenFieldValues?.Count>0)
            {
                foreach (var fv in hiddenFieldValues)
                {
                    var f = new PlaylistField()
                    {
                        ObjectState = ObjectState.Added,
                        PlaylistItemId = playlistItem.ID,
                        FieldName = fv.Key,
                        FieldValue = fv.Value,
                        FieldTypeId =null,
                        IsHidden = true
                    };
                    nf.Add(f);
                }
            }
            SavePlaylistFields(nf);

            if (probelParams?.Count > 0)
            {
                // The caller's probel objects are changed in place: they are marked as Added and
                // linked to the new item before being saved.
                probelParams.ForEach( t => t.ObjectState = ObjectState.Added);
                probelParams.ForEach(t => t.PlaylistItemId = playlistItem.ID);
                SavePlaylistParams(probelParams);
            }
            
        }

        /// <summary>
        /// Probels and fields are marked for deletion before the item, and all three are written by
        /// one SaveChanges. Single throws if the ID is not found, and then nothing is deleted.
        /// </summary>
        public void DeletePlaylistItem(int playlistItemId)
        {

            using (var ctx = new PelnoVexContext())
            {
                
                var probels = ctx.PlaylistProbels.Where(t => t.PlaylistItemId == playlistItemId).ToList();
                foreach (var item in probels)
                {
                   
                    item.ObjectState = ObjectState.Deleted;

                    ctx.PlaylistProbels.Attach(item);
                    ctx.SyncObjectState(item);

                }
                var fields = ctx.PlaylistFields.Where(t => t.PlaylistItemId == playlistItemId).ToList();
                foreach (var item in fields)
                {

                    item.ObjectState = ObjectState.Deleted;

                    ctx.PlaylistFields.Attach(item);
                    ctx.SyncObjectState(item);

                }
                var playlistItem = ctx.PlaylistItems.Single(t => t.ID == playlistItemId);
                playlistItem.ObjectState = ObjectState.Deleted;

                ctx.PlaylistItems.Attach(playlistItem);
                ctx.SyncObjectState(playlistItem);
                ctx.SaveChanges();
            }

        }
        /// <summary>
        /// All fields are attached into one context and written by a single SaveChanges, using each
        /// item's own ObjectState, so one list can mix added, modified and deleted rows.
        /// </summary>
        public void SavePlaylistFields(List<PlaylistField> items)
        {

            using (var ctx = new PelnoVexContext())
            {
                foreach (var item in items)
                {
                    ctx.PlaylistFields.Attach(item);
                    ctx.SyncObjectState(item);
                }
                ctx.SaveChanges();
            }


        }
        /// <summary>
        /// This works the same way as SavePlaylistFields, but for probel rows.
        /// </summary>
        public void SavePlaylistParams(List<PlaylistProbel> items)
        {

            using (var ctx = new PelnoVexContext())
            {
                foreach (var item in items)
                {
                    ctx.PlaylistProbels.Attach(item);
                    ctx.SyncObjectState(item);
                }
                ctx.SaveChanges();
            }


        }

        #region TemplateDataSourceMappings


        /// <summary>
        /// Only mappings that match both the template ID and the data source ID are returned; when
        /// none match, the list is empty.
        /// </summary>
        public List<TemplateDataSourceMapping> GetTemplateDataSourceMappings(string templateId,int dataSourceId)
        {
            using (var ctx = new PelnoVexContext())
            {
                return ctx.TemplateDataSourceMappings.Where(t => t.TemplateId == templateId && t.DataSourceId == dataSourceId ).ToList();
                }
        }
        /// <summary>
        /// Each mapping's ObjectState has to be set by the caller; the whole list is written by one
        /// SaveChanges.
        /// </summary>
        public void SaveTemplateDataSourceMappings(List<TemplateDataSourceMapping> items)
        {

            using (var ctx = new PelnoVexContext())
            {
                foreach (var item in items)
                {
                    ctx.TemplateDataSourceMappings.Attach(item);
                    ctx.SyncObjectState(item);
                }
                ctx.SaveChanges();
            }
        }
        #endregion
        #endregion
    }
}
