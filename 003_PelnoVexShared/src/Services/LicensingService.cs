/*
 * Reads this machine's motherboard serial, processor ID and the volume serial of drive C: through
 * WMI, and gates paid features on an activation that a remote license service grants. Online
 * activation builds a request from the stored device ID and the live hardware IDs, posts it, and
 * on success writes the key, the expiry and the hardware IDs as system parameters. Offline
 * activation goes through three steps: PrepareOffline writes an encrypted request file,
 * ActivateAsync(fileName, licenseKey) posts that file and writes an encrypted response file, and
 * ActivateOffline stores the response. IsActivated compares the stored values with the live
 * hardware on every call.
 */
using PelnoVex.Shared.DTOs;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.Http;
using System.Threading.Tasks;

namespace PelnoVex.Shared.Services
{
    public class LicensingService
    {
        private const string ACTIVATE_URL = "https://license-service.example/api/license/v1/activate";
        private const string DEACTIVATE_URL = "https://license-service.example/api/license/v1/deactivate";

        /// <summary>
        /// Each read runs a fresh WMI query, and so does ProcessorId; nothing is cached, so every
        /// IsActivated or ActivationStatus call queries the hardware again.
        /// </summary>
        public string MotherboardId => GetHardwareId("SELECT * FROM Win32_BaseBoard", "SerialNumber");

        public string ProcessorId => GetHardwareId("SELECT * FROM Win32_Processor", "ProcessorId");

        public string HddId => GetHddId();

        public bool IsActivated() => ValidateActivation();

        public bool IsFreeVersion() => !IsActivated();

        public string ActivationStatus => IsActivated() ? "Activated" : "Free version";

        public bool CheckRight(string name)
        {
            // A missing parameter yields null, which is not equal to "1", so the result is false;
            // only UpdateParametersForActivation sets these names to "1".
            return systemRepository.GetSystemParameter(name)?.Value == "1";
        }

        /// <summary>
        /// Online path: request, post, and then local persistence only when the service reports
        /// success.
        /// </summary>
        public async Task<(bool, string)> ActivateAsync(string licenseKey)
        {
            // Act.
            var request = GetActivationRequest(licenseKey);
            var response = await ActivateAsync(request);

            if (response.Success)
            {
                // On failure nothing is written, so any earlier activation state stays as it was.
                UpdateParametersForActivation(request, response);
            }

            return (response.Success, response.ErrorMessage);
        }

        /// <summary>
        /// Expects a file written by PrepareOffline, whose key is the "OFFLINE" placeholder that is
        /// replaced here; the result goes only to a .cclf file named after the requesting computer,
        /// not to this machine's repository.
        /// </summary>
        public async Task<(bool, string)> ActivateAsync(string fileName, string licenseKey)
        {
            var fileData = File.ReadAllText(fileName);
            var request = JsonConvert.DeserializeObject<ActivationRequestDto>(EncryptionHelper.Decrypt(fileData));
            // The placeholder key from the file is overwritten before posting.
            request.LicenseKey = licenseKey;

            // Act.
            var response = await ActivateAsync(request);

            if (response.Success)
            {
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Licensing", $"OA_{request.ComputerName}.cclf"), EncryptionHelper.Encrypt(JsonConvert.SerializeObject(response)));
            }

            return (response.Success, response.ErrorMessage);
        }

        /// <summary>
        /// The HTTP status code is not checked; whatever body comes back is parsed as an
        /// ActivationResponseDto.
        /// </summary>
        private async Task<ActivationResponseDto> ActivateAsync(ActivationRequestDto request)
        {
            // Serialize our concrete class into a JSON String.
            var json = JsonConvert.SerializeObject(request);

            // Wrap our JSON inside a StringContent which then can be used by the HttpClient class.
            var httpContent = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            using (var httpClient = new System.Net.Http.HttpClient())
            {
                // Do the actual request and await the response.
                var httpResponse = await httpClient.PostAsync(ACTIVATE_URL, httpContent);

                var responseContent = await httpResponse.Content.ReadAsStringAsync();

                var response = JsonConvert.DeserializeObject<ActivationResponseDto>(responseContent);
                return response;
            }
        }

        private ActivationRequestDto GetActivationRequest(string licenseKey)
        {
            // An empty AppDeviceId, as left by ResetDeviceId, sends a null DeviceId; a non-empty
            // value must parse as a GUID, or the Guid constructor throws FormatException.
            var deviceId = systemRepository.GetSystemParameter("AppDeviceId");

            return new ActivationRequestDto
            {
                DeviceId = string.IsNullOrEmpty(deviceId?.Value) ? null : new Guid(deviceId.Value),
                LicenseKey = licenseKey,
                ComputerName = Environment.MachineName,
                MotherboardId = MotherboardId,
                ProcessorId = ProcessorId,
                HddId = HddId
            };
        }

        /// <summary>
        /// Writes an encrypted request with the "OFFLINE" key to Licensing/OA_&lt;machine
        /// name&gt;.cclp under the application folder; that folder must already exist for the write
        /// to succeed.
        /// </summary>
        public void PrepareOffline()
        {
            // Act.
            var request = GetActivationRequest("OFFLINE");

            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Licensing", $"OA_{Environment.MachineName}.cclp"), EncryptionHelper.Encrypt(JsonConvert.SerializeObject(request)));
        }

        /// <summary>
        /// The hardware IDs come from a request rebuilt on this machine, not from the file, so the
        /// stored IDs match the current hardware, and "OFFLINE" is stored as the license key.
        /// </summary>
        public void ActivateOffline(string fileName)
        {
            var fileData = File.ReadAllText(fileName);
            var requestToCheck = GetActivationRequest("OFFLINE");
            var response = JsonConvert.DeserializeObject<ActivationResponseDto>(EncryptionHelper.Decrypt(fileData));
            UpdateParametersForActivation(requestToCheck, response);
        }

        public async Task<(bool, string)> DeactivateAsync()
        {
            // This parameter must hold a GUID string; null or empty makes the Guid construction
            // fail before anything is sent.
            var deviceId = systemRepository.GetSystemParameter("AppDeviceId");

            var request = new DeactivationRequestDto
            {
                DeviceId = new Guid(deviceId.Value),
            };

            // Serialize our concrete class into a JSON String.
            var json = JsonConvert.SerializeObject(request);

            // Wrap our JSON inside a StringContent which then can be used by the HttpClient class.
            var httpContent = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            using (var httpClient = new System.Net.Http.HttpClient())
            {
                // Do the actual request and await the response.
                var httpResponse = await httpClient.PostAsync(DEACTIVATE_URL, httpContent);

                var responseContent = await httpResponse.Content.ReadAsStringAsync();

                var response = JsonConvert.DeserializeObject<DeactivationResponseDto>(responseContent);

                if (response.Success)
                {
                    // Only the license key, the expiry and the feature flags are cleared; the
                    // device ID and the hardware IDs stay stored.
                    UpdateParametersForDeactivation();
                }

                return (response.Success, response.ErrorMessage);
            }
        }

        /// <summary>
        /// Activation needs all of these: a stored device ID and key, all three hardware IDs equal
        /// to the live ones, and either no expiry or an expiry in yyyyMMdd form that is on or after
        /// today, so the last day still counts because the test is &gt;=.
        /// </summary>
        private bool ValidateActivation()
        {
            var deviceId = systemRepository.GetSystemParameter("AppDeviceId");
            var licenseKey = systemRepository.GetSystemParameter("AppLicenseKey");
            var motherboardId = systemRepository.GetSystemParameter("AppMotherboardId");
            var processorId = systemRepository.GetSystemParameter("AppProcessorId");
            var hddId = systemRepository.GetSystemParameter("AppHddId");
            var expirationDate = systemRepository.GetSystemParameter("AppExpirationDate");

            if (!string.IsNullOrEmpty(deviceId?.Value) &&
                !string.IsNullOrEmpty(licenseKey?.Value) &&
                motherboardId?.Value == MotherboardId &&
                processorId?.Value == ProcessorId &&
                hddId?.Value == HddId &&
                 (string.IsNullOrEmpty(expirationDate.Value) ||
                 (!string.IsNullOrEmpty(expirationDate.Value) && DateTime.ParseExact(expirationDate.Value, "yyyyMMdd", CultureInfo.CurrentCulture) >= DateTime.Today)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same hardware comparison as ValidateActivation, but it ignores the key, the device ID
        /// and the expiry.
        /// </summary>
        public bool ValidateHardware()
        {
            var motherboardId = systemRepository.GetSystemParameter("AppMotherboardId");
            var processorId = systemRepository.GetSystemParameter("AppProcessorId");
            var hddId = systemRepository.GetSystemParameter("AppHddId");

            if (motherboardId?.Value == MotherboardId &&
                processorId?.Value == ProcessorId &&
                hddId?.Value == HddId)
            {
                return true;
            }

            return false;
        }

        public void ResetDeviceId()
        {
            // The next GetActivationRequest then sends a null DeviceId.
            UpdateSystemParameter("AppDeviceId", string.Empty);
        }

        #region Private methods

        private readonly SystemRepository systemRepository = new SystemRepository();

        /// <summary>
        /// Keys are upper-case GUID strings matched against activation features; values are system
        /// parameter names that CheckRight reads.
        /// </summary>
        public Dictionary<string, string> Protocols = new Dictionary<string, string>
            {
                { "BE65A22D-80F9-4F50-BD49-297B5042E73A", "Protocol_UDP" },
                { "53F471A6-7A81-46C4-9573-3BFD143A9205", "Protocol_SW-P-08" },
                { "46F09642-AD9C-474E-B89B-B4028A036B43", "Protocol_Ember+" },
            };

        public Dictionary<string, string> Modules = new Dictionary<string, string>
            {
                { "762A3714-29A7-4EDB-94B4-86563C402308", "Module_Leagues" },
            };

        /// <summary>
        /// The device ID comes from the service response, while the key, the computer name and the
        /// hardware IDs come from the request that was sent.
        /// </summary>
        private void UpdateParametersForActivation(ActivationRequestDto request, ActivationResponseDto response)
        {
            UpdateSystemParameter("AppDeviceId", response.DeviceId.ToString());
            UpdateSystemParameter("AppLicenseKey", request.LicenseKey);
            // Stored as yyyyMMdd so that ValidateActivation can parse it back with the same
            // format.
            UpdateSystemParameter("AppExpirationDate", response.ExpirationDate.HasValue ? response.ExpirationDate.Value.ToString("yyyyMMdd") : string.Empty);
            UpdateSystemParameter("AppComputerName", request.ComputerName);
            UpdateSystemParameter("AppMotherboardId", request.MotherboardId);
            UpdateSystemParameter("AppProcessorId", request.ProcessorId);
            UpdateSystemParameter("AppHddId", request.HddId);

            // A null or empty feature list enables nothing, and flags already at "1" are not reset
            // here; features are upper-cased so they match the dictionary keys whatever their
            // case.
            if (response.Features?.Count > 0)
            {
                foreach (var feature in response.Features)
                {
                    if (Modules.ContainsKey(feature.ToString().ToUpper()))
                    {
                        UpdateSystemParameter(Modules[feature.ToString().ToUpper()], "1");
                    }

                    if (Protocols.ContainsKey(feature.ToString().ToUpper()))
                    {
                        UpdateSystemParameter(Protocols[feature.ToString().ToUpper()], "1");
                    }
                }
            }
        }

        /// <summary>
        /// An empty license key alone is enough to make ValidateActivation return false; every
        /// known module and protocol flag is set to "0".
        /// </summary>
        private void UpdateParametersForDeactivation()
        {
            UpdateSystemParameter("AppLicenseKey", string.Empty);
            UpdateSystemParameter("AppExpirationDate", string.Empty);

            foreach (var module in Modules)
            {
                UpdateSystemParameter(module.Value, "0");
            }

            foreach (var protocol in Protocols)
            {
                UpdateSystemParameter(protocol.Value, "0");
            }
        }

        /// <summary>
        /// Only the first WMI result is used, which matters on machines with more than one
        /// processor or board entry.
        /// </summary>
        private string GetHardwareId(string query, string propertyName)
        {
            var mbs = new ManagementObjectSearcher(query);
            var mbsList = mbs.Get();

            var enumerator = mbsList.GetEnumerator();
            enumerator.MoveNext();

            var queryObj = enumerator.Current;

            return queryObj[propertyName].ToString();
        }

        private string GetHddId()
        {
            // Always reads logical disk C:, so the ID follows that volume's serial rather than a
            // physical drive.
            ManagementObject disk = new ManagementObject("Win32_LogicalDisk.DeviceId=\"c:\"");
            disk.Get();
            return disk["VolumeSerialNumber"].ToString();
        }

        /// <summary>
        /// Never creates a parameter; it loads the existing one, marks it Modified and saves it, so
        /// every name passed in must already exist in the repository.
        /// </summary>
        private void UpdateSystemParameter(string name, string value)
        {
            var parameter = systemRepository.GetSystemParameter(name);
            parameter.ObjectState = Infrastructure.ObjectState.Modified;
            parameter.Value = value;

            systemRepository.SaveSystemParameter(parameter);
        }

        #endregion
    }
}
