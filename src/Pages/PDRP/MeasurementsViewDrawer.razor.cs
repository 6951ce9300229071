/*
 * Shows one measurement in a drawer, drawing map overlays from its data and offering file exports.
 * The main map gets a scan path polyline for each part, a marker for each point in the
 * measurement's carbon CSV, and the zone polygon with its excluded areas. Each per-part map gets
 * that part's path plus the same zone. PrepareAsync stores the measurement, sizes the per-part map
 * array and draws on the main map only if that map already exists. Every overlay goes into four
 * shared lists, which OnCloseDrawer detaches and resets when the drawer closes.
 */
using BlazorDownloadFile;
using Zaldetor.Model.Measurements;
using Zaldetor.Model.Projects;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Import.ShapefileParser;
using BrideNex.Commons.Client.Theme;
using BrideNex.Shared;
using BrideNex.Shared.Constants;
using BrideNex.Shared.Responses;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace BrideNex.Program.Manager.Client.Pages.PDRP
{
    public partial class MeasurementsViewDrawer
    {
        [Inject]
        private ISnackbar Toaster { get; set; } = null!;
        [Inject]
        private IBlazorDownloadFileService DownloadFileService { get; set; } = null!;
        [Inject]
        private IMediator Mediatr { get; set; } = null!;

        [Parameter]
        public bool Open { get; set; }
        [Parameter]
        public EventCallback<bool> OpenChanged { get; set; }

        private ProjectAreaField Field { get; set; } = new ProjectAreaField();
        private Measurement Measurement { get; set; } = new Measurement();
        /// <summary>
        /// Starts true and is cleared only by PrepareAsync, so the drawer shows as loading until a
        /// measurement is supplied.
        /// </summary>
        private bool IsLoading = true;
        private bool isOpenScan = true;
        /// <summary>
        /// Zone polygons from the main map and from every part map all collect here, so closing the
        /// drawer detaches them together.
        /// </summary>
        protected List<GoogleMapsComponents.Maps.Polygon> partPolygons = new List<GoogleMapsComponents.Maps.Polygon>();
        protected List<GoogleMapsComponents.Maps.Polygon> excludedPartPolygons = new List<GoogleMapsComponents.Maps.Polygon>();
        protected List<GoogleMapsComponents.Maps.Polyline> partPolylines = new List<GoogleMapsComponents.Maps.Polyline>();
        protected List<GoogleMapsComponents.Maps.Marker> partMarker = new List<GoogleMapsComponents.Maps.Marker>();
        /// <summary>
        /// Keyed by panel index and written by ExpandedChanged; an index that was never toggled has
        /// no entry.
        /// </summary>
        protected Dictionary<int, bool> isPanelExpanded = new Dictionary<int, bool>();

        /// <summary>
        /// One slot per measurement part, allocated by PrepareAsync only when the part count is
        /// above zero; otherwise the previous array (initially null) is kept.
        /// </summary>
        protected GoogleMapsComponents.GoogleMap[]? mapsPart;
        /// <summary>
        /// Flipped rather than set by ToggleLoadingMap, so each draw method calls it in pairs at
        /// start and end to return it to its earlier value.
        /// </summary>
        private bool IsLoadingMap = false;

        /// <summary>
        /// The initial view is zoom 10 at latitude 0, longitude 0; the draw methods recenter once
        /// zone or carbon data is loaded.
        /// </summary>
        protected GoogleMapsComponents.Maps.MapOptions mapOptions = new GoogleMapsComponents.Maps.MapOptions()
        {
            Zoom = 10,
            Center = new GoogleMapsComponents.Maps.LatLngLiteral(0, 0),
            MapTypeId = GoogleMapsComponents.Maps.MapTypeId.Roadmap
        };

        /// <summary>
        /// Main map reference; PrepareAsync draws only when it is non-null, and every Create method
        /// dereferences it, so it must be set before any overlay is built.
        /// </summary>
        GoogleMapsComponents.GoogleMap? map;

        protected void ExpandedChanged(bool newVal, int index)
        {
            // The indexer assignment adds or overwrites, so toggling the same panel repeatedly
            // never throws on a duplicate key.
            isPanelExpanded[index] = newVal;
        }

        protected async Task<GoogleMapsComponents.Maps.Polygon> CreatePolygon(List<GoogleMapsComponents.Maps.LatLngLiteral> coordinates, bool isExcluded, GoogleMapsComponents.GoogleMap? googleMap = null)
        {
            // The JS runtime is always taken from the main map, even when a part map is passed, so
            // the main map must exist even when drawing on a part map.
            IJSRuntime jsRuntime = map!.JsRuntime;
            // Excluded areas use a semi-orange fill at 0.8 opacity with z-index 10, so they sit
            // visibly above the zone polygon at z-index 1 and 0.5 opacity.
            GoogleMapsComponents.Maps.PolygonOptions polygonOptions = new GoogleMapsComponents.Maps.PolygonOptions()
            {
                StrokeColor = ZaldetorTheme.Black,
                FillColor = isExcluded ? ZaldetorTheme.SemiOrange : ZaldetorTheme.Orange,
                FillOpacity = isExcluded ? 0.8f : 0.5f,
                Draggable = false,
                Editable = false,
                ZIndex = isExcluded ? 10 : 1,
                Map = googleMap is null ? map!.InteropObject : googleMap.InteropObject
            };

            GoogleMapsComponents.Maps.Polygon polygon = await GoogleMapsComponents.Maps.Polygon.CreateAsync(jsRuntime, polygonOptions);
            // The path is applied after creation; the polygon is already attached to the chosen
            // map through its options.
            await polygon.SetPath(coordinates);
            return polygon;
        }

        protected async Task<GoogleMapsComponents.Maps.Marker> CreateMarker(CarbonCsv coordinate)
        {
            // Markers are always placed on the main map; there is no part-map variant.
            IJSRuntime jsRuntime = map!.JsRuntime;
            // A 12 by 12 icon anchored at (6, 6) centres the circle image on the coordinate;
            // z-index 100 keeps markers above polylines (99) and polygons (1 or 10).
            GoogleMapsComponents.Maps.MarkerOptions markerOptions = new GoogleMapsComponents.Maps.MarkerOptions()
            {
                Icon = new GoogleMapsComponents.Maps.Icon()
                {
                    Anchor = new GoogleMapsComponents.Maps.Point()
                    {
                        X = 6,
                        Y = 6
                    },
                    Size = new GoogleMapsComponents.Maps.Size()
                    {
                        Width = 12,
                        Height = 12
                    },
                    Url = "Images/blue-circle.png"
                },
                Draggable = false,
                Clickable = false,
                Map = map!.InteropObject,
                ZIndex = 100,
            };

            GoogleMapsComponents.Maps.Marker marker = await GoogleMapsComponents.Maps.Marker.CreateAsync(jsRuntime, markerOptions);
            await marker.SetPosition(new GoogleMapsComponents.Maps.LatLngLiteral(coordinate.Latitude, coordinate.Longitude));
            return marker;
        }

        protected async Task<GoogleMapsComponents.Maps.Polyline> CreatePolyline(List<GoogleMapsComponents.Maps.LatLngLiteral> coordinates, GoogleMapsComponents.GoogleMap? googleMap = null)
        {
            // Unlike CreatePolygon, the runtime comes from the target map when one is given,
            // falling back to the main map.
            IJSRuntime jsRuntime = googleMap is null ? map!.JsRuntime : googleMap.JsRuntime;
            GoogleMapsComponents.Maps.PolylineOptions PolylineOptions = new GoogleMapsComponents.Maps.PolylineOptions()
            {
                Draggable = false,
                Editable = false,
                Clickable = false,
                Map = googleMap == null ? map!.InteropObject : googleMap.InteropObject,
                StrokeWeight = 3,
                StrokeOpacity = 1f,
                StrokeColor = ZaldetorTheme.Black,
                ZIndex = 99
            };

            GoogleMapsComponents.Maps.Polyline polyline = await GoogleMapsComponents.Maps.Polyline.CreateAsync(jsRuntime, PolylineOptions);
            await polyline.SetPath(coordinates);
            return polyline;
        }

        /// <summary>
        /// A false argument means the drawer is closing, and only then are the zone and excluded
        /// polygons, scan paths and sample points detached and their lists reset.
        /// </summary>
        protected virtual async Task OnCloseDrawer(bool open)
        {
            // A true argument skips all cleanup and only updates Open and notifies the parent.
            if (!open)
            {
                foreach (GoogleMapsComponents.Maps.Polygon polygon in partPolygons)
                {
                    await polygon.SetMap(null);
                }

                foreach (GoogleMapsComponents.Maps.Polygon excludedPolygon in excludedPartPolygons)
                {
                    await excludedPolygon.SetMap(null);
                }

                foreach (GoogleMapsComponents.Maps.Polyline polyline in partPolylines)
                {
                    await polyline.SetMap(null);
                }

                foreach (GoogleMapsComponents.Maps.Marker marker in partMarker)
                {
                    await marker.SetMap(null);
                }

                // Fresh lists mean the next PrepareAsync or part-map draw starts with no overlays
                // from the previous measurement.
                partPolygons = new List<GoogleMapsComponents.Maps.Polygon>();
                excludedPartPolygons = new List<GoogleMapsComponents.Maps.Polygon>();
                partPolylines = new List<GoogleMapsComponents.Maps.Polyline>();
                partMarker = new List<GoogleMapsComponents.Maps.Marker>();
            }
            Open = open;
            // Raising OpenChanged keeps a parent's two-way binding of Open in step with the
            // drawer's state.
            await OpenChanged.InvokeAsync(Open);
        }

        public async Task PrepareAsync(Measurement measurement, string backTitle)
        {
            BackTitle = backTitle;
            Measurement = measurement;

            // If the measurement or its parts are null, the null-conditional comparison is false
            // and no array is allocated.
            if (Measurement?.Parts?.Count > 0)
            {
                mapsPart = new GoogleMapsComponents.GoogleMap[Measurement.Parts.Count];
            }

            // When the main map has not been created yet, this call draws nothing and only updates
            // the stored measurement and loading flag.
            if (map != null)
            {
                await OnAfterMapInit();
            }

            IsLoading = false;
            // Needed because PrepareAsync is called from outside the component's own event
            // handling, so Blazor would not re-render on its own.
            StateHasChanged();
        }

        protected async Task ExportKml(string fieldName)
        {
            // The export is selected by measurement id and project period; fieldName only names
            // the file, so "North" downloads as "North.zip".
            DataCommandClientResponse<FileApiResponseDto> response = await Mediatr.Send(new ExportAsKmlRequestCommand() { MeasurementId = Measurement.Id, ProjectPeriodId = Measurement.ProjectPeriodId });
            if (response.Data.IsSuccess)
            {
                // Files larger than the FileMaxSizes.MB40 limit passed here are not downloaded.
                await DownloadFileService.DownloadFile(fieldName + ".zip", response.Data.Content, FileMaxSizes.MB40, "application/zip");
            }
            else
            {
                Toaster.Add($"Cannot export as KML.", MudBlazor.Severity.Error);
            }
        }

        protected async Task DownloadResults(string id)
        {
            // The request always uses the current Measurement.Id as its single id, and the file is
            // named from Measurement.FieldName, e.g. "North Results.zip".
            DataCommandClientResponse<FileApiResponseDto> response = await Mediatr.Send(new DownloadAllResultsMapsRequestCommand() { Ids = new List<string>() { Measurement.Id } });
            if (response.Data.IsSuccess)
            {
                await DownloadFileService.DownloadFile(Measurement.FieldName + " Results.zip", response.Data.Content, FileMaxSizes.MB40, "application/zip");
            }
            else
            {
                Toaster.Add($"Cannot download files results", MudBlazor.Severity.Error);
            }
        }

        private async Task OnAfterMapInit()
        {
            // Paired with the toggle at the end of the method, so the loading flag returns to its
            // value before the draw.
            ToggleLoadingMap();
            // Each part's path file is fetched separately; a failed response or one with no
            // content skips that part without any message.
            foreach (MeasurementPart part in Measurement.Parts)
            {
                string measurementBoundariesPath = FilePathConstructor.GetMeasurementPath(Measurement.Id, part.Id);
                var responseMeasurementBoundaries = await Mediatr.Send(new GetMeasurementFileRequestCommand() { Path = measurementBoundariesPath });
                if (responseMeasurementBoundaries.Data.IsSuccess && responseMeasurementBoundaries.Data.Content != null)
                {
                    // The parsed path is drawn on the main map, since no map argument is passed to
                    // CreatePolyline.
                    List<GoogleMapsComponents.Maps.LatLngLiteral> cordinates = await PathImporter.ParsePathToCoordinates(responseMeasurementBoundaries.Data.Content);
                    GoogleMapsComponents.Maps.Polyline pathPolyline = await CreatePolyline(cordinates);
                    partPolylines.Add(pathPolyline);
                }
            }

            // Carbon
            string carbonPath = FilePathConstructor.GetMeasurementCarbonPath(Measurement.Id);
            // The carbon CSV gives one marker per row; an unsuccessful fetch, empty content or
            // zero parsed rows leaves the map without markers and without this recentering.
            var responseCarbonPath = await Mediatr.Send(new GetMeasurementFileRequestCommand() { Path = carbonPath });
            if (responseCarbonPath.Data.IsSuccess && responseCarbonPath.Data.Content != null)
            {
                List<CarbonCsv> points = CsvImporterHelper.CsvImporterHelperParse<CarbonCsv>(responseCarbonPath.Data.Content);
                if (points != null && points.Any())
                {
                    foreach (CarbonCsv coordinate in points)
                    {
                        GoogleMapsComponents.Maps.Marker marker = await CreateMarker(coordinate);
                        partMarker.Add(marker);
                    }

                    // The centre is computed from all carbon points, but the zone block below
                    // recenters again, so the zone's centre wins when both exist.
                    GoogleMapsComponents.Maps.LatLngLiteral center = ShapeFileReader.GetCentralGeoCoordinate(points.Select(x => new GoogleMapsComponents.Maps.LatLngLiteral
                    {
                        Lat = x.Latitude,
                        Lng = x.Longitude
                    }).ToList());
                    await map!.InteropObject.SetCenter(new GoogleMapsComponents.Maps.LatLngLiteral(center.Lat, center.Lng));
                }
            }

            // Zoom 14 and the zone's centre are applied only when boundaries exist; otherwise the
            // main map keeps the carbon centre or its initial view.
            if (Measurement?.Zone?.Boundaries != null)
            {
                await map!.InteropObject.SetZoom(14);
                List<GoogleMapsComponents.Maps.LatLngLiteral> cordinates = PolygonUtils.ToGoogleCoordinates(Measurement.Zone.Boundaries);
                GoogleMapsComponents.Maps.LatLngLiteral center = ShapeFileReader.GetCentralGeoCoordinate(cordinates);
                await map!.InteropObject.SetCenter(new GoogleMapsComponents.Maps.LatLngLiteral(center.Lat, center.Lng));
                GoogleMapsComponents.Maps.Polygon polygon = await CreatePolygon(cordinates, false);
                partPolygons.Add(polygon);

                // Excluded areas are drawn only inside this branch, so a measurement without zone
                // boundaries shows none even if it lists excluded areas.
                foreach (ExcludedAreaPart excluded in Measurement.Zone.ExcludedArea)
                {
                    List<GoogleMapsComponents.Maps.LatLngLiteral> excludedCordinates = PolygonUtils.ToGoogleCoordinates(excluded.Boundaries);
                    GoogleMapsComponents.Maps.Polygon excludedPolygon = await CreatePolygon(excludedCordinates, true);
                    excludedPartPolygons.Add(excludedPolygon);
                }
            }
            ToggleLoadingMap();
        }

        private async Task OnAfterMapInitPart(GoogleMapsComponents.GoogleMap mapPart, MeasurementPart part)
        {
            ToggleLoadingMap();
            // A null part skips only the path; the zone and excluded areas below are still drawn
            // on the part map.
            if (part is not null)
            {
                string measurementBoundariesPath = FilePathConstructor.GetMeasurementPath(Measurement.Id, part.Id);
                var responseMeasurementBoundaries = await Mediatr.Send(new GetMeasurementFileRequestCommand() { Path = measurementBoundariesPath });
                if (responseMeasurementBoundaries.Data.IsSuccess && responseMeasurementBoundaries.Data.Content != null)
                {
                    List<GoogleMapsComponents.Maps.LatLngLiteral> cordinates = await PathImporter.ParsePathToCoordinates(responseMeasurementBoundaries.Data.Content);
                    GoogleMapsComponents.Maps.Polyline pathPolyline = await CreatePolyline(cordinates, mapPart);
                    partPolylines.Add(pathPolyline);
                }
            }

            // Same condition as the main-map draw, written out explicitly; here the else branch
            // gives the part map a fallback view.
            if (Measurement != null && Measurement.Zone != null && Measurement.Zone.Boundaries != null)
            {
                await mapPart.InteropObject.SetZoom(14);
                List<GoogleMapsComponents.Maps.LatLngLiteral> cordinates = PolygonUtils.ToGoogleCoordinates(Measurement.Zone.Boundaries);
                GoogleMapsComponents.Maps.LatLngLiteral center = ShapeFileReader.GetCentralGeoCoordinate(cordinates);
                await mapPart.InteropObject.SetCenter(new GoogleMapsComponents.Maps.LatLngLiteral(center.Lat, center.Lng));
                GoogleMapsComponents.Maps.Polygon polygon = await CreatePolygon(cordinates, false, mapPart);
                partPolygons.Add(polygon);

                foreach (ExcludedAreaPart excluded in Measurement.Zone.ExcludedArea)
                {
                    List<GoogleMapsComponents.Maps.LatLngLiteral> excludedCordinates = PolygonUtils.ToGoogleCoordinates(excluded.Boundaries);
                    GoogleMapsComponents.Maps.Polygon excludedPolygon = await CreatePolygon(excludedCordinates, true, mapPart);
                    excludedPartPolygons.Add(excludedPolygon);
                }
            }
            else
            {
                // Without zone boundaries the part map shows the whole world at zoom 1 centred on
                // (0, 0).
                await mapPart.InteropObject.SetZoom(1);
                await mapPart.InteropObject.SetCenter(new GoogleMapsComponents.Maps.LatLngLiteral(0, 0));
            }
            ToggleLoadingMap();
        }

        protected void ToggleLoadingMap()
        {
            // Two consecutive calls restore the original value; each call re-renders so a loading
            // indicator can follow the flag.
            IsLoadingMap = !IsLoadingMap;
            StateHasChanged();
        }
    }
}
