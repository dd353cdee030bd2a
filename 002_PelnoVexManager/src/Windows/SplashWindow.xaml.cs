using MahApps.Metro.Controls;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using System.ComponentModel;
using System.Windows;

namespace PelnoVex.Manager.Windows
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : MetroWindow
    {
        private BackgroundWorker _worker;

        public SplashWindow()
        {
            InitializeComponent();
            _worker = new BackgroundWorker();
            _worker.DoWork += worker_DoWork;
            _worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs off the UI thread; the result is discarded, so the call only runs the data-source
        /// query before the main window opens. The schema and fixed rows come first, so a first
        /// start creates cc.db.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var databaseService = new DatabaseService();
            databaseService.UpdateSchema();
            databaseService.UpdateData();

            var systemRepository = new SystemRepository();
            systemRepository.GetDataSourceTypes(null, null);
        }

        /// <summary>
        /// Closes even if the work threw, because the error stays in e.Error and is never checked,
        /// so startup continues.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Close();
        }
    }
}
