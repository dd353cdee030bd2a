/*
 * Lets the user copy an existing template under a new name and file name. The constructor fills
 * both text boxes from the template it is given. Save trims the inputs, rejects empty values and
 * any name or file name the repository reports as existing, then asks the repository to copy the
 * template. The id it returns is exposed through TemplateId, and the dialog closes with a true
 * result. Any exception is logged and shown, and the dialog stays open.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;

using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Manager.Windows.Editor
{
    /// <summary>
    /// Interaction logic for DuplicateTemplateWindow.xaml
    /// </summary>
    public partial class DuplicateTemplateWindow : MetroWindow
    {
        /// <summary>
        /// Entities
        /// </summary>
        private Template _template = null;

        /// <summary>
        /// Caller parameter
        /// </summary>
        public string TemplateId { get; private set; }

        /// <summary>
        /// Repository
        /// </summary>
        private readonly EditorRepository editorRepository = new EditorRepository();

        /// <summary>
        /// DuplicateTemplateWindow class constructor
        /// </summary>
        /// <param name="template">Template</param>
        public DuplicateTemplateWindow(Template template)
        {
            InitializeComponent();
            _template = template;

            txtName.Text = _template.Name;
            txtFileName.Text = _template.FileName;
        }

        /// <summary>
        /// Save click event handler
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimming first means input made only of spaces counts as empty, and the trimmed
                // values are the ones checked and stored.
                string name = txtName.Text.Trim();
                string fileName = txtFileName.Text.Trim();

                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(fileName))
                {
                    UiHelper.ShowWarning("Enter name and file name, please.", "Warning");
                    return;
                }
                // The name check runs before the file name check. The first one that fails shows
                // its warning and returns, so nothing is copied and the dialog stays open.
                if (editorRepository.CheckTemplateName(name))
                {
                    UiHelper.ShowWarning("Template with name " + name + " already exists, template name must be unique.", "Warning");
                    return;
                }
                if (editorRepository.CheckTemplateFileName(fileName))
                {
                    UiHelper.ShowWarning("Template with file name " + fileName + " already exists, template file name must be unique.", "Warning");
                    return;
                }

                UiHelper.SetBusyState();
                // TemplateId is only set when DuplicateTemplate returns. If it throws, the catch
                // runs before DialogResult is set, so a caller that sees a true result always has
                // an id.
                TemplateId = editorRepository.DuplicateTemplate(_template.ID, name, fileName);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }
    }
}
