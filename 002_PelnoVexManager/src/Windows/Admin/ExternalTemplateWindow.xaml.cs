/*
 * Runs a dialog that creates or edits an external template's name, file name, duration, field text
 * and active flag, saving it with SystemRepository.SaveExternalTemplate. The constructors choose
 * the object and its state, SetDetails fills the controls, and Save_Click copies them back through
 * GetDetails before saving. The object is public so a caller can read it after the dialog closes
 * with DialogResult true.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using MahApps.Metro.Controls;
using System;
using System.Windows;

namespace PelnoVex.Manager.Windows.Admin
{
    /// <summary>
    /// Interaction logic for ExternalTemplateWindow.xaml
    /// </summary>
    public partial class ExternalTemplateWindow : MetroWindow
    {
        public TemplateExternal TemplateExternal { get; }
        private readonly SystemRepository systemRepository = new();

        public ExternalTemplateWindow()
        {
            InitializeComponent();
            Title = "Add new external template";
            // A new template gets its ID here as a fresh GUID string before any save, so it
            // already has a unique key when the repository inserts it.
            TemplateExternal = new TemplateExternal { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString() };
            SetDetails();
        }

        public ExternalTemplateWindow(TemplateExternal template)
        {
            InitializeComponent();
            Title = "Edit external template";
            TemplateExternal = template;
            // An Unchanged template is marked Modified so the repository updates it; an Added one
            // keeps its state.
            if (TemplateExternal.ObjectState == ObjectState.Unchanged)
                TemplateExternal.ObjectState = ObjectState.Modified;
            SetDetails();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GetDetails();
                systemRepository.SaveExternalTemplate(TemplateExternal);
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
            chkActive.IsChecked = TemplateExternal.IsActive;
            txtName.Text = TemplateExternal.Name;
            txtFileName.Text = TemplateExternal.FileName;
            numDuration.Value = TemplateExternal.Duration;
            txtFields.Text = TemplateExternal.Fields;
        }

        private void GetDetails()
        {
            TemplateExternal.IsActive = chkActive.IsChecked == true;
            TemplateExternal.Name = txtName.Text;
            TemplateExternal.FileName = txtFileName.Text;
            // The nullable cast keeps an empty value as null and drops any fractional part instead
            // of rounding, so 12.7 becomes 12.
            TemplateExternal.Duration = (int?)numDuration.Value;
            TemplateExternal.Fields = txtFields.Text;
        }
    }
}
