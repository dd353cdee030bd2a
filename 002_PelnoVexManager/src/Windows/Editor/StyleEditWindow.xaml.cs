/*
 * Edits one style property as a name and value pair in a dialog. New styles start as Added with a
 * fresh GUID as their ID, while existing ones keep Added or become Modified. Save copies both text
 * boxes back into ItemStyle and closes with a true result; if an exception occurs, it is logged
 * and shown instead.
 */
using System;
using System.Windows;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;

namespace PelnoVex.Manager.Windows.Editor;

/// <summary>
/// Interaction logic for StyleEditWindow.xaml
/// </summary>
public partial class StyleEditWindow
{
    public TemplateItemStyle ItemStyle { get; }

    public StyleEditWindow()
    {
        InitializeComponent();
        Title = "Add new style";

        // The ID is set here because the dialog itself never saves the style.
        ItemStyle = new TemplateItemStyle
        {
            ObjectState = PelnoVex.Shared.Infrastructure.ObjectState.Added,
            ID = Guid.NewGuid().ToString()
        };

        SetDetails();
    }

    public StyleEditWindow(TemplateItemStyle style)
    {
        InitializeComponent();
        Title = "Edit style";

        ItemStyle = style;

        // Only an Unchanged style becomes Modified, so an Added style is still inserted.
        if (ItemStyle.ObjectState == PelnoVex.Shared.Infrastructure.ObjectState.Unchanged)
        {
            ItemStyle.ObjectState = PelnoVex.Shared.Infrastructure.ObjectState.Modified;
        }

        SetDetails();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        try
        {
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
        // A null name or value simply shows as an empty text box.
        txtName.Text = ItemStyle.PropertyName;
        txtValue.Text = ItemStyle.PropertyValue;
    }

    private void GetDetails()
    {
        ItemStyle.PropertyName = txtName.Text;
        ItemStyle.PropertyValue = txtValue.Text;
    }
}
