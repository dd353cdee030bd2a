/*
 * Entity Framework context over a SQLite database file that exposes one entity set per table and
 * builds the model by excluding non-column properties and declaring foreign keys and a
 * many-to-many join table. Each entity carries its own ObjectState, and SaveChanges keeps it in
 * step with Entity Framework's tracking state in three steps. First every tracked entry takes its
 * state from the entity's ObjectState, then the base save runs, then each entry still tracked
 * writes its resulting state back to the entity. The state conversion in both directions is done
 * by StateHelper.ConvertState.
 */
using System;
using System.Data.Entity;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;


namespace PelnoVex.Shared.Context
{
    public class PelnoVexContext : DbContext
    {
        /// <summary>
        /// SQLite connection string naming a file by a relative path, with
        /// DateTimeFormat=CurrentCulture telling the SQLite provider to format date values using
        /// the current culture.
        /// </summary>
        private const string DEFAULT_CONNECTION = @"Data Source=cc.db;Version=3;DateTimeFormat=CurrentCulture;";
        /// <summary>
        /// Passing true as the second base argument gives the context ownership of the connection,
        /// so disposing the context also disposes the SQLite connection it created.
        /// </summary>
        public PelnoVexContext()
            : base(new System.Data.SQLite.SQLiteConnection() { ConnectionString = DEFAULT_CONNECTION }, true)
        {
            // With lazy loading off, navigation properties are filled only by Include in a query
            // or by entities already tracked in this context. Otherwise they stay null or empty.
            this.Configuration.LazyLoadingEnabled = false;
            // With proxies off, queries return the plain entity classes rather than generated
            // subclasses. Changes are then found only by snapshot comparison, not by property
            // interception.
            this.Configuration.ProxyCreationEnabled = false;
        }

        /// <summary>
        /// One set per entity type. Relationships between them are configured in OnModelCreating
        /// below.
        /// </summary>
        public DbSet<Animation> Animations { get; set; }
        public DbSet<ChannelConfig> ChannelConfigs { get; set; }
        public DbSet<DataSourceType> DataSourceTypes { get; set; }
        public DbSet<DataSource> DataSources { get; set; }
        public DbSet<Direction> Directions { get; set; }
        public DbSet<FieldType> FieldTypes { get; set; }
        public DbSet<Font> Fonts { get; set; }
        public DbSet<Module> Modules { get; set; }
        public DbSet<Phase> Phases { get; set; }
        public DbSet<UnitType> UnitTypes { get; set; }
        public DbSet<Playlist> Playlists { get; set; }
        public DbSet<PlaylistItem> PlaylistItems { get; set; }
        public DbSet<PlaylistField> PlaylistFields { get; set; }
        public DbSet<PlaylistProbel> PlaylistProbels { get; set; }
        public DbSet<Template> Templates { get; set; }
        public DbSet<TemplateItem> TemplateItems { get; set; }
        public DbSet<TemplateItemAnimation> TemplateItemAnimations { get; set; }
        public DbSet<TemplateItemStyle> TemplateItemStyles { get; set; }
        public DbSet<TemplateExternal> TemplatesExternal { get; set; }
        public DbSet<SystemParameter> SystemParameters { get; set; }
        public DbSet<ProbelServer> ProbelServers { get; set; }
        public DbSet<TemplateDataSourceMapping> TemplateDataSourceMappings { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<Club> Clubs { get; set; }
        public DbSet<League> Leagues { get; set; }
        public DbSet<Season> Seasons { get; set; }
        public DbSet<MatchStatus> MatchStatuses { get; set; }
        public DbSet<Match> Matches { get; set; }
        public DbSet<LeagueOption> LeagueOptions { get; set; }
        public DbSet<LeagueOptionMapping> LeagueOptionMappings { get; set; }
        public DbSet<ImageSequence> ImageSequences { get; set; }

        #region EF

        /// <summary>
        /// Runs when the model is first built for this context type. A mismatch between this
        /// mapping and the real SQLite schema shows up at query or save time, not here.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // ObjectState and the flags ignored below (IsConnected, IsChecked, HasDirectionId,
            // HasTemplateWeight) are in-memory properties with no column. Removing an Ignore makes
            // Entity Framework expect a matching column.
            modelBuilder.Entity<Animation>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<ChannelConfig>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<ChannelConfig>().Ignore(t => t.IsConnected);
            modelBuilder.Entity<DataSourceType>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<DataSource>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<Direction>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<FieldType>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<Font>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<Module>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<Module>().Ignore(t => t.IsChecked);
            modelBuilder.Entity<Phase>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<UnitType>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<Playlist>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<PlaylistItem>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<PlaylistItem>().Ignore(t => t.IsChecked);
            modelBuilder.Entity<PlaylistField>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<PlaylistProbel>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<Template>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<TemplateItem>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<TemplateItem>().Ignore(t => t.HasDirectionId);
            modelBuilder.Entity<TemplateItem>().Ignore(t => t.HasTemplateWeight);
            modelBuilder.Entity<TemplateItemStyle>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<TemplateItemAnimation>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<TemplateExternal>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<SystemParameter>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<ProbelServer>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<TemplateDataSourceMapping>().Ignore(t => t.ObjectState);

            // Template and Module are linked many-to-many through the template_module table, whose
            // template_id and module_id columns hold the two keys. Neither side has its own entity
            // set for the link.
            modelBuilder.Entity<Template>()
           .HasMany(s => s.Modules)
           .WithMany(c => c.Templates)
           .Map(cs =>
           {
               cs.MapLeftKey("template_id");
               cs.MapRightKey("module_id");
               cs.ToTable("template_module");
           });

            // template
            modelBuilder.Entity<Template>()
            .HasRequired(t => t.Font)
            .WithMany(d => d.Templates)
            .HasForeignKey(t => t.FontId);

            // template_item
            modelBuilder.Entity<TemplateItem>()
            .HasOptional(t => t.FieldType)
            .WithMany(d => d.TemplateItems)
            .HasForeignKey(t => t.FieldTypeId);

            // HasOptional allows a TemplateItem with no Direction, so DirectionId can be null.
            // FieldTypeId above is optional in the same way.
            modelBuilder.Entity<TemplateItem>()
            .HasOptional(t => t.Direction)
            .WithMany(d => d.TemplateItems)
            .HasForeignKey(t => t.DirectionId);

            // template_item_animation
            modelBuilder.Entity<TemplateItemAnimation>()
            .HasRequired(t => t.Animation)
            .WithMany(d => d.TemplateItemAnimations)
            .HasForeignKey(t => t.AnimationId);

            // Each TemplateItemAnimation requires an Animation, a Phase and a TemplateItem, so all
            // three keys must point to existing rows when saving.
            modelBuilder.Entity<TemplateItemAnimation>()
            .HasRequired(t => t.Phase)
            .WithMany(d => d.TemplateItemAnimations)
            .HasForeignKey(t => t.PhaseId);

            modelBuilder.Entity<TemplateItemAnimation>()
            .HasRequired(t => t.TemplateItem)
            .WithMany(d => d.ItemAnimations)
            .HasForeignKey(t => t.TemplateItemId);

            // template_item_style
            modelBuilder.Entity<TemplateItemStyle>()
            .HasRequired(t => t.TemplateItem)
            .WithMany(d => d.ItemStyles)
            .HasForeignKey(t => t.TemplateItemId);

            // data_source
            modelBuilder.Entity<DataSource>()
            .HasRequired(t => t.DataSourceType)
            .WithMany(d => d.DataSources)
            .HasForeignKey(t => t.TypeId);
                       
            // playlist_item
            modelBuilder.Entity<PlaylistItem>()
            .HasRequired(t => t.Playlist)
            .WithMany(d => d.PlaylistItems)
            .HasForeignKey(t => t.PlaylistId);

            // Every PlaylistItem must belong to a channel through ChannelId, while its template
            // and data source are optional.
            modelBuilder.Entity<PlaylistItem>()
            .HasRequired(t => t.ChannelConfig)
            .WithMany(d => d.Playlists)
            .HasForeignKey(t => t.ChannelId);

            modelBuilder.Entity<PlaylistItem>()
            .HasOptional(t => t.Template)
            .WithMany(d => d.Playlists)
            .HasForeignKey(t => t.TemplateId);

            // The TemplateExternal relation uses the same TemplateId foreign key property as the
            // Template relation above.
            modelBuilder.Entity<PlaylistItem>()
            .HasOptional(t => t.TemplateExternal)
            .WithMany(d => d.Playlists)
            .HasForeignKey(t => t.TemplateId);

            modelBuilder.Entity<PlaylistItem>()
            .HasOptional(t => t.DataSource)
            .WithMany(d => d.Playlists)
            .HasForeignKey(t => t.DataSourceId);

            // playlist_field
            modelBuilder.Entity<PlaylistField>()
            .HasRequired(t => t.PlaylistItem)
            .WithMany(d => d.PlaylistFields)
            .HasForeignKey(t => t.PlaylistItemId);

            // playlist_probel
            modelBuilder.Entity<PlaylistProbel>()
            .HasRequired(t => t.PlaylistItem)
            .WithMany(d => d.PlaylistProbels)
            .HasForeignKey(t => t.PlaylistItemId);

            // The sports entities keep ObjectState out of the mapping in the same way as the
            // entities above.
            modelBuilder.Entity<Country>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<Club>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<League>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<Season>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<MatchStatus>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<Match>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<LeagueOption>().Ignore(t => t.ObjectState);
            modelBuilder.Entity<LeagueOptionMapping>().Ignore(t => t.ObjectState);
            
            // club
            modelBuilder.Entity<Club>()
            .HasRequired(t => t.Country)
            .WithMany(d => d.Clubs)
            .HasForeignKey(t => t.CountryId);
            // league
            modelBuilder.Entity<League>()
            .HasRequired(t => t.Country)
            .WithMany(d => d.Leagues)
            .HasForeignKey(t => t.CountryId);
            // season
            modelBuilder.Entity<Season>()
            .HasRequired(t => t.League)
            .WithMany(d => d.Seasons)
            .HasForeignKey(t => t.LeagueId);
            // match
            modelBuilder.Entity<Match>()
            .HasRequired(t => t.HomeClub)
            .WithMany(d => d.MatchesHome)
            .HasForeignKey(t => t.HomeClubId);

            // Match refers to Club twice. Pairing HomeClub with MatchesHome and AwayClub with
            // MatchesAway keeps the two relations and their key columns separate.
            modelBuilder.Entity<Match>()
            .HasRequired(t => t.AwayClub)
            .WithMany(d => d.MatchesAway)
            .HasForeignKey(t => t.AwayClubId);

            modelBuilder.Entity<Match>()
            .HasRequired(t => t.Status)
            .WithMany(d => d.Matches)
            .HasForeignKey(t => t.StatusId);
        }

        #endregion

        #region EF SaveChanges, ObjectStat <-> EntityState sync

        /// <summary>
        /// Pre-commit sync must run before base.SaveChanges, because that call decides from each
        /// entry's state whether to insert, update or delete. Post-commit sync then copies the
        /// resulting states back onto the entities.
        /// </summary>
        public override int SaveChanges()
        {
            this.SyncObjectsStatePreCommit();
            // The count returned is the base method's number of affected state entries.
            var changesAmount = base.SaveChanges();
            this.SyncObjectsStatePostCommit();

            return changesAmount;
        }

        /// <summary>
        /// Setting State on the entry of an untracked entity attaches it to this context in that
        /// state. This is how a detached entity is registered for saving. The entity must implement
        /// IObjectState, or the cast throws.
        /// </summary>
        public void SyncObjectState(Object entity)
        {
            Entry(entity).State = StateHelper.ConvertState(((IObjectState)entity).ObjectState);
        }
        private void SyncObjectsStatePreCommit()
        {
            // Runs over every tracked entry, including unchanged ones. The converted ObjectState
            // replaces whatever state Entity Framework detected, so a property edit is saved only
            // if the entity's ObjectState says so. Any tracked entity that does not implement
            // IObjectState makes the cast throw.
            foreach (var dbEntityEntry in ChangeTracker.Entries())
            {
                dbEntityEntry.State = StateHelper.ConvertState(((IObjectState)dbEntityEntry.Entity).ObjectState);
            }
        }
        /// <summary>
        /// After a successful save, added and modified entries become Unchanged and deleted ones
        /// leave the tracker. So this loop reaches only surviving entities, while a deleted entity
        /// keeps its old ObjectState. For example, an entity saved as an insert is written back
        /// with ConvertState of Unchanged.
        /// </summary>
        public void SyncObjectsStatePostCommit()
        {
            foreach (var dbEntityEntry in this.ChangeTracker.Entries())
            {
                ((IObjectState)dbEntityEntry.Entity).ObjectState = StateHelper.ConvertState(dbEntityEntry.State);
            }
        }

        #endregion
    }
}
