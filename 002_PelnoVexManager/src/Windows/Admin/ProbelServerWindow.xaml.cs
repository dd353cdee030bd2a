/*
 * Runs a dialog that creates or edits a server's address, port, level, matrix, multiplier and
 * active flag, saving it with SystemRepository.SaveProbelServer. SetDetails copies the object into
 * the text box and numeric controls, and GetDetails copies them back when Save_Click runs.
 * DialogResult becomes true only after the save returns. The Server property is public so a caller
 * can read the saved object after the dialog closes.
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
    /// Interaction logic for ProbelServerWindow.xaml
    /// </summary>
    public partial class ProbelServerWindow : MetroWindow
    {
        public ProbelServer Server { get; }
        private readonly SystemRepository systemRepository = new();

        public ProbelServerWindow()
        {
            InitializeComponent();
            Title = "Add new server";
            Server = new ProbelServer { ObjectState = ObjectState.Added };
            SetDetails();
        }

        public ProbelServerWindow(ProbelServer server)
        {
            InitializeComponent();
            Title = "Edit server";
            Server = server;
            // Only an Unchanged server is marked Modified, so an Added one is still inserted.
            if (Server.ObjectState == ObjectState.Unchanged)
                Server.ObjectState = ObjectState.Modified;
            SetDetails();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GetDetails();
                systemRepository.SaveProbelServer(Server);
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
            chkActive.IsChecked = Server.IsActive;
            txtAdress.Text = Server.ServerAdress;
            numPort.Value = Server.ServerPort;
            numLevel.Value = Server.ProbelLevel;
            numMatrix.Value = Server.ProbelMatrix;
            numMultiplier.Value = Server.ProbelMultiplier;
        }

        private void GetDetails()
        {
            // A null checkbox state counts as inactive.
            Server.IsActive = chkActive.IsChecked == true;
            Server.ServerAdress = txtAdress.Text;
            // Convert.ToInt32 rounds any fractional value to the nearest integer, with halves
            // going to the even neighbour (2.5 becomes 2, 3.5 becomes 4), and turns a null value
            // into 0.
            Server.ServerPort = Convert.ToInt32(numPort.Value);
            Server.ProbelLevel = Convert.ToInt32(numLevel.Value);
            Server.ProbelMatrix = Convert.ToInt32(numMatrix.Value);
            Server.ProbelMultiplier = Convert.ToInt32(numMultiplier.Value);
        }
    }
}
