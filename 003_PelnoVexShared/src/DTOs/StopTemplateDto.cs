using PelnoVex.Shared.Entities;

namespace PelnoVex.Shared.DTOs
{
    /// <summary>
    /// What a module screen needs to stop a template after its duration, with the router
    /// message to send on stop.
    /// </summary>
    public class StopTemplateDto
    {
        public int TemplateDuration { get; set; }
        public ChannelConfig ChannelConfig { get; set; }
        public int Layer { get; set; }
        public bool IsProbelRequired { get; set; }
        public ProbelServer ProbelServer { get; set; }
        public int ProbelDestination { get; set; }
        public int ProbelSource { get; set; }
    }
}
