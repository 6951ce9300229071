namespace Zaldetor.Model.Measurements;

/// <summary>
/// A soil carbon measurement of one field: the zone measured, the scanned parts and the results.
/// </summary>
public class Measurement
{
    public string Id { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
    public string FieldName { get; set; } = string.Empty;
    public MeasurementZone Zone { get; set; } = new();
    public List<MeasurementPart> Parts { get; set; } = new();
    public List<MeasurementResult> Results { get; set; } = new();
}

public class MeasurementZone
{
    /// <summary>
    /// Square metres.
    /// </summary>
    public double ComputedArea { get; set; }
    public GeoPolygon Boundaries { get; set; }
    public List<ExcludedAreaPart> ExcludedArea { get; set; } = new();
}

public class ExcludedAreaPart
{
    public GeoPolygon Boundaries { get; set; } = new();
}

public class MeasurementPart
{
    public string Id { get; set; } = string.Empty;
}

/// <summary>
/// Tonnes of carbon in the upper 30 cm, and the error of that figure.
/// </summary>
public class MeasurementResult
{
    public double Total30cm { get; set; }
    public double Total30cmError { get; set; }
}

/// <summary>
/// A sample point of the carbon CSV file.
/// </summary>
public class CarbonCsv
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

/// <summary>
/// A GeoJSON polygon: rings of [longitude, latitude] positions, the outer ring first.
/// </summary>
public class GeoPolygon
{
    public string Type { get; set; } = "Polygon";
    public List<List<double[]>> Coordinates { get; set; } = new();
}

/// <summary>
/// A measurement a plan refers to.
/// </summary>
public class MeasurementReference
{
    public string Id { get; set; } = string.Empty;
}

/// <summary>
/// The carbon intensity of a crop grown on a field of a plan, in kg CO2e per tonne harvested.
/// </summary>
public class CarbonIntensityScore
{
    public string Id { get; set; } = string.Empty;
    public string PdrpId { get; set; } = string.Empty;
    public string FieldName { get; set; } = string.Empty;
    public string Crop { get; set; } = string.Empty;
    public int Year { get; set; }
    public double Score { get; set; }
}
