using BrideNex.Commons.Client.Validation;
using FluentValidation;
using Zaldetor.Model.Projects.PDRP;

namespace BrideNex.Commons.Client.Forms.Projects.PDRP.Model;

/// <summary>
/// The form of a PDRP-only section: its text, as the stored section holds it.
/// </summary>
public abstract class PdrpSectionFormModel<TEntity> where TEntity : PdrpTextSection, new()
{
    protected PdrpSectionFormModel()
    {
    }

    protected PdrpSectionFormModel(TEntity entity)
    {
        Description = entity.Description;
    }

    public string Description { get; set; } = string.Empty;

    public TEntity ToDbEntity() => new() { Description = Description };

    /// <summary>
    /// The properties the form changes in the stored section, named "Section.Property".
    /// </summary>
    public static List<PDRPChangedProperty> GetChangerHistory(string section, PdrpSectionFormModel<TEntity> model, TEntity stored) =>
        model.Description == stored.Description
            ? new()
            : new() { new() { PropertyName = $"{section}.Description", OldValue = stored.Description, NewValue = model.Description } };

    public abstract class Validator<TModel> : BaseFluentValidator<TModel> where TModel : PdrpSectionFormModel<TEntity>
    {
        protected Validator()
        {
            RuleFor(x => x.Description).NotEmpty().WithMessage("This field is required.");
        }
    }
}

public class ProjectRelationWithRegenerativeAgFormModel : PdrpSectionFormModel<ProjectRelationWithRegenerativeAg>
{
    public ProjectRelationWithRegenerativeAgFormModel() { }
    public ProjectRelationWithRegenerativeAgFormModel(ProjectRelationWithRegenerativeAg entity) : base(entity) { }
    public class ProjectRelationWithRegenerativeAgFluentValidator : Validator<ProjectRelationWithRegenerativeAgFormModel> { }
}

public class ProjectInvestmentAnalysisFormModel : PdrpSectionFormModel<ProjectInvestmentAnalysis>
{
    public ProjectInvestmentAnalysisFormModel() { }
    public ProjectInvestmentAnalysisFormModel(ProjectInvestmentAnalysis entity) : base(entity) { }
    public class ProjectInvestmentAnalysisFluentValidator : Validator<ProjectInvestmentAnalysisFormModel> { }
}

public class ProjectRegionRegenerativeAgProfileFormModel : PdrpSectionFormModel<ProjectRegionRegenerativeAgProfile>
{
    public ProjectRegionRegenerativeAgProfileFormModel() { }
    public ProjectRegionRegenerativeAgProfileFormModel(ProjectRegionRegenerativeAgProfile entity) : base(entity) { }
    public class ProjectRegionRegenerativeAgProfileFluentValidator : Validator<ProjectRegionRegenerativeAgProfileFormModel> { }
}

public class ProjectActivityMonitoringFormModel : PdrpSectionFormModel<ProjectActivityMonitoring>
{
    public ProjectActivityMonitoringFormModel() { }
    public ProjectActivityMonitoringFormModel(ProjectActivityMonitoring entity) : base(entity) { }
    public class ProjectActivityMonitoringFluentValidator : Validator<ProjectActivityMonitoringFormModel> { }
}

public class ProjectGhgSsrForMonitoringFormModel : PdrpSectionFormModel<ProjectGhgSsrForMonitoring>
{
    public ProjectGhgSsrForMonitoringFormModel() { }
    public ProjectGhgSsrForMonitoringFormModel(ProjectGhgSsrForMonitoring entity) : base(entity) { }
    public class ProjectGhgSsrForMonitoringFluentValidator : Validator<ProjectGhgSsrForMonitoringFormModel> { }
}

public class ProjectBaselineGhgSsrFormModel : PdrpSectionFormModel<ProjectBaselineGhgSsr>
{
    public ProjectBaselineGhgSsrFormModel() { }
    public ProjectBaselineGhgSsrFormModel(ProjectBaselineGhgSsr entity) : base(entity) { }
    public class ProjectBaselineGhgSsrFluentValidator : Validator<ProjectBaselineGhgSsrFormModel> { }
}

public class ProjectRiskAssessmentFormModel : PdrpSectionFormModel<ProjectRiskAssessment>
{
    public ProjectRiskAssessmentFormModel() { }
    public ProjectRiskAssessmentFormModel(ProjectRiskAssessment entity) : base(entity) { }
    public class ProjectRiskAssessmentFluentValidator : Validator<ProjectRiskAssessmentFormModel> { }
}

public class ProjectBarrierAssessmentFormModel : PdrpSectionFormModel<ProjectBarrierAssessment>
{
    public ProjectBarrierAssessmentFormModel() { }
    public ProjectBarrierAssessmentFormModel(ProjectBarrierAssessment entity) : base(entity) { }
    public class ProjectBarrierAssessmentFluentValidator : Validator<ProjectBarrierAssessmentFormModel> { }
}

public class LeakageFormModel : PdrpSectionFormModel<Leakage>
{
    public LeakageFormModel() { }
    public LeakageFormModel(Leakage entity) : base(entity) { }
    public class LeakageFluentValidator : Validator<LeakageFormModel> { }
}

/// <summary>
/// The data quality section also keeps a records file: the stored one (RecordsPath) or a newly picked one (RecordsFile).
/// </summary>
public class ProjectManagingDataQualityFormModel : PdrpSectionFormModel<ProjectManagingDataQuality>
{
    public ProjectManagingDataQualityFormModel() { }

    public ProjectManagingDataQualityFormModel(ProjectManagingDataQuality entity) : base(entity)
    {
        RecordsPath = entity.RecordsPath;
    }

    public Microsoft.AspNetCore.Components.Forms.IBrowserFile RecordsFile { get; set; }
    public string RecordsPath { get; set; }

    public new ProjectManagingDataQuality ToDbEntity() => new() { Description = Description, RecordsPath = RecordsPath };

    public static List<PDRPChangedProperty> GetChangerHistory(string section, ProjectManagingDataQualityFormModel model, ProjectManagingDataQuality stored)
    {
        var properties = PdrpSectionFormModel<ProjectManagingDataQuality>.GetChangerHistory(section, model, stored);
        if (model.RecordsPath != stored.RecordsPath)
        {
            properties.Add(new() { PropertyName = $"{section}.RecordsPath", OldValue = stored.RecordsPath ?? string.Empty, NewValue = model.RecordsPath });
        }

        return properties;
    }

    public class ProjectManagingDataQualityFluentValidator : Validator<ProjectManagingDataQualityFormModel> { }
}
