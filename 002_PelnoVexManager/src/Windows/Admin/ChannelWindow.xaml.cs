/*
 * Edits one channel configuration in a dialog and saves it through the system repository. Either
 * constructor sets the config's object state and then copies its values into the form. Save copies
 * the form back into the same object, passes it to SaveChannel and closes the dialog with a true
 * result. Any exception while browsing or saving is logged and shown, and the window stays open.
 */
using System;
using System.Windows;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using WF = System.Windows.Forms;

namespace PelnoVex.Manager.Windows.Admin;

/// <summary>
/// Interaction logic for ChannelWindow.xaml
/// </summary>
public partial class ChannelWindow
{
    /// <summary>
    /// The config being edited: a new instance in add mode, or the caller's own object in edit
    /// mode, so edits land directly on that object.
    /// </summary>
    public ChannelConfig ChannelConfig { get; }

    private readonly SystemRepository systemRepository = new SystemRepository();

    public ChannelWindow()
    {
        InitializeComponent();
        Title = "Add new channel";

        ChannelConfig = new ChannelConfig
        {
            ObjectState = PelnoVex.Shared.Infrastructure.ObjectState.Added
        };

        SetDetails();
    }

    public ChannelWindow(ChannelConfig channelConfig)
    {
        InitializeComponent();
        Title = "Edit channel";

        ChannelConfig = channelConfig;

        // An Added channel keeps its state, so saving inserts rather than updates it.
        if (ChannelConfig.ObjectState == PelnoVex.Shared.Infrastructure.ObjectState.Unchanged)
        {
            ChannelConfig.ObjectState = PelnoVex.Shared.Infrastructure.ObjectState.Modified;
        }

        SetDetails();
    }

    private void SelectPath_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var dialog = new WF.FolderBrowserDialog();
            // Cancelling the folder dialog leaves the current path untouched.
            if (dialog.ShowDialog() == WF.DialogResult.OK)
            {
                txtTemplatesFolderPath.Text = dialog.SelectedPath;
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
            // Form values are copied before saving. If SaveChannel then throws, the config already
            // holds the edited values but DialogResult stays unset.
            GetDetails();

            systemRepository.SaveChannel(ChannelConfig);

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
        chkActive.IsChecked = ChannelConfig.IsActive;
        txtName.Text = ChannelConfig.Name;
        txtIpAdress.Text = ChannelConfig.ServerAdress;
        numPort.Value = ChannelConfig.ServerPort;
        numChannel.Value = ChannelConfig.ServerChannel;
        txtTemplatesFolderPath.Text = ChannelConfig.TemplatesFolderPath;
        txtTemplatesFolderServerPath.Text = ChannelConfig.TemplatesFolderServerPath;
    }

    private void GetDetails()
    {
        // An unchecked box and an indeterminate box both give false.
        ChannelConfig.IsActive = chkActive.IsChecked == true;
        ChannelConfig.Name = txtName.Text;
        ChannelConfig.ServerAdress = txtIpAdress.Text;
        ChannelConfig.ServerPort = Convert.ToInt32(numPort.Value);
        ChannelConfig.ServerChannel = Convert.ToInt32(numChannel.Value);
        ChannelConfig.TemplatesFolderPath = txtTemplatesFolderPath.Text;
        ChannelConfig.TemplatesFolderServerPath = txtTemplatesFolderServerPath.Text;
    }
}
