// Stand-in for the enterprise server's client library: each client calls the stand-in server
// (stubs/Server) over HTTP at the EnterpriseApiUri it is given, sending the access token; a
// non-success answer becomes EnterpriseApiException with the server's ErrorModel.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AI.Enterprise.API.Client.Authorization;
using AI.Enterprise.Contracts;
using AI.Enterprise.Contracts.ApiException;
using Messages.DataContracts;
using Messages.DataContracts.Enums;
using Newtonsoft.Json;

namespace AI.Enterprise.API.Client
{
    public abstract class ApiClientBase
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

        private readonly ITokenProvider _tokenProvider;
        private readonly Uri _baseUri;

        protected ApiClientBase(ITokenProvider tokenProvider, string uri)
        {
            _tokenProvider = tokenProvider;
            _baseUri = new Uri(uri.TrimEnd('/') + "/");
        }

        protected async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content = null, CancellationToken ct = default)
        {
            var request = new HttpRequestMessage(method, new Uri(_baseUri, path)) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _tokenProvider.AccessToken);
            var response = await Http.SendAsync(request, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                ErrorModel error = null;
                try
                {
                    error = JsonConvert.DeserializeObject<ErrorModel>(body);
                }
                catch (JsonException)
                {
                    // Not an error model: the raw answer becomes the message below.
                }
                throw new EnterpriseApiException(error ?? new ErrorModel { ErrorCode = ApiErrorType.Unknown, Message = body }, response.StatusCode);
            }
            return response;
        }

        protected async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null, CancellationToken ct = default)
        {
            var content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await SendAsync(method, path, content, ct);
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(ct));
        }
    }

    public class ProjectsApiClient : ApiClientBase
    {
        public ProjectsApiClient(ITokenProvider tokenProvider, string uri) : base(tokenProvider, uri)
        {
        }

        /// <summary>
        /// Pattern keys the server offers, with their descriptions.
        /// </summary>
        public Task<Dictionary<string, string>> GetPmPatternsAsync() =>
            SendAsync<Dictionary<string, string>>(HttpMethod.Get, "api/patterns");

        /// <returns>The project, or null when the server has none of that name.</returns>
        public async Task<Project> GetProjectByNameWithoutDetailsAsync(string name)
        {
            try
            {
                return await SendAsync<Project>(HttpMethod.Get, "api/projects?name=" + Uri.EscapeDataString(name ?? string.Empty));
            }
            catch (EnterpriseApiException ex) when (ex.ErrorModel.ErrorCode == ApiErrorType.ProjectNotFound)
            {
                return null;
            }
        }

        public Task<Project> CreateProjectAsync(string name, ScanSettings settings) =>
            SendAsync<Project>(HttpMethod.Post, "api/projects", new CreateProjectRequest { Name = name, Settings = settings });

        public async Task<IScanSettings> GetScanSettingsAsync(Guid projectId, Guid settingsId) =>
            await SendAsync<ScanSettings>(HttpMethod.Get, $"api/projects/{projectId}/settings/{settingsId}");

        public Task UpdateScanSettingsAsync(Guid projectId, IScanSettings settings) =>
            SendAsync<object>(HttpMethod.Put, $"api/projects/{projectId}/settings", settings.Common);

        public Task SavePoliciesRules(Guid projectId, string rules) =>
            SendAsync(HttpMethod.Put, $"api/projects/{projectId}/policies", new StringContent(rules, Encoding.UTF8, "application/json"));
    }

    public class ScanApiClient : ApiClientBase
    {
        public ScanApiClient(ITokenProvider tokenProvider, string uri) : base(tokenProvider, uri)
        {
        }

        /// <returns>The id of the queued scan result.</returns>
        public Task<Guid> StartScanAsync(Guid projectId, ScanType scanType, IDictionary<string, string> parameters) =>
            SendAsync<Guid>(HttpMethod.Post, $"api/projects/{projectId}/scans", new StartScanRequest { Type = scanType, Parameters = parameters });
    }

    public class FileContentClient : ApiClientBase
    {
        public FileContentClient(ITokenProvider tokenProvider, string uri) : base(tokenProvider, uri)
        {
        }

        /// <summary>
        /// Has the server pull the project's sources from the repository, then reports the pull's
        /// progress steps in order.
        /// </summary>
        public async Task UpdateRepositoryAsync(Guid projectId, SourceControlSettings settings, Func<RepositoryProgress, Task> progress, CancellationToken ct)
        {
            var steps = await SendAsync<List<RepositoryProgress>>(HttpMethod.Post, $"api/projects/{projectId}/repository", settings, ct);
            foreach (var step in steps)
            {
                await progress(step);
            }
        }
    }

    public class StoreClient : ApiClientBase
    {
        public StoreClient(ITokenProvider tokenProvider, string uri) : base(tokenProvider, uri)
        {
        }

        /// <summary>
        /// Sends the folder as a zip; progress gets the percent sent.
        /// </summary>
        public async Task UploadSources(Guid projectId, string directory, Action<int> progress, CancellationToken ct)
        {
            var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(directory, zip);
            var content = new ProgressContent(zip.ToArray(), progress);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
            await SendAsync(HttpMethod.Post, $"api/projects/{projectId}/sources", content, ct);
        }

        /// <summary>
        /// Writes the scan's report files into the folder; progress gets the percent of files done.
        /// </summary>
        public async Task DownloadReports(Guid projectId, Guid scanResultId, string folder, Action<int> progress, CancellationToken ct)
        {
            var path = $"api/projects/{projectId}/scans/{scanResultId}/reports";
            var names = await SendAsync<List<string>>(HttpMethod.Get, path, null, ct);
            Directory.CreateDirectory(folder);
            for (var i = 0; i < names.Count; i++)
            {
                var response = await SendAsync(HttpMethod.Get, path + "/" + Uri.EscapeDataString(names[i]), null, ct);
                await File.WriteAllBytesAsync(Path.Combine(folder, Path.GetFileName(names[i])), await response.Content.ReadAsByteArrayAsync(ct), ct);
                progress((i + 1) * 100 / names.Count);
            }
        }

        /// <summary>
        /// Request body sent in chunks, reporting each new percent.
        /// </summary>
        private sealed class ProgressContent : HttpContent
        {
            private const int ChunkSize = 64 * 1024;
            private readonly byte[] _data;
            private readonly Action<int> _progress;

            public ProgressContent(byte[] data, Action<int> progress)
            {
                _data = data;
                _progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var reported = -1;
                for (var sent = 0; sent < _data.Length || reported < 100;)
                {
                    var count = Math.Min(ChunkSize, _data.Length - sent);
                    await stream.WriteAsync(_data, sent, count);
                    sent += count;
                    var percent = _data.Length == 0 ? 100 : (int)(sent * 100L / _data.Length);
                    if (percent != reported)
                    {
                        _progress(percent);
                        reported = percent;
                    }
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _data.Length;
                return true;
            }
        }
    }

    public class UpdateApiClient : ApiClientBase
    {
        public UpdateApiClient(ITokenProvider tokenProvider, string uri) : base(tokenProvider, uri)
        {
        }

        /// <summary>
        /// Whether the server knows a release of the product newer than the version given.
        /// </summary>
        public Task<bool> HasNewVersionAsync(string product, string version, CancellationToken ct) =>
            SendAsync<bool>(HttpMethod.Get, $"api/updates/{Uri.EscapeDataString(product)}/has-new?version={Uri.EscapeDataString(version ?? string.Empty)}", null, ct);
    }
}
