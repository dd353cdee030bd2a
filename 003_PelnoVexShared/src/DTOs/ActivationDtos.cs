using System;
using System.Collections.Generic;

namespace PelnoVex.Shared.DTOs
{
    /// <summary>
    /// Sent to the licence server, or written encrypted for an offline activation.
    /// </summary>
    public class ActivationRequestDto
    {
        public Guid? DeviceId { get; set; }
        public string LicenseKey { get; set; }
        public string ComputerName { get; set; }
        public string MotherboardId { get; set; }
        public string ProcessorId { get; set; }
        public string HddId { get; set; }
    }

    public class ActivationResponseDto
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public Guid DeviceId { get; set; }
        public DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// The licensed modules and protocols.
        /// </summary>
        public List<Guid> Features { get; set; }
    }

    public class DeactivationRequestDto
    {
        public Guid DeviceId { get; set; }
    }

    public class DeactivationResponseDto
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
