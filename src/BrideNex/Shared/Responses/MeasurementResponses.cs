/*
 * Backend answers carrying measurements or carbon intensity scores; both lists start empty rather
 * than null.
 */
using BrideNex.Shared.Responses.Base;
using Zaldetor.Model.Measurements;

namespace BrideNex.Shared.Responses;

public class MeasurementsResponseDto : ApiResponseDto
{
    public List<Measurement> Measurements { get; set; } = new();
}

public class CarbonIntensityScoresResponseDto : ApiResponseDto
{
    public List<CarbonIntensityScore> CarbonIntensityScores { get; set; } = new();
}
