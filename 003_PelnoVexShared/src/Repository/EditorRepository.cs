/*
 * Serves as the data-access class behind a template editor. It reads lookup lists, and loads,
 * saves, duplicates and deletes templates along with their items, item styles and item animations.
 * Each method opens its own PelnoVexContext and disposes it before returning, so returned entities
 * belong to no live context. Save methods re-attach the objects they are passed and call
 * SyncObjectState, so each entity's ObjectState decides what SaveChanges writes. DuplicateTemplate
 * first loads the graph through GetTemplate and GetTemplateItems, each in its own context, then
 * adds the copies in a third context.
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
	public class EditorRepository
	{
		/// <summary>
		/// Returns only rows with IsActive set, as do the other lookup getters except GetUnitTypes.
		/// </summary>
		public List<Animation> GetAnimations()
		{
			using (var context = new PelnoVexContext())
			{
				return context.Animations.Where(t => t.IsActive).ToList();
			}
		}

		public List<Direction> GetDirections()
		{
			using (var context = new PelnoVexContext())
			{
				return context.Directions.Where(t => t.IsActive).ToList();
			}
		}

		public List<Module> GetModules()
		{
			using (var context = new PelnoVexContext())
			{
				return context.Modules.Where(t => t.IsActive).ToList();
			}
		}

		/// <summary>
		/// Has no IsActive filter, so every unit type is returned.
		/// </summary>
		public List<UnitType> GetUnitTypes()
		{
			using (var context = new PelnoVexContext())
			{
				return context.UnitTypes.ToList();
			}
		}

		public List<Font> GetFonts()
		{
			using (var context = new PelnoVexContext())
			{
				return context.Fonts.Where(t => t.IsActive).ToList();
			}
		}

		public List<FieldType> GetFieldTypes()
		{
			using (var context = new PelnoVexContext())
			{
				return context.FieldTypes.Where(t => t.IsActive).ToList();
			}
		}

		public List<Phase> GetPhases()
		{
			using (var context = new PelnoVexContext())
			{
				return context.Phases.Where(t => t.IsActive).ToList();
			}
		}

		public Template GetTemplate(string templateId)
		{
			using (var context = new PelnoVexContext())
			{
				// Font and Modules are loaded eagerly so they are filled in before the context is
				// disposed; yields null when no ID matches.
				return context.Templates.Include(t => t.Font).Include(t => t.Modules).SingleOrDefault(t => t.ID == templateId);
			}
		}

		public List<Template> GetTemplates(bool onlyActive, int? moduleId = null)
		{
			using (var context = new PelnoVexContext())
			{
				var templates = context.Templates.Include(t => t.Font).Include(t => t.Modules);

				// Filters are composed on the query and nothing runs until ToList, so the database
				// applies both filters and the ordering in one query; for example onlyActive true
				// with moduleId 3 yields the active templates linked to module 3, sorted by name.
				if (moduleId.HasValue)
				{
					templates = templates.Where(t => t.Modules.Any(m => m.ID == moduleId.Value));
				}

				if (onlyActive)
				{
					templates = templates.Where(t => t.IsActive);
				}

				return templates.OrderBy(t => t.Name).ToList();
			}
		}

		/// <summary>
		/// True when a different template already has this name, so a template being edited does
		/// not clash with its own stored name.
		/// </summary>
		public bool CheckTemplateName(Template template)
		{
			using (var context = new PelnoVexContext())
			{
				return context.Templates.Any(t => t.ID != template.ID && t.Name == template.Name);
			}
		}

		/// <summary>
		/// Has no ID exclusion, so any existing template with the name counts as a clash.
		/// </summary>
		public bool CheckTemplateName(string templateName)
		{
			using (var context = new PelnoVexContext())
			{
				return context.Templates.Any(t => t.Name == templateName);
			}
		}

		public bool CheckTemplateFileName(Template template)
		{
			using (var context = new PelnoVexContext())
			{
				return context.Templates.Any(t => t.ID != template.ID && t.FileName == template.FileName);
			}
		}

		public bool CheckTemplateFileName(string templateFileName)
		{
			using (var context = new PelnoVexContext())
			{
				return context.Templates.Any(t => t.FileName == templateFileName);
			}
		}

		public void SaveTemplate(Template template)
		{
			using (var context = new PelnoVexContext())
			{
				// Clearing Font keeps the loaded font object out of the graph that Attach brings
				// into the context; Modules is left as passed.
				template.Font = null;

				context.Templates.Attach(template);
				context.SyncObjectState(template);
				context.SaveChanges();
			}
		}

		public void SaveTemplateModules(string templateId, List<int> moduleIds)
		{
			using (var context = new PelnoVexContext())
			{
				// Single throws if the ID is not found.
				var template = context.Templates.Include(t => t.Modules).Single(t => t.ID == templateId);

				// Only active modules can be linked; Single below throws for any requested ID that
				// is missing from this list.
				var modules = context.Modules.Where(t => t.IsActive).ToList();

				// Removes entries from the end so the remaining indices stay valid, then re-adds
				// the requested set; links {1,2} with moduleIds [2,5] end as {2,5} after
				// SaveChanges.
				for (var i = template.Modules.Count - 1; i >= 0; i--)
				{
					template.Modules.RemoveAt(i);
				}

				foreach (var item in moduleIds)
				{
					template.Modules.Add(modules.Single(t => t.ID == item));
				}

				context.SaveChanges();
			}
		}

		public void DeleteTemplate(string templateId)
		{
			using (var context = new PelnoVexContext())
			{
				var template = context.Templates.Single(t => t.ID == templateId);

				var templateItems = context.TemplateItems.Include(t => t.ItemStyles).Include(t => t.ItemAnimations)
					.Where(t => t.TemplateId == templateId).OrderBy(t => t.Order).ToList();

				// Each item's styles and animations are marked Deleted along with the item, and
				// the template is marked last, so everything is written by the single SaveChanges.
				foreach (var item in templateItems)
				{
					item.ItemStyles.ForEach(t => t.ObjectState = ObjectState.Deleted);
					item.ItemAnimations.ForEach(t => t.ObjectState = ObjectState.Deleted);
					item.ObjectState = ObjectState.Deleted;

					context.TemplateItems.Attach(item);
					context.SyncObjectState(item);
				}

				template.ObjectState = ObjectState.Deleted;

				context.Templates.Attach(template);
				context.SyncObjectState(template);
				context.SaveChanges();
			}
		}

		public string DuplicateTemplate(string templateId, string templateName, string templateFileName)
		{
			// Both loads run in their own disposed contexts, so the returned objects can be given
			// new IDs and added as new rows.
			var template = GetTemplate(templateId);
			var templateItems = GetTemplateItems(templateId);

			var templateItemOldNewIds = new List<(string oldId, string newId)>();

			using (var context = new PelnoVexContext())
			{
				template.ObjectState = ObjectState.Added;
				template.ID = Guid.NewGuid().ToString();
				template.Name = templateName;
				template.FileName = templateFileName;

				context.Templates.Add(template);
				context.SyncObjectState(template);

				// All new IDs are assigned and recorded before any ParentId is remapped, because a
				// parent may come after its child in Order.
				foreach (var item in templateItems)
				{
					var newId = Guid.NewGuid().ToString();
					templateItemOldNewIds.Add((item.ID, newId));
					item.ID = newId;
				}

				foreach (var item in templateItems)
				{
					item.ObjectState = ObjectState.Added;
					item.TemplateId = template.ID;

					if (!string.IsNullOrEmpty(item.ParentId))
					{
						// Maps the old parent ID to its new one; if item B has ParentId "a1" and
						// the pairs hold (a1, n1), B ends with ParentId n1.
						item.ParentId = templateItemOldNewIds.Single(t => item.ParentId == t.oldId).newId;
					}

					// Runs after the item's ID was replaced, so styles and animations get fresh
					// IDs and point at the item's new ID.
					item.ItemStyles.ForEach(t => t.ObjectState = ObjectState.Added);
					item.ItemStyles.ForEach(t => t.ID = Guid.NewGuid().ToString());
					item.ItemStyles.ForEach(t => t.TemplateItemId = item.ID);

					item.ItemAnimations.ForEach(t => t.ObjectState = ObjectState.Added);
					item.ItemAnimations.ForEach(t => t.ID = Guid.NewGuid().ToString());
					item.ItemAnimations.ForEach(t => t.TemplateItemId = item.ID);

					context.TemplateItems.Add(item);
					context.SyncObjectState(item);
				}

				context.SaveChanges();

				// The caller receives the GUID string of the new copy.
				return template.ID;
			}
		}

		public TemplateItem GetTemplateItem(string templateItemId)
		{
			using (var context = new PelnoVexContext())
			{
				// No related data is included, and the result is null when nothing matches.
				return context.TemplateItems.SingleOrDefault(t => t.ID == templateItemId);
			}
		}

		public List<TemplateItem> GetTemplateItems(string templateId)
		{
			using (var context = new PelnoVexContext())
			{
				// Loads each item's Direction and styles, and for every animation its Phase and
				// Animation, ordered by Order.
				return context.TemplateItems.Include(t => t.Direction).Include(t => t.ItemStyles)
					.Include(t => t.ItemAnimations.Select(x => x.Phase)).Include(t => t.ItemAnimations.Select(x => x.Animation))
					.Where(t => t.TemplateId == templateId).OrderBy(t => t.Order).ToList();
			}
		}

		public void SaveTemplateItem(TemplateItem item)
		{
			using (var context = new PelnoVexContext())
			{
				// Clearing these reference objects keeps them out of the graph that Attach brings
				// in, so only the item, its styles and its animations are attached.
				item.Direction = null;
				item.ItemAnimations.ForEach(a => a.Animation = null);
				item.ItemAnimations.ForEach(a => a.Phase = null);

				context.TemplateItems.Attach(item);
				context.SyncObjectState(item);
				context.SaveChanges();
			}
		}

		public void SaveTemplateItems(List<TemplateItem> items)
		{
			using (var context = new PelnoVexContext())
			{
				// References are cleared on every item before any is attached, and one SaveChanges
				// then writes the whole batch.
				foreach (var item in items)
				{
					item.Direction = null;
					item.ItemAnimations.ForEach(a => a.Animation = null);
					item.ItemAnimations.ForEach(a => a.Phase = null);
				}

				foreach (var item in items)
				{
					context.TemplateItems.Attach(item);
					context.SyncObjectState(item);
				}

				context.SaveChanges();
			}
		}

		public TemplateItemStyle GetTemplateItemStyle(string id)
		{
			using (var context = new PelnoVexContext())
			{
				// Null when no style has this ID.
				return context.TemplateItemStyles.SingleOrDefault(t => t.ID == id);
			}
		}

		public void SaveTemplateItemStyle(TemplateItemStyle item)
		{
			using (var context = new PelnoVexContext())
			{
				context.TemplateItemStyles.Attach(item);
				context.SyncObjectState(item);
				context.SaveChanges();
			}
		}

		/// <summary>
		/// Attaches each style in turn and writes them all with a single SaveChanges.
		/// </summary>
		public void SaveTemplateItemStyles(List<TemplateItemStyle> items)
		{
			using (var context = new PelnoVexContext())
			{
				foreach (var item in items)
				{
					context.TemplateItemStyles.Attach(item);
					context.SyncObjectState(item);
				}

				context.SaveChanges();
			}
		}

		public TemplateItemAnimation GetTemplateItemAnimation(string id)
		{
			using (var context = new PelnoVexContext())
			{
				// Null when no animation has this ID.
				return context.TemplateItemAnimations.SingleOrDefault(t => t.ID == id);
			}
		}

		public void SaveTemplateItemAnimation(TemplateItemAnimation item)
		{
			using (var context = new PelnoVexContext())
			{
				context.TemplateItemAnimations.Attach(item);
				context.SyncObjectState(item);
				context.SaveChanges();
			}
		}

		/// <summary>
		/// Attaches each animation in turn and writes them all with a single SaveChanges.
		/// </summary>
		public void SaveTemplateItemAnimations(List<TemplateItemAnimation> items)
		{
			using (var context = new PelnoVexContext())
			{
				foreach (var item in items)
				{
					context.TemplateItemAnimations.Attach(item);
					context.SyncObjectState(item);
				}

				context.SaveChanges();
			}
		}
	}
}
