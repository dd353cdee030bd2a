/*
 * Moves a template and everything attached to it between the database and a JSON file. Export
 * reads the template, its font, its items and each item's styles and animations through
 * EditorRepository and flattens them into one TemplateExportDto. Styles and animations go into
 * top-level lists tied to items by TemplateItemId, and modules are kept as IDs. Import walks the
 * DTO in dependency order: font, template, items, styles, animations, then module links, so each
 * saved row can refer to one stored before it. Each entity except the font is looked up by its
 * exported ID and saved as Added when absent or Modified when present, so importing the same file
 * twice updates rows instead of duplicating them.
 */
using PelnoVex.Shared.DTOs;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PelnoVex.Shared.Services
{
    public class ImportExportService
    {
        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly EditorRepository editorRepository = new EditorRepository();

        public void ExportTemplateToFile(string templateId)
        {
            TemplateExportDto dto = ExportTemplate(templateId);
            // The file path is relative to the current working directory, where the program creates
            // its Exports folder, and that folder is opened next. The template name becomes the
            // file name.
            File.WriteAllText(Path.Combine("Exports", $"{dto.Template.Name}.json"), JsonConvert.SerializeObject(dto));
            var path = Path.GetFullPath("Exports");
            // UseShellExecute passes the folder path to the operating system, which opens it in
            // its file browser. A folder cannot be launched as a plain process.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        private TemplateExportDto ExportTemplate(string templateId)
        {
            var result = new TemplateExportDto();
            var template = editorRepository.GetTemplate(templateId);

            // If no template has that ID, the DTO is returned with only its default members, and
            // no items are read.
            if (template == null) return result;

            result.Template = new TemplateDto()
            {
                ID = template.ID,
                Name = template.Name,
                FileName = template.FileName,
                AlignTypeId = template.AlignTypeId,
                AlignMargin = template.AlignMargin,
                LeftMargin = template.LeftMargin,
                RightMargin = template.RightMargin,
                OtherMargin = template.OtherMargin,
                UnitTypeId = template.UnitTypeId,
                FontSize = template.FontSize,
                Duration = template.Duration
            };

            // Only the font's name, HTML value and file path go into the export; its ID does not,
            // so import matches fonts by name.
            result.Font = new FontDto
            {
                Name = template.Font.Name,
                HtmlValue = template.Font.HtmlValue,
                FilePath = template.Font.FilePath
            };

            // Items are fetched separately from the template. Each item's ItemStyles and
            // ItemAnimations are read from the item as returned.
            var templateItems = editorRepository.GetTemplateItems(templateId);

            foreach (var item in templateItems)
            {
                result.Items.Add(new TemplateItemDto()
                {
                    ID = item.ID,
                    TemplateId = item.TemplateId,
                    ParentId = item.ParentId,
                    Order = item.Order,
                    Name = item.Name,
                    FieldName = item.FieldName,
                    FieldTypeId = item.FieldTypeId,
                    DirectionId = item.DirectionId,
                    TemplateWeight = item.TemplateWeight,
                    TemplateText = item.TemplateText
                });

                foreach (var itemStyle in item.ItemStyles)
                {
                    result.Styles.Add(new TemplateItemStyleDto()
                    {
                        ID = itemStyle.ID,
                        TemplateItemId = itemStyle.TemplateItemId,
                        PropertyName = itemStyle.PropertyName,
                        PropertyValue = itemStyle.PropertyValue,
                        Preset = itemStyle.Preset
                    });
                }

                foreach (var itemAnimation in item.ItemAnimations)
                {
                    result.Animations.Add(new TemplateItemAnimationDto()
                    {
                        ID = itemAnimation.ID,
                        TemplateItemId = itemAnimation.TemplateItemId,
                        PhaseId = itemAnimation.PhaseId,
                        AnimationId = itemAnimation.AnimationId,
                        Duration = itemAnimation.Duration,
                        Delay = itemAnimation.Delay,
                    });
                }
            }

            // Modules are exported as bare IDs, with no module details in the file.
            result.Modules.AddRange(template.Modules.Select(t => t.ID));

            return result;
        }

        public void ImportTemplateFromFile(string path)
        {
            // Empty file text or the JSON literal null deserializes to null, and then nothing is
            // imported.
            var dto = JsonConvert.DeserializeObject<TemplateExportDto>(File.ReadAllText(path));

            if (dto != null)
            {
                ImportTemplate(dto);
            }
        }

        private void ImportTemplate(TemplateExportDto data)
        {
            var fonts = editorRepository.GetFonts();

            // Fonts are matched by exact name. A matching font has its HTML value and file path
            // overwritten with the file's values, and a missing font is created as active.
            var font = fonts.FirstOrDefault(t => t.Name == data.Font.Name);

            if (font == null)
            {
                font = new Font() { ObjectState = ObjectState.Added, Name = data.Font.Name, IsActive = true };
            }
            else
            {
                font.ObjectState = ObjectState.Modified;
            }

            font.HtmlValue = data.Font.HtmlValue;
            font.FilePath = data.Font.FilePath;
            // The result of SaveFont replaces the local font because its ID is what the template's
            // FontId is set to below.
            font = systemRepository.SaveFont(font);

            //save template
            var template = editorRepository.GetTemplate(data.Template.ID);

            if (template == null)
            {
                // A new template keeps the exported ID instead of getting a new one, so the items,
                // styles and animations in the file still point at it.
                template = new Template() { ObjectState = ObjectState.Added, ID = data.Template.ID };
            }
            else
            {
                template.ObjectState = ObjectState.Modified;
            }

            template.Name = data.Template.Name;
            template.FileName = data.Template.FileName;
            template.AlignTypeId = data.Template.AlignTypeId;
            template.AlignMargin = data.Template.AlignMargin;
            template.LeftMargin = data.Template.LeftMargin;
            template.RightMargin = data.Template.RightMargin;
            template.OtherMargin = data.Template.OtherMargin;
            template.UnitTypeId = data.Template.UnitTypeId;
            template.FontId = font.ID;
            template.FontSize = data.Template.FontSize;
            template.Duration = data.Template.Duration;
            editorRepository.SaveTemplate(template);

            //save template items
            foreach (var item in data.Items)
            {
                var templateItem = editorRepository.GetTemplateItem(item.ID);

                if (templateItem == null)
                {
                    // TemplateId is set only when the item is created. An existing item with this
                    // ID keeps its current template even if the file names another.
                    templateItem = new TemplateItem() { ObjectState = ObjectState.Added, ID = item.ID, TemplateId = item.TemplateId };
                }
                else
                {
                    templateItem.ObjectState = ObjectState.Modified;
                }

                templateItem.ParentId = item.ParentId;
                templateItem.Order = item.Order;
                templateItem.Name = item.Name;
                templateItem.FieldName = item.FieldName;
                templateItem.FieldTypeId = item.FieldTypeId;
                templateItem.DirectionId = item.DirectionId;
                templateItem.TemplateWeight = item.TemplateWeight;
                templateItem.TemplateText = item.TemplateText;
                // Items in the database that the file does not list are left untouched, because
                // this loop only adds or updates.
                editorRepository.SaveTemplateItem(templateItem);
            }

            //save template item styles
            foreach (var item in data.Styles)
            {
                var templateItemStyle = editorRepository.GetTemplateItemStyle(item.ID);

                if (templateItemStyle == null)
                {
                    // As with items, TemplateItemId is taken from the file only for a new style.
                    templateItemStyle = new TemplateItemStyle() { ObjectState = ObjectState.Added, ID = item.ID, TemplateItemId = item.TemplateItemId };
                }
                else
                {
                    templateItemStyle.ObjectState = ObjectState.Modified;
                }

                templateItemStyle.PropertyName = item.PropertyName;
                templateItemStyle.PropertyValue = item.PropertyValue;
                templateItemStyle.Preset = item.Preset;
                editorRepository.SaveTemplateItemStyle(templateItemStyle);
            }

            //save template item animations
            foreach (var item in data.Animations)
            {
                var templateItemAnimation = editorRepository.GetTemplateItemAnimation(item.ID);

                if (templateItemAnimation == null)
                {
                    // As with styles, an existing animation keeps its TemplateItemId. Only its
                    // phase, animation, duration and delay are updated.
                    templateItemAnimation = new TemplateItemAnimation() { ObjectState = ObjectState.Added, ID = item.ID, TemplateItemId = item.TemplateItemId };
                }
                else
                {
                    templateItemAnimation.ObjectState = ObjectState.Modified;
                }

                templateItemAnimation.PhaseId = item.PhaseId;
                templateItemAnimation.AnimationId = item.AnimationId;
                templateItemAnimation.Duration = item.Duration;
                templateItemAnimation.Delay = item.Delay;
                editorRepository.SaveTemplateItemAnimation(templateItemAnimation);
            }

            // Module links are saved last, keyed by the template's ID, which for a new template is
            // the exported one.
            editorRepository.SaveTemplateModules(template.ID, data.Modules);
        }
    }
}
