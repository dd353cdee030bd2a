/*
 * Reads and saves configuration entities: channels, data source types, data sources, fonts,
 * external templates, Probel servers, system parameters and image sequences. Each method opens its
 * own PelnoVexContext and disposes it before returning, so no context outlives a call. Reads run
 * the query with ToList inside the using block, so the returned entities are no longer tracked by
 * any context. Saves call Attach, then SyncObjectState, then SaveChanges on the entity passed in.
 * Lists are sorted by Name, except Probel servers, which are sorted by server address.
 */
using PelnoVex.Shared.Context;
using PelnoVex.Shared.Entities;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace PelnoVex.Shared.Repository
{
    public class SystemRepository
    {
        public List<ChannelConfig> GetChannels(bool onlyActive)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                // The query is deferred, so the optional filter becomes part of the database query
                // and runs only at ToList.
                var query = db.ChannelConfigs.AsQueryable();

                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive);
                }

                return query.OrderBy(t => t.Name).ToList();
            }
        }

        public void SaveChannel(ChannelConfig channel)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                // Attach adds the entity to the context in the Unchanged state. SaveChanges writes
                // nothing for it unless its state is changed first, which is why SyncObjectState
                // is called before saving.
                db.ChannelConfigs.Attach(channel);
                db.SyncObjectState(channel);
                db.SaveChanges();
            }
        }

        public List<DataSourceType> GetDataSourceTypes(bool? isFile = null, bool? isDatabase = null)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                var query = db.DataSourceTypes.AsQueryable();

                // A null filter is not applied. With both arguments null, every type is returned;
                // passing true and false keeps only types that are files and not databases.
                if (isFile.HasValue)
                {
                    query = query.Where(t => t.IsFile == isFile.Value);
                }
                if (isDatabase.HasValue)
                {
                    query = query.Where(t => t.IsDatabase == isDatabase.Value);
                }

                return query.OrderBy(t => t.Name).ToList();
            }
        }

        public List<DataSource> GetDataSources(bool onlyActive)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                // DataSourceType is loaded eagerly because the context is disposed before the
                // caller reads it. Lazy loading would fail once the context is gone.
                var query = db.DataSources.Include(t => t.DataSourceType).AsQueryable();

                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive);
                }

                return query.OrderBy(t => t.Name).ToList();
            }
        }

        public void SaveDataSource(DataSource dataSource)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                db.DataSources.Attach(dataSource);
                db.SyncObjectState(dataSource);
                db.SaveChanges();
            }
        }

        public List<Font> GetFonts(bool onlyActive)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                var query = db.Fonts.AsQueryable();

                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive);
                }

                return query.OrderBy(t => t.Name).ToList();
            }

        }

        public Font SaveFont(Font font)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                db.Fonts.Attach(font);
                db.SyncObjectState(font);
                db.SaveChanges();
                // The same instance is returned after SaveChanges, so any key values written back
                // during the save are visible to the caller.
                return font;
            }
        }

        public List<TemplateExternal> GetExternalTemplates(bool onlyActive)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                var query = db.TemplatesExternal.AsQueryable();

                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive);
                }

                return query.OrderBy(t => t.Name).ToList();
            }
        }

        public void SaveExternalTemplate(TemplateExternal externalTemplate)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                db.TemplatesExternal.Attach(externalTemplate);
                db.SyncObjectState(externalTemplate);
                db.SaveChanges();
            }
        }

        public List<ProbelServer> GetProbelServers(bool onlyActive)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                var query = db.ProbelServers.AsQueryable();

                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive);
                }

                // Servers are sorted by address because this type is listed by address, not by
                // name.
                return query.OrderBy(t => t.ServerAdress).ToList();
            }
        }

        public ProbelServer GetProbelServerById(int id)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                // Single throws if no server has this id, so callers must pass an existing id.
                return db.ProbelServers.Single(t => t.ID == id);
            }
        }

        public void SaveProbelServer(ProbelServer probelServer)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                db.ProbelServers.Attach(probelServer);
                db.SyncObjectState(probelServer);
                db.SaveChanges();
            }
        }

        public SystemParameter GetSystemParameter(string name)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                // Single throws unless exactly one parameter has this name. A missing name is an
                // error, not a null result.
                return db.SystemParameters.Single(t => t.Name == name);
            }
        }

        public void SaveSystemParameter(SystemParameter systemParameter)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                db.SystemParameters.Attach(systemParameter);
                db.SyncObjectState(systemParameter);
                db.SaveChanges();
            }
        }

        public List<ImageSequence> GetImageSequences(bool onlyActive)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                var query = db.ImageSequences.AsQueryable();

                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive);
                }

                return query.OrderBy(t => t.Name).ToList();
            }
        }

        public void SaveImageSequence(ImageSequence imageSequence)
        {
            using (PelnoVexContext db = new PelnoVexContext())
            {
                db.ImageSequences.Attach(imageSequence);
                db.SyncObjectState(imageSequence);
                db.SaveChanges();
            }
        }
    }
}
