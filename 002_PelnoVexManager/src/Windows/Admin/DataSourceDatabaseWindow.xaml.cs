/*
 * Edits a database-backed DataSource in a dialog. A constructor either creates a new entity
 * flagged Added or takes an existing one, and SetDetails then copies its fields into the controls.
 * On Save, GetDetails copies the controls back onto the same object and
 * SystemRepository.SaveDataSource persists it. DialogResult is set to true only after both steps
 * succeed; any exception is logged and shown instead, and the window stays open.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System;
using System.Linq;
using System.Windows;

namespace PelnoVex.Manager.Windows.Admin
{
    public partial class DataSourceDatabaseWindow
    {
        /// <summary>
        /// Public so the opener can read the entity after the dialog returns; when editing it is
        /// the same instance that was passed in, so changes land on the caller's object.
        /// </summary>
        public DataSource DataSource { get; }
        private readonly SystemRepository systemRepository = new SystemRepository();

        public DataSourceDatabaseWindow()
        {
            InitializeComponent();

            Title = "Add new data source";

            DataSource = new DataSource()
            {
                ObjectState = ObjectState.Added
            };

            SetDetails();
        }

        public DataSourceDatabaseWindow(DataSource dataSource)
        {
            InitializeComponent();

            Title = "Edit data source";
            DataSource = dataSource;

            // Only an Unchanged entity is switched to Modified; one still flagged Added keeps that
            // state, so it is not relabelled as an existing record.
            if (DataSource.ObjectState == ObjectState.Unchanged)
            {
                DataSource.ObjectState = ObjectState.Modified;
            }

            SetDetails();
        }

        #region [ Button ]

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

            var dataSourceTypes = systemRepository.GetDataSourceTypes(null, true);
            if (dataSourceTypes?.Count > 0)
            {
                cmbTypes.ItemsSource = dataSourceTypes;
                // Selects the type whose ID equals the entity's TypeId, or the first entry when
                // none matches (for example a new entity with a default TypeId); SingleOrDefault
                // throws if two types share that ID.
                cmbTypes.SelectedItem = dataSourceTypes.SingleOrDefault(t => t.ID == DataSource.TypeId) ?? dataSourceTypes[0];
            }

            txtServer.Text = DataSource.DatabaseServer;
            txtPort.Value = DataSource.DatabasePort;
            txtDatabaseName.Text = DataSource.DatabaseName;
            txtUser.Text = DataSource.DatabaseUser;
            txtPassword.Text = DataSource.DatabasePassword;
            txtQuery.Text = DataSource.DatabaseQuery;
        }

        private void GetDetails()
        {
            DataSource.IsActive = chActive.IsChecked == true;
            DataSource.Name = txtName.Text;
            DataSource.TypeId = (cmbTypes.SelectedItem as DataSourceType).ID;
            DataSource.DataSourceType = cmbTypes.SelectedItem as DataSourceType;

            DataSource.DatabaseServer = txtServer.Text;
            // Cast to int?, so a null control value is stored as null rather than zero.
            DataSource.DatabasePort = (int?)txtPort.Value;
            DataSource.DatabaseName = txtDatabaseName.Text;
            DataSource.DatabaseUser = txtUser.Text;
            DataSource.DatabasePassword = txtPassword.Text;
            DataSource.DatabaseQuery = txtQuery.Text;
        }

        #endregion
    }
}
