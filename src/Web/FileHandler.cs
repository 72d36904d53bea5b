using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ICON_BIM_Desktop.Web
{
    public static class FileHandler
    {
        /// <summary>
        /// Downloads one file, relative to the site or absolute, into folder\fileName. Throws when
        /// the site has no such file or the download is cancelled; the file is written only once
        /// the site has answered with it.
        /// </summary>
        public static async Task DownloadFile(string fileLocation, string folder, string fileName, CancellationToken token)
        {
            using (HttpResponseMessage response = await WebServices.Client.GetAsync(new Uri(Queries.CurrentSite, fileLocation), token))
            {
                response.EnsureSuccessStatusCode();
                using (FileStream file = File.Create(Path.Combine(folder, fileName)))
                {
                    await response.Content.CopyToAsync(file);
                }
            }
        }
    }
}
