/*
 * Builds the storage paths of files as plain strings, with each argument placed as one path level
 * and not escaped, so an id holding "/" adds levels. Project files sit under projects/{projectId};
 * two private helpers give the PIN-field and PDRP prefixes, so a change to either moves every path
 * built on it. Measurement files sit apart, under measurements/{measurementId}.
 */
namespace BrideNex.Shared.Constants;

/// <summary>
/// Where the backend keeps each file of a project, a PIN, a PDRP or a measurement.
/// </summary>
public static class FilePathConstructor
{
    /// <summary>
    /// One fixed name per PIN, so each PIN has a single PDF here.
    /// </summary>
    public static string GetPinPath(string projectId, string pinId) => $"projects/{projectId}/pins/{pinId}/pin.pdf";

    /// <summary>
    /// Sits directly in the project folder, beside its pins and periods.
    /// </summary>
    public static string GetAgreementPath(string projectId) => $"projects/{projectId}/agreement.pdf";

    /// <summary>
    /// Ownership and permission each have one fixed name per field.
    /// </summary>
    public static string GetProjectAreaOwnershipDocumentsPath(string projectId, string pinId, string fieldId) =>
        $"{PinFieldPath(projectId, pinId, fieldId)}/ownership.pdf";

    public static string GetProjectAreaPermissionDocumentsPath(string projectId, string pinId, string fieldId) =>
        $"{PinFieldPath(projectId, pinId, fieldId)}/permission.pdf";

    /// <summary>
    /// Boundaries and excluded areas are folders keyed by file name, so a field can hold several of
    /// each.
    /// </summary>
    public static string GetProjectAreaBoundariesPath(string projectId, string pinId, string fieldId, string fileName) =>
        $"{PinFieldPath(projectId, pinId, fieldId)}/boundaries/{fileName}";

    public static string GetProjectAreaExcludedBoundariesPath(string projectId, string pinId, string fieldId, string fileName) =>
        $"{PinFieldPath(projectId, pinId, fieldId)}/excluded/{fileName}";

    /// <summary>
    /// Example: index "2" and file "a.kml" give
    /// projects/p/periods/q/pdrps/d/projectArea/2/boundaries/a.kml.
    /// </summary>
    public static string GetPdrpProjectAreaBoundariesPath(string projectId, string projectPeriodId, string pdrpId, string index, string fileName) =>
        $"{PdrpPath(projectId, projectPeriodId, pdrpId)}/projectArea/{index}/boundaries/{fileName}";

    public static string GetPdrpProjectAreaExcludedBoundariesPath(string projectId, string projectPeriodId, string pdrpId, string index, string fileName) =>
        $"{PdrpPath(projectId, projectPeriodId, pdrpId)}/projectArea/{index}/excluded/{fileName}";

    public static string GetPdrpProjectManagingDataQualityPath(string projectId, string projectPeriodId, string pdrpId, string fileName) =>
        $"{PdrpPath(projectId, projectPeriodId, pdrpId)}/managingDataQuality/{fileName}";

    /// <summary>
    /// The scan path of one part of a measurement: a GeoJSON line.
    /// </summary>
    public static string GetMeasurementPath(string measurementId, string partId) => $"measurements/{measurementId}/parts/{partId}/path.geojson";

    /// <summary>
    /// The carbon samples of a measurement: a CSV with a Latitude and a Longitude column.
    /// </summary>
    public static string GetMeasurementCarbonPath(string measurementId) => $"measurements/{measurementId}/carbon.csv";

    /// <summary>
    /// Shared by the four PIN-field methods.
    /// </summary>
    private static string PinFieldPath(string projectId, string pinId, string fieldId) => $"projects/{projectId}/pins/{pinId}/projectArea/{fieldId}";

    /// <summary>
    /// Shared by the three PDRP methods.
    /// </summary>
    private static string PdrpPath(string projectId, string projectPeriodId, string pdrpId) => $"projects/{projectId}/periods/{projectPeriodId}/pdrps/{pdrpId}";
}
