/*
 * Edits a file-backed DataSource in a dialog, following the same flow as the database variant: a
 * constructor creates or adopts the entity, and SetDetails fills the controls. Save runs
 * GetDetails and then SystemRepository.SaveDataSource, and sets DialogResult to true only if both
 * succeed; failures are logged and shown, and the window stays open. The type combo box decides
 * which file options are visible: the field delimiter for CSV, the sheet tab for Excel, and
 * neither for plain text. The path picker stores paths relative to the application folder when the
 * chosen file sits inside it.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;

namespace PelnoVex.Manager.Windows.Admin
{
    public partial class DataSourceFileWindow
    {
        /// <summary>
        /// Public so the opener can read the saved entity; when editing it is the caller's own
        /// instance.
        /// </summary>
        public DataSource DataSource { get; }
        private readonly SystemRepository systemRepository = new SystemRepository();

        public DataSourceFileWindow()
        {
            InitializeComponent();

            Title = "Add new data source";

            DataSource = new DataSource()
            {
                ObjectState = ObjectState.Added
            };

            SetDetails();
        }

        public DataSourceFileWindow(DataSource dataSource)
        {
            InitializeComponent();

            Title = "Edit data source";
            DataSource = dataSource;

            // An entity still flagged Added keeps that state; only Unchanged becomes Modified.
            if (DataSource.ObjectState == ObjectState.Unchanged)
            {
                DataSource.ObjectState = ObjectState.Modified;
            }

            SetDetails();
        }

        #region [ Button ]

        private void SelectPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();

                if (openFileDialog.ShowDialog() == true)
                {
                    // Removes the application base directory from the chosen path, so with base
                    // C:\App\ the file C:\App\data\x.csv is stored as data\x.csv, while a file
                    // elsewhere keeps its full path.
                    txtPath.Text = openFileDialog.FileName.Replace(AppDomain.CurrentDomain.BaseDirectory, string.Empty);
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
                GetDetails();

                systemRepository.SaveDataSource(DataSource);

                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        #endregion

        #region [ Methods ]

        private void SetDetails()
        {
            chActive.IsChecked = DataSource.IsActive;
            txtName.Text = DataSource.Name;

            var dataSourceTypes = systemRepository.GetDataSourceTypes(true, null);
            if (dataSourceTypes?.Count > 0)
            {
                cmbTypes.ItemsSource = dataSourceTypes;
                // Uses the entity's current type if it is in the list, otherwise the first entry;
                // duplicate IDs would make SingleOrDefault throw.
                cmbTypes.SelectedItem = dataSourceTypes.SingleOrDefault(t => t.ID == DataSource.TypeId) ?? dataSourceTypes[0];
            }

            txtPath.Text = DataSource.FilePath;
            // A null header-row flag is shown as unchecked, so saving writes false back even if
            // nothing was changed.
            chkHeaderRow.IsChecked = DataSource.FileHasHeaderRow ?? false;
            txtFieldDelimiter.Text = DataSource.FileFieldDelimiter;
            txtTab.Text = DataSource.FileTab;
        }

        private void GetDetails()
        {
            DataSource.IsActive = chActive.IsChecked == true;
            DataSource.Name = txtName.Text;
            DataSource.TypeId = (cmbTypes.SelectedItem as DataSourceType).ID;
            DataSource.DataSourceType = cmbTypes.SelectedItem as DataSourceType;

            DataSource.FilePath = txtPath.Text;
            DataSource.FileHasHeaderRow = chkHeaderRow.IsChecked;
            // Blank or whitespace-only input is stored as null, so a delimiter of " " becomes
            // null, not a space.
            DataSource.FileFieldDelimiter = !string.IsNullOrWhiteSpace(txtFieldDelimiter.Text) ? txtFieldDelimiter.Text
                : null;
            DataSource.FileTab = !string.IsNullOrWhiteSpace(txtTab.Text) ? txtTab.Text
                : null;
        }

        #endregion

        #region [ ComboBoxes ]

        private void cmbTypes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection makes the switch throw, and the catch below logs and shows it.
                var dataSourceType = cmbTypes.SelectedItem as DataSourceType;

                // IDs other than the three file types match no case and leave the current
                // visibility unchanged.
                switch (dataSourceType.ID)
                {
                    case (int)Shared.Enums.DataSourceType.TextFile:
                        lblFieldDelimiter.Visibility = Visibility.Collapsed;
                        txtFieldDelimiter.Visibility = Visibility.Collapsed;
                        lblTab.Visibility = Visibility.Collapsed;
                        txtTab.Visibility = Visibility.Collapsed;
                        break;

                    case (int)Shared.Enums.DataSourceType.CsvFile:
                        lblFieldDelimiter.Visibility = Visibility.Visible;
                        txtFieldDelimiter.Visibility = Visibility.Visible;
                        lblTab.Visibility = Visibility.Collapsed;
                        txtTab.Visibility = Visibility.Collapsed;
                        break;

                    case (int)Shared.Enums.DataSourceType.ExcelFile:
                        lblFieldDelimiter.Visibility = Visibility.Collapsed;
                        txtFieldDelimiter.Visibility = Visibility.Collapsed;
                        lblTab.Visibility = Visibility.Visible;
                        txtTab.Visibility = Visibility.Visible;
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        #endregion
    }
}
