// Stand-in for the enterprise server's client library: the contracts the aisa CLI uses, plus the
// request and notification shapes that this stand-in client and the stand-in server share.
using System;
using System.Collections.Generic;
using System.Net;
using AI.Enterprise.Contracts.ApiException;
using Messages.DataContracts;
using Messages.DataContracts.Enums;

namespace AI.Enterprise.Contracts
{
    public class Project
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid SettingsId { get; set; }
    }

    public class CreateProjectRequest
    {
        public string Name { get; set; }

        public ScanSettings Settings { get; set; }
    }

    public class StartScanRequest
    {
        public ScanType Type { get; set; }

        public IDictionary<string, string> Parameters { get; set; }
    }

    /// <summary>
    /// One server notification: its event name, the id it concerns (a scan result) and the message
    /// as JSON; Sequence orders them.
    /// </summary>
    public class NotificationEnvelope
    {
        public long Sequence { get; set; }

        public string EventName { get; set; }

        public Guid Id { get; set; }

        public string Payload { get; set; }
    }

    /// <summary>
    /// Progress of a repository pull: Stage, an optional SubStage, and percent done.
    /// </summary>
    public class RepositoryProgress
    {
        public string Stage { get; set; }

        public string SubStage { get; set; }

        public int Value { get; set; }
    }
}

namespace AI.Enterprise.Contracts.ApiException
{
    public enum ApiErrorType
    {
        Unknown,
        Unauthorized,
        InvalidRequest,
        ProjectNotFound,
        ScanNotFound,
        NoActiveScanAgents,
        RepositoryPullFailed
    }

    public class ErrorModel
    {
        public ApiErrorType ErrorCode { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// A non-success answer of the server, with the error it sent.
    /// </summary>
    public class EnterpriseApiException : Exception
    {
        public EnterpriseApiException(ErrorModel errorModel, HttpStatusCode statusCode)
            : base($"{(int)statusCode} {errorModel.ErrorCode}: {errorModel.Message}")
        {
            ErrorModel = errorModel;
        }

        public ErrorModel ErrorModel { get; }
    }
}
