using FluentValidation;

namespace BrideNex.Commons.Client.Validation;

/// <summary>
/// A FluentValidation validator that a MudForm can also use field by field (MudForm.Validation).
/// </summary>
public abstract class BaseFluentValidator<T> : AbstractValidator<T>
{
    public Func<object, string, Task<IEnumerable<string>>> ValidateValue => async (model, propertyName) =>
    {
        var result = await ValidateAsync(ValidationContext<T>.CreateWithOptions((T)model, x => x.IncludeProperties(propertyName)));
        return result.Errors.Select(e => e.ErrorMessage);
    };
}
