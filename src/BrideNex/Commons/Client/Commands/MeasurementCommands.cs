/*
 * Requests about measurements. CommandHandler posts each one as JSON to api/ followed by its class
 * name, so a class name is also its backend route, and each answers with the DTO named in its
 * IRequest.
 */
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;

namespace BrideNex.Commons.Client.Commands;

public class GetMeasurementsByIdsRequestCommand : IRequest<DataCommandClientResponse<MeasurementsResponseDto>>
{
    /// <summary>
    /// Several ids go in one request. The array is empty by default, never null.
    /// </summary>
    public string[] MeasurementId { get; set; } = [];
}

public class GetMeasurementFileRequestCommand : IRequest<DataCommandClientResponse<FileApiResponseDto>>
{
    public string Path { get; set; } = string.Empty;
}

/// <summary>
/// One ZIP of the files of the measurements.
/// </summary>
public class DownloadAllResultsMapsRequestCommand : IRequest<DataCommandClientResponse<FileApiResponseDto>>
{
    /// <summary>
    /// With no ids, an empty JSON list is sent.
    /// </summary>
    public List<string> Ids { get; set; } = new();
}

public class ExportAsKmlRequestCommand : IRequest<DataCommandClientResponse<FileApiResponseDto>>
{
    public string MeasurementId { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
}

/// <summary>
/// Asks for the scores belonging to one PDRP.
/// </summary>
public class GetCarbonIntensityScoresRequestCommand : IRequest<DataCommandClientResponse<CarbonIntensityScoresResponseDto>>
{
    public string PdrpId { get; set; } = string.Empty;
}
