namespace Zaldetor.Model.CreditClaims;

public class CreditClaim
{
    public string Id { get; set; } = string.Empty;
    public string ProjectPeriodId { get; set; } = string.Empty;
    public FcruClaim FcruClaim { get; set; } = new();
}

public class FcruClaim
{
    public string Report { get; set; } = string.Empty;
}
