/*
 * Lets the user pick a Probel server and set play and stop destination and source numbers, then
 * serves the host view in two ways: queueing connect messages through ProbelService, or turning
 * the same settings into PlaylistProbel rows tagged by phase. The server list loads once in the
 * constructor with the first entry preselected, and only the combo box handler updates
 * SelectedProbelServer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using MahApps.Metro.Controls;

namespace PelnoVex.Manager.Views.Modules
{
    /// <summary>
    /// Interaction logic for ProbelView.xaml
    /// </summary>
    public partial class ProbelView : UserControl
    {
        #region instance variables
        private readonly SystemRepository systemRepository = new SystemRepository();

        /// <summary>
        /// Holds the result of the last load; a null or empty list leaves the combo box unbound.
        /// </summary>
        private List<ProbelServer> probelServers;
        #endregion

        #region properties
        public ProbelServer SelectedProbelServer
        {
            get;
            private set;
        }
        #endregion

        #region events
        public event EventHandler SelectionChanged;
        #endregion

        #region constructors
        public ProbelView()
        {
            InitializeComponent();
            // load data
            this.ReloadData();
        }
        #endregion

        #region eventhandler
        private void cmbProbelServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The as cast gives null when nothing is selected, which makes the play and stop
                // methods below do nothing.
                this.SelectedProbelServer = this.cmbProbelServers.SelectedItem as ProbelServer;
                this.SelectionChanged?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Called only from the constructor and outside any try block, so an exception from
        /// GetProbelServers reaches whoever creates the view.
        /// </summary>
        private void ReloadData()
        {
            // get data
            this.probelServers = this.systemRepository.GetProbelServers(true);

            // init combo box
            if ((this.probelServers?.Count ?? 0) > 0)
            {
                this.cmbProbelServers.ItemsSource = this.probelServers;
                // Selecting the first item fires cmbProbelServers_SelectionChanged, which sets
                // SelectedProbelServer; during construction no outside subscriber is attached yet,
                // so SelectionChanged reaches nobody.
                this.cmbProbelServers.SelectedItem = this.probelServers[0];
            }
        }

        #endregion

        #region methods for main view
        /// <summary>
        /// connect probel on play
        /// </summary>
        public void AddPlayMessage()
        {
            // Does nothing unless a server is selected and the play box is ticked; Convert.ToByte
            // throws for a value outside 0 to 255.
            if (this.SelectedProbelServer != null && this.chkProbelPlay.IsChecked == true)
            {
                // build and send message
                ProbelService.AddConnectMessage(this.SelectedProbelServer, Convert.ToByte(this.numPlayDestination.Value), Convert.ToByte(this.numPlaySource.Value));
            }
        }

        /// <summary>
        /// disconnect probel
        /// </summary>
        public void AddStopMessage()
        {
            // Same guards as AddPlayMessage but uses the stop check box and stop numbers; the stop
            // phase also sends a connect message.
            if (this.SelectedProbelServer != null && this.chkProbelStop.IsChecked == true)
            {
                // build and send message
                ProbelService.AddConnectMessage(this.SelectedProbelServer, Convert.ToByte(this.numStopDestination.Value), Convert.ToByte(this.numStopSource.Value));
            }
        }

        /// <summary>
        /// disconnect probel
        /// </summary>
        public void AddStopMessage(ProbelServer selectedProbelServer, int destination, int source)
        {
            // build and send message
            ProbelService.AddConnectMessage(selectedProbelServer, Convert.ToByte(destination), Convert.ToByte(source));
        }
        
        /// <summary>
        /// build probel parameters for play and stop
        /// </summary>
        public List<PlaylistProbel> AddParameters()
        {
            // init return value
            var returnValue = new List<PlaylistProbel>();

            // Each ticked phase adds three name/value rows, so the list holds 0, 3 or 6 entries;
            // for example, play only with destination 3 and source 7 gives ProbelServerId,
            // ProbelDestination "3" and ProbelSource "7" under PhaseType.Play.
            if (this.SelectedProbelServer != null && this.chkProbelPlay.IsChecked == true)
            {
                returnValue.Add(new PlaylistProbel {PhaseId = (int)PhaseType.Play, FieldName = "ProbelServerId", FieldValue = this.SelectedProbelServer.ID.ToString()});
                // Converting to byte before ToString keeps stored values in the 0 to 255 range the
                // send methods accept and throws on anything else.
                returnValue.Add(new PlaylistProbel {PhaseId = (int)PhaseType.Play, FieldName = "ProbelDestination", FieldValue = Convert.ToByte(this.numPlayDestination.Value).ToString()});
                returnValue.Add(new PlaylistProbel {PhaseId = (int)PhaseType.Play, FieldName = "ProbelSource", FieldValue = Convert.ToByte(this.numPlaySource.Value).ToString()});
            }

            if (this.SelectedProbelServer != null && this.chkProbelStop.IsChecked == true)
            {
                returnValue.Add(new PlaylistProbel {PhaseId = (int)PhaseType.Stop, FieldName = "ProbelServerId", FieldValue = this.SelectedProbelServer.ID.ToString()});
                returnValue.Add(new PlaylistProbel {PhaseId = (int)PhaseType.Stop, FieldName = "ProbelDestination", FieldValue = Convert.ToByte(this.numStopDestination.Value).ToString()});
                returnValue.Add(new PlaylistProbel {PhaseId = (int)PhaseType.Stop, FieldName = "ProbelSource", FieldValue = Convert.ToByte(this.numStopSource.Value).ToString()});
            }

            return returnValue;
        }
        #endregion
    }
}
