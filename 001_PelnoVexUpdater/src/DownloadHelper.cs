/*
 * Downloads an update by numeric id over HTTP, blocking until done, and saves it under the given
 * name in a local folder, creating the folder if needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace PelnoVex.Updater {
    public static class DownloadHelper {
        private const String URL = "https://updates.example/Update/DownloadV1/";

        private static readonly HttpClient httpClient = new HttpClient();

        public static void DownloadFile(int id, String localFolder, String fileName) {
            if (!Directory.Exists(localFolder)) Directory.CreateDirectory(localFolder);

            // The id is appended to the base URL, so id 7 requests the path ending in
            // DownloadV1/7.
            var response = httpClient.GetAsync(URL + id).Result;
            // Throws on a non-success status before any local file is created or overwritten.
            response.EnsureSuccessStatusCode();

            using (Stream source = response.Content.ReadAsStreamAsync().Result) {
                // FileMode.Create replaces any existing file with the same name.
                using (FileStream destination = new FileStream(Path.Combine(localFolder, fileName), FileMode.Create)) {
                    source.Seek(0, SeekOrigin.Begin);
                    source.CopyTo(destination);
                }
            }
        }
    }
}
