/*
 * Edits an existing template item's name, text, optional dynamic field, direction and weight in a
 * dialog. The constructor marks the item Modified if needed and fills the form. The field type
 * combo switches the text box between typed text and an image path chosen with a file dialog. Save
 * checks that a dynamic field has both a type and a name, then writes the form back into Item and
 * returns true without persisting anything.
 */
using System;
using System.Linq;
using System.Windows;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using Microsoft.Win32;
using System.IO;

namespace PelnoVex.Manager.Windows.Editor;

/// <summary>
/// Interaction logic for ItemEditWindow.xaml
/// </summary>
public partial class ItemEditWindow
{
    public TemplateItem Item { get; set; }

    private readonly EditorRepository _editorRepository = new EditorRepository();

    public ItemEditWindow(TemplateItem item)
    {
        InitializeComponent();
        Title = "Edit item";

        Item = item;

        // An Added item keeps its state, so only an unchanged item becomes Modified.
        if (Item.ObjectState == PelnoVex.Shared.Infrastructure.ObjectState.Unchanged)
        {
            Item.ObjectState = PelnoVex.Shared.Infrastructure.ObjectState.Modified;
        }

        SetDetails();
    }

    private void cmbFieldTypes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        try
        {
            // Resets to text mode first, so that leaving the Image type re-enables typing and
            // disables browsing.
            txtTemplateItemText.IsEnabled = true;
            btnPath.IsEnabled = false;

            if (cmbFieldTypes.SelectedItem is FieldType fieldType)
            {
                // The image field type takes a file path instead of typed text, so the text box is
                // disabled and the browse button enabled.
                if (fieldType.ID == (int)PelnoVex.Shared.Enums.FieldType.Image)
                {
                    txtTemplateItemText.IsEnabled = false;
                    btnPath.IsEnabled = true;
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogException(ex);
            UiHelper.ShowException(ex);
        }
    }

    private void btnPath_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var dialog = new OpenFileDialog();

            if (dialog.ShowDialog() == true)
            {
                // Turns the chosen path into one relative to the Images folder under the
                // application directory. For example, with base C:\App\ the file
                // C:\App\Images\logo.png becomes \logo.png, and the next step trims it to
                // logo.png. The match is case-sensitive, so a file anywhere else keeps its full
                // path.
                var text = dialog.FileName.Replace(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images"), string.Empty);

                if (text.StartsWith("\\"))
                {
                    text = text.Substring(1);
                }

                txtTemplateItemText.Text = text;
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogException(ex);
            UiHelper.ShowException(ex);
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The field type and name are required only when the dynamic field box is checked.
            if (chkDynamicField.IsChecked == true && (cmbFieldTypes.SelectedItem == null || string.IsNullOrWhiteSpace(txtTemplateItemFieldName.Text)))
            {
                UiHelper.ShowWarning("Enter field type and name, please.", "Warning");
                return;
            }

            GetDetails();

            DialogResult = true;
        }
        catch (Exception ex)
        {
            LogHelper.LogException(ex);
            UiHelper.ShowException(ex);
        }
    }

    private void SetDetails()
    {
        txtTemplateItemName.Text = Item.Name;
        txtTemplateItemText.Text = Item.TemplateText;

        // The box starts checked whenever the item already has a field name.
        chkDynamicField.IsChecked = !string.IsNullOrEmpty(Item.FieldName);
        txtTemplateItemFieldName.Text = Item.FieldName;

        var fieldTypes = _editorRepository.GetFieldTypes();

        if (fieldTypes?.Count > 0)
        {
            cmbFieldTypes.ItemsSource = fieldTypes;
            // There is no fallback here: an unmatched or null FieldTypeId leaves nothing selected.
            cmbFieldTypes.SelectedItem = fieldTypes.SingleOrDefault(t => t.ID == Item.FieldTypeId);
        }

        var directions = _editorRepository.GetDirections();

        if (directions?.Count > 0)
        {
            cmbDirections.ItemsSource = directions;
            cmbDirections.SelectedItem = directions.SingleOrDefault(t => t.ID == Item.DirectionId);
        }

        numWeight.Value = Item.TemplateWeight;

        // The direction and weight controls are shown only for items that carry those values.
        lblDirections.Visibility = cmbDirections.Visibility = Item.HasDirectionId ? Visibility.Visible : Visibility.Collapsed;
        lblWeight.Visibility = numWeight.Visibility = Item.HasTemplateWeight ? Visibility.Visible : Visibility.Collapsed;
    }

    private void GetDetails()
    {
        Item.Name = txtTemplateItemName.Text;
        Item.TemplateText = txtTemplateItemText.Text;

        // Clearing the box removes any previous field type and name from the item.
        if (chkDynamicField.IsChecked == true)
        {
            Item.FieldTypeId = (cmbFieldTypes.SelectedItem as FieldType).ID;
            Item.FieldName = txtTemplateItemFieldName.Text;
        }
        else
        {
            Item.FieldTypeId = null;
            Item.FieldName = null;
        }

        // The null-conditional keeps a missing direction as null. A hidden combo still holds what
        // SetDetails selected, so the value passes through unchanged.
        Item.DirectionId = (cmbDirections.SelectedItem as Direction)?.ID;
        Item.Direction = cmbDirections.SelectedItem as Direction;

        Item.TemplateWeight = (int?)numWeight.Value;
    }
}
