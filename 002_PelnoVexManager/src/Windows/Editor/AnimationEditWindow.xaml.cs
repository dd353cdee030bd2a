/*
 * Edits one animation entry of a template item in a dialog without saving it anywhere. The add
 * constructor builds an Added entry with a fresh GUID and defaults, while the edit constructor
 * works on the caller's object. Both then fill the phase and animation lists from the editor
 * repository. Save writes the choices back into the object exposed as ItemAnimation and returns
 * true.
 */
using System;
using System.Linq;
using System.Windows;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Manager.Windows.Editor;

/// <summary>
/// Interaction logic for AnimationEditWindow.xaml
/// </summary>
public partial class AnimationEditWindow
{
    public TemplateItemAnimation ItemAnimation { get; }

    private readonly EditorRepository _editorRepository = new EditorRepository();

    public AnimationEditWindow()
    {
        InitializeComponent();
        Title = "Add new animation";

        // Defaults are phase 1, animation 1 and a duration of 500. SetDetails falls back to the
        // first list entry when no entry has ID 1.
        ItemAnimation = new TemplateItemAnimation
        {
            ObjectState = PelnoVex.Shared.Infrastructure.ObjectState.Added,
            ID = Guid.NewGuid().ToString(),
            PhaseId = 1,
            AnimationId = 1,
            Duration = 500
        };

        SetDetails();
    }

    public AnimationEditWindow(TemplateItemAnimation animation)
    {
        InitializeComponent();
        Title = "Edit animation";

        ItemAnimation = animation;

        // Only an untouched item is marked Modified; an Added item keeps its state so it is still
        // inserted rather than updated.
        if (ItemAnimation.ObjectState == PelnoVex.Shared.Infrastructure.ObjectState.Unchanged)
        {
            ItemAnimation.ObjectState = PelnoVex.Shared.Infrastructure.ObjectState.Modified;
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
        var animations = _editorRepository.GetAnimations();

        if (animations?.Count > 0)
        {
            cmbAnimations.ItemsSource = animations;
            // Picks the entry whose ID matches, or else the first one. Two entries with the same
            // ID would make SingleOrDefault throw here, outside any try block.
            cmbAnimations.SelectedItem = animations.SingleOrDefault(t => t.ID == ItemAnimation.AnimationId) ?? animations[0];
        }

        var phases = _editorRepository.GetPhases();

        if (phases?.Count > 0)
        {
            cmbPhases.ItemsSource = phases;
            cmbPhases.SelectedItem = phases.SingleOrDefault(t => t.ID == ItemAnimation.PhaseId) ?? phases[0];
        }

        numDuration.Value = ItemAnimation.Duration;
        numDelay.Value = ItemAnimation.Delay;
    }

    private void GetDetails()
    {
        // Both the ID and the object reference are stored. With no selection the cast yields null
        // and reading ID throws, which Save_Click catches and reports without closing the window.
        ItemAnimation.PhaseId = (cmbPhases.SelectedItem as Phase).ID;
        ItemAnimation.Phase = cmbPhases.SelectedItem as Phase;

        ItemAnimation.AnimationId = (cmbAnimations.SelectedItem as Animation).ID;
        ItemAnimation.Animation = cmbAnimations.SelectedItem as Animation;

        ItemAnimation.Duration = (int?)numDuration.Value;
        ItemAnimation.Delay = (int?)numDelay.Value;
    }
}
