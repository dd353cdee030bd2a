/*
 * A WPF user control for editing templates: their fields and module links, their tree of items,
 * and each item's free styles and animations. Choosing a template in the list calls ShowTemplate.
 * That fills the fields, rebuilds the module checklist and calls ReloadItems, which rebuilds the
 * tree and hands the chosen node's ID to ShowItem. Four fields hold the shared state:
 * selectedTemplate, modules, templateItems and selectedItem. GetBranch, GetNextOrder and the move
 * window search templateItems, so it must be read again after every save. Every handler catches
 * exceptions, logs them and shows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Windows.Editor;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Html5;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;

namespace PelnoVex.Manager.Views.Editor
{
    /// <summary>
    /// Templates with their own fields, their item tree and the styles and animations of the
    /// selected item. Each change is saved at once, and the items are read again after every
    /// dialog, since the save methods clear the navigations that the tree, the lists and the HTML
    /// need.
    /// </summary>
    public partial class EditorView : UserControl
    {
        /// <summary>
        /// One repository instance serves every read and write this view makes.
        /// </summary>
        private readonly EditorRepository editorRepository = new EditorRepository();
        /// <summary>
        /// Builds the HTML that Test and Upload write out.
        /// </summary>
        private readonly HtmlDocument htmlDocument = new HtmlDocument();
        private readonly ImportExportService importExportService = new ImportExportService();

        /// <summary>
        /// The template in the fields: a stored one, or a new one (Added) until Save stores it.
        /// </summary>
        private Template selectedTemplate;
        /// <summary>
        /// The full module list from the last ShowTemplate call; IsChecked marks the modules linked
        /// to selectedTemplate, and SaveTemplate_Click stores the IDs of the checked ones.
        /// </summary>
        private List<Module> modules;
        /// <summary>
        /// The flat item list of selectedTemplate as ReloadItems last read it. It starts empty, so
        /// ShowItem finds nothing before the first load.
        /// </summary>
        private List<TemplateItem> templateItems = new List<TemplateItem>();
        /// <summary>
        /// The element of templateItems whose ID the tree selection carries, or null when the tree
        /// is empty. The dialogs change this object in place.
        /// </summary>
        private TemplateItem selectedItem;

        /// <summary>
        /// Loads all templates, active or not, and shows the first one.
        /// </summary>
        public EditorView()
        {
            InitializeComponent();
            // Unit types are read once; fonts are read again for each template.
            cmbUnitTypes.ItemsSource = editorRepository.GetUnitTypes();
            // The combo holds the enum values themselves, so SelectedItem is a boxed AlignType
            // that the save casts to an int.
            cmbAlign.ItemsSource = Enum.GetValues(typeof(AlignType));
            // With a null ID the first template is shown, or a blank new one when there are none.
            ReloadTemplates(null);
        }

        /// <summary>
        /// The template is read again by its ID instead of using the list entry, so the fields show
        /// what is stored, modules included.
        /// </summary>
        private void lbTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection does nothing, so a new template that NewTemplate placed in the
                // fields stays there.
                if (lbTemplates.SelectedItem is Template template)
                {
                    UiHelper.SetBusyState();
                    ShowTemplate(editorRepository.GetTemplate(template.ID));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void AddTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NewTemplate();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Name and file name must be given and used by no other template. A new template is stored
        /// with its root item, since every document needs exactly one.
        /// </summary>
        private void SaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The values are trimmed before the checks, so a name of only spaces counts as
                // empty and the uniqueness checks compare the trimmed text.
                selectedTemplate.Name = txtName.Text.Trim();
                selectedTemplate.FileName = txtFileName.Text.Trim();

                // A font is required because FontId is cast to a plain int below; the numeric
                // boxes may stay empty and are stored as null.
                if (string.IsNullOrEmpty(selectedTemplate.Name) || string.IsNullOrEmpty(selectedTemplate.FileName) || cmbFonts.SelectedValue == null)
                {
                    UiHelper.ShowWarning("Enter name, file name and font, please.", "Warning");
                    return;
                }
                if (editorRepository.CheckTemplateName(selectedTemplate))
                {
                    UiHelper.ShowWarning("Template with name " + selectedTemplate.Name + " already exists, template name must be unique.", "Warning");
                    return;
                }
                if (editorRepository.CheckTemplateFileName(selectedTemplate))
                {
                    UiHelper.ShowWarning("Template with file name " + selectedTemplate.FileName + " already exists, template file name must be unique.", "Warning");
                    return;
                }

                // IsChecked is a bool?, so an undecided check box counts as inactive.
                selectedTemplate.IsActive = chkActive.IsChecked == true;
                selectedTemplate.FontId = (int)cmbFonts.SelectedValue;
                // An empty numeric box gives null here.
                selectedTemplate.FontSize = (int?)numFontSize.Value;
                selectedTemplate.UnitTypeId = (int?)cmbUnitTypes.SelectedValue;
                // The first cast unboxes the selected item to AlignType?, the second turns it into
                // an int?; with nothing selected both give null.
                selectedTemplate.AlignTypeId = (int?)(AlignType?)cmbAlign.SelectedItem;
                selectedTemplate.AlignMargin = (int?)numAlignMargin.Value;
                selectedTemplate.LeftMargin = (int?)numLeftMargin.Value;
                selectedTemplate.RightMargin = (int?)numRightMargin.Value;
                selectedTemplate.OtherMargin = (int?)numOtherMargin.Value;
                selectedTemplate.Duration = (int?)numDuration.Value;

                // Taken before saving, so the root item is added only for a template that was new
                // when the click began.
                var isNew = selectedTemplate.ObjectState == ObjectState.Added;
                if (!isNew)
                {
                    // A stored template is marked Modified so the repository saves it as an
                    // update.
                    selectedTemplate.ObjectState = ObjectState.Modified;
                }

                UiHelper.SetBusyState();
                editorRepository.SaveTemplate(selectedTemplate);
                // Only the IDs of checked modules are passed; with none checked the list is empty.
                editorRepository.SaveTemplateModules(selectedTemplate.ID, modules.Where(t => t.IsChecked).Select(t => t.ID).ToList());
                if (isNew)
                {
                    // The root has no ParentId, takes the template's name and keeps the default
                    // Order of 0.
                    editorRepository.SaveTemplateItem(new TemplateItem { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateId = selectedTemplate.ID, Name = selectedTemplate.Name });
                }

                // Selecting the saved template reads it again, along with its items.
                ReloadTemplates(selectedTemplate.ID);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Deletes the template with its items, their styles and animations.
        /// </summary>
        private void DeleteTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Confirm())
                {
                    UiHelper.SetBusyState();
                    editorRepository.DeleteTemplate(selectedTemplate.ID);
                    // Shows the first remaining template, or a blank new one when none remain.
                    ReloadTemplates(null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// The window stores the copy itself; the copy is selected afterwards.
        /// </summary>
        private void DuplicateTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var w = new DuplicateTemplateWindow(selectedTemplate);
                if (w.ShowDialog() == true)
                {
                    ReloadTemplates(w.TemplateId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Opens the stored template in the browser as a test document, which plays at once and
        /// stops after the template's duration.
        /// </summary>
        private void Test_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UiHelper.SetBusyState();
                // The template is read from storage, so edits that are still only in the fields
                // are not part of the test.
                var template = editorRepository.GetTemplate(selectedTemplate.ID);
                FileHelper.CreateAndOpenTestFile(htmlDocument.GetDocument(template, editorRepository.GetTemplateItems(template.ID), true));
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Writes the stored template's document into the templates folder of every active
        /// channel, after asking when the file is already on some of them.
        /// </summary>
        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var template = editorRepository.GetTemplate(selectedTemplate.ID);
                // Returns the channels that already hold the file; the question is asked only when
                // there is at least one.
                var channels = FileHelper.UploadCheck(template);
                if (channels.Count > 0 && MessageBox.Show("The template file already exists on " + string.Join(", ", channels) + ". Overwrite it?", "Upload",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                UiHelper.SetBusyState();
                // Without the test flag the stored document is the normal one.
                FileHelper.Upload(template, htmlDocument.GetDocument(template, editorRepository.GetTemplateItems(template.ID)));
                UiHelper.ShowInfo("Template uploaded.", "Upload");
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UiHelper.SetBusyState();
                // Only the ID is passed, so edits not yet saved in the fields play no part.
                importExportService.ExportTemplateToFile(selectedTemplate.ID);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog { Filter = "Template (*.json)|*.json" };
                if (dialog.ShowDialog() == true)
                {
                    UiHelper.SetBusyState();
                    importExportService.ImportTemplateFromFile(dialog.FileName);
                    // The current template stays selected. If it was an unsaved new one, its ID is
                    // not in the list and the first template is shown instead.
                    ReloadTemplates(selectedTemplate.ID);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void tvItems_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Tree nodes carry the item ID in Tag; with no node selected, ShowItem gets null
                // and clears selectedItem.
                ShowItem((tvItems.SelectedItem as TreeViewItem)?.Tag as string);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// The new item goes last under the selected one; it may take a direction and a weight,
        /// like every item but the root.
        /// </summary>
        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens when the tree is empty, since a new item needs a parent.
                if (selectedItem != null)
                {
                    // Added state and a fresh Guid make the save insert the item; ReloadItems then
                    // selects it by that ID.
                    var item = new TemplateItem
                    {
                        ObjectState = ObjectState.Added,
                        ID = Guid.NewGuid().ToString(),
                        TemplateId = selectedTemplate.ID,
                        ParentId = selectedItem.ID,
                        Order = GetNextOrder(selectedItem.ID),
                        HasDirectionId = true,
                        HasTemplateWeight = true
                    };
                    // On cancel nothing is saved, and the item never joined templateItems.
                    if (new ItemEditWindow(item).ShowDialog() == true)
                    {
                        UiHelper.SetBusyState();
                        editorRepository.SaveTemplateItem(item);
                        ReloadItems(item.ID);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void EditItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem != null)
                {
                    // The window changes selectedItem in place; EditSelectedItem then saves it or
                    // discards the change.
                    EditSelectedItem(new ItemEditWindow(selectedItem));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Deletes the selected item with every item below it and their styles and animations. The
        /// root stays, since every document needs it.
        /// </summary>
        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem == null)
                {
                    return;
                }
                // The root is the only item without a ParentId.
                if (selectedItem.ParentId == null)
                {
                    UiHelper.ShowWarning("The root item cannot be deleted.", "Warning");
                    return;
                }
                if (Confirm())
                {
                    // Every item in the branch, with its styles and animations, is marked Deleted,
                    // so a single SaveTemplateItems call receives the whole branch.
                    var branch = GetBranch(selectedItem);
                    foreach (var item in branch)
                    {
                        item.ItemStyles.ForEach(t => t.ObjectState = ObjectState.Deleted);
                        item.ItemAnimations.ForEach(t => t.ObjectState = ObjectState.Deleted);
                        item.ObjectState = ObjectState.Deleted;
                    }

                    UiHelper.SetBusyState();
                    editorRepository.SaveTemplateItems(branch);
                    // The in-memory item still holds its ParentId, so the parent is selected after
                    // the reload.
                    ReloadItems(selectedItem.ParentId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Moves the selected item, with the items below it, last under the item chosen in the
        /// tree window. An item cannot go under itself or anything below it; the root therefore
        /// never moves.
        /// </summary>
        private void MoveItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem == null)
                {
                    return;
                }
                // The window lists every item, including those in the moved branch; the check
                // below rejects such a choice.
                var w = new TemplateTreeWindow(templateItems);
                if (w.ShowDialog() == true)
                {
                    // For example, moving A with its child B under B gives the branch {A, B},
                    // which contains B. The root's branch holds every item, so every target is
                    // rejected.
                    if (GetBranch(selectedItem).Contains(w.Item))
                    {
                        UiHelper.ShowWarning("Select an item outside the moved one, please.", "Warning");
                        return;
                    }

                    selectedItem.ParentId = w.Item.ID;
                    // The moved item already carries the new ParentId at this point, so its own
                    // old Order also enters the maximum; the result is still above every sibling.
                    selectedItem.Order = GetNextOrder(w.Item.ID);
                    selectedItem.ObjectState = ObjectState.Modified;
                    SaveSelectedItem();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Text_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem != null)
                {
                    // The windows that edit sizes get the template's unit type.
                    EditSelectedItem(new TextWindow(selectedItem, selectedTemplate.UnitTypeId));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Background_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem != null)
                {
                    EditSelectedItem(new ColorWindow(selectedItem));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Border_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem != null)
                {
                    EditSelectedItem(new BorderWindow(selectedItem, selectedTemplate.UnitTypeId));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Padding_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem != null)
                {
                    // The same window edits padding or margin; the preset type passed in decides
                    // which.
                    EditSelectedItem(new PaddingWindow(selectedItem, selectedTemplate.UnitTypeId, PresetType.Padding));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Margin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem != null)
                {
                    EditSelectedItem(new PaddingWindow(selectedItem, selectedTemplate.UnitTypeId, PresetType.Margin));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void PositionSize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem != null)
                {
                    EditSelectedItem(new PositionSizeWindow(selectedItem, selectedTemplate.UnitTypeId));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// A free style, outside the presets; it joins the item before the dialog opens and is
        /// dropped again when the dialog is cancelled.
        /// </summary>
        private void AddStyle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem != null)
                {
                    var w = new StyleEditWindow();
                    // The new style points at the item and joins its list, so SaveSelectedItem
                    // stores it together with the item.
                    w.ItemStyle.TemplateItemId = selectedItem.ID;
                    selectedItem.ItemStyles.Add(w.ItemStyle);
                    EditSelectedItem(w);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void EditStyle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid holds only free styles that are not deleted, as ShowItem filters them.
                if (dgStyles.SelectedItem is TemplateItemStyle style)
                {
                    EditSelectedItem(new StyleEditWindow(style));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void DeleteStyle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgStyles.SelectedItem is TemplateItemStyle style && Confirm())
                {
                    // The style is marked Deleted rather than removed from the list, so the
                    // repository still receives it when the item is saved.
                    style.ObjectState = ObjectState.Deleted;
                    SaveSelectedItem();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Like a free style, the new animation joins the item before the dialog opens.
        /// </summary>
        private void AddAnimation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectedItem != null)
                {
                    var w = new AnimationEditWindow();
                    // The new animation points at the item and joins its list, so SaveSelectedItem
                    // stores it together with the item.
                    w.ItemAnimation.TemplateItemId = selectedItem.ID;
                    selectedItem.ItemAnimations.Add(w.ItemAnimation);
                    EditSelectedItem(w);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void EditAnimation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgAnimations.SelectedItem is TemplateItemAnimation animation)
                {
                    EditSelectedItem(new AnimationEditWindow(animation));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void DeleteAnimation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgAnimations.SelectedItem is TemplateItemAnimation animation && Confirm())
                {
                    // Marked rather than removed, for the same reason as a deleted style.
                    animation.ObjectState = ObjectState.Deleted;
                    SaveSelectedItem();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Refills the list and selects the template with this ID, else the first one; with no
        /// template at all the fields wait for a new one.
        /// </summary>
        private void ReloadTemplates(string templateId)
        {
            var templates = editorRepository.GetTemplates(false);
            lbTemplates.ItemsSource = templates;
            // A null or unknown ID matches nothing, so the first template is chosen.
            lbTemplates.SelectedItem = templates.SingleOrDefault(t => t.ID == templateId) ?? templates.FirstOrDefault();
            // Setting SelectedItem leaves the showing of the template to
            // lbTemplates_SelectionChanged.
            if (lbTemplates.SelectedItem == null)
            {
                NewTemplate();
            }
        }

        private void NewTemplate()
        {
            // While a new template is being edited the list shows none selected; the selection
            // handler ignores null.
            lbTemplates.SelectedItem = null;
            // The ID is made at once, so Save can use it for the module links and the root item in
            // the same click.
            ShowTemplate(new Template { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString() });
        }

        /// <summary>
        /// Fonts and modules are read again for each template, so those added meanwhile are offered.
        /// </summary>
        private void ShowTemplate(Template template)
        {
            selectedTemplate = template;
            chkActive.IsChecked = template.IsActive;
            txtName.Text = template.Name;
            txtFileName.Text = template.FileName;
            cmbFonts.ItemsSource = editorRepository.GetFonts();
            cmbFonts.SelectedValue = template.FontId;
            numFontSize.Value = template.FontSize;
            cmbUnitTypes.SelectedValue = template.UnitTypeId;
            // Converts the stored int back to the enum so the combo can match it; null clears the
            // selection.
            cmbAlign.SelectedItem = (AlignType?)template.AlignTypeId;
            numAlignMargin.Value = template.AlignMargin;
            numLeftMargin.Value = template.LeftMargin;
            numRightMargin.Value = template.RightMargin;
            numOtherMargin.Value = template.OtherMargin;
            numDuration.Value = template.Duration;

            modules = editorRepository.GetModules();
            // A module is checked when its ID appears among the template's linked modules.
            modules.ForEach(t => t.IsChecked = template.Modules.Any(m => m.ID == t.ID));
            icModules.ItemsSource = modules;

            // A new template has nothing stored under its fresh ID, so its tree stays empty and
            // the item buttons do nothing until Save adds the root.
            ReloadItems(null);
        }

        /// <summary>
        /// Reads the template's items again and rebuilds the tree with the item of this ID
        /// selected, else the root. Direction and weight are offered as the HTML uses them: a
        /// direction on every item, a weight (flex) on every item but the root.
        /// </summary>
        private void ReloadItems(string itemId)
        {
            // Each read gives new objects, so older references, selectedItem among them, are
            // replaced in ShowItem.
            templateItems = editorRepository.GetTemplateItems(selectedTemplate.ID);
            templateItems.ForEach(t =>
            {
                t.HasDirectionId = true;
                // Only the root has a null ParentId, so it alone gets no weight.
                t.HasTemplateWeight = t.ParentId != null;
            });

            tvItems.Items.Clear();
            if (templateItems.Count > 0)
            {
                // The tree is built starting from parent null, which gives the root node with the
                // other items nested below it.
                var root = TreeViewHelper.FillTreeView(templateItems, null);
                tvItems.Items.Add(root);
                // An ID that is null or no longer present, such as a deleted item's, falls back to
                // the root.
                var node = FindNode(root, itemId) ?? root;
                node.IsSelected = true;
                // The ID is taken from the node so that ShowItem gets the item that is actually
                // selected.
                itemId = node.Tag as string;
            }
            // ShowItem also runs for an empty tree, where it sets selectedItem and both lists to
            // null.
            ShowItem(itemId);
        }

        /// <summary>
        /// The lists show the item's free styles (the presets have their own windows) and its
        /// animations.
        /// </summary>
        private void ShowItem(string itemId)
        {
            // A null or unknown ID leaves selectedItem null.
            selectedItem = templateItems.SingleOrDefault(t => t.ID == itemId);
            // The lists are copies, so the grids show later changes only when ShowItem runs again.
            dgStyles.ItemsSource = selectedItem?.ItemStyles.Where(t => !t.IsPreset && !t.IsDeleted).ToList();
            dgAnimations.ItemsSource = selectedItem?.ItemAnimations.Where(t => !t.IsDeleted).ToList();
        }

        /// <summary>
        /// Saves the selected item with its styles and animations after a true dialog result. The
        /// items are read again either way, which also drops what a cancelled dialog changed.
        /// </summary>
        private void EditSelectedItem(Window window)
        {
            if (window.ShowDialog() == true)
            {
                SaveSelectedItem();
            }
            else
            {
                // On cancel the items are read again from storage, so the in-place changes made by
                // the dialog are lost.
                ReloadItems(selectedItem.ID);
            }
        }

        /// <summary>
        /// Used directly by the handlers that have already changed the item, such as move and the
        /// style and animation deletes.
        /// </summary>
        private void SaveSelectedItem()
        {
            UiHelper.SetBusyState();
            editorRepository.SaveTemplateItem(selectedItem);
            ReloadItems(selectedItem.ID);
        }

        /// <summary>
        /// The item and every item below it, the item first.
        /// </summary>
        private List<TemplateItem> GetBranch(TemplateItem item)
        {
            var branch = new List<TemplateItem> { item };
            // The loop walks the list while it grows, so every level is added in turn. For
            // example, A with children B and C, where B has child D, gives [A, B, C, D].
            for (var i = 0; i < branch.Count; i++)
            {
                var parentId = branch[i].ID;
                branch.AddRange(templateItems.Where(t => t.ParentId == parentId));
            }
            return branch;
        }

        private int GetNextOrder(string parentId)
        {
            // Takes one more than the highest Order among the children, or 0 when there are none.
            // For example, orders 0 and 3 give 4; gaps are kept.
            return templateItems.Where(t => t.ParentId == parentId).Select(t => t.Order + 1).DefaultIfEmpty().Max();
        }

        private static TreeViewItem FindNode(TreeViewItem node, string itemId)
        {
            // A depth-first search: the node itself is checked first, then each child in turn, and
            // the first match is returned.
            if (node.Tag as string == itemId)
            {
                return node;
            }
            foreach (TreeViewItem child in node.Items)
            {
                var found = FindNode(child, itemId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static bool Confirm()
        {
            // Only Yes confirms; No returns false and nothing is deleted.
            return MessageBox.Show("Are you sure you want to delete selected record?", "Editor",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
