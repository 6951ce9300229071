namespace Zaldetor.Model.CreditClaims.Communication;

/// <summary>
/// A communication or a query ("communication", "query") between the auditor of a credit claim and the program manager.
/// </summary>
public class AuditorCommunication
{
    public string Id { get; set; } = string.Empty;
    public string ReadableId { get; set; } = string.Empty;
    public string CreditClaimId { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Section { get; set; } = string.Empty;
    public string AuditorName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public List<CommunicationMessage> Messages { get; set; } = new();
    public CommunicationDraft PmDraft { get; set; } = new();
}

public class CommunicationMessage
{
    public bool IsAuditor { get; set; }
    public string Message { get; set; } = string.Empty;
    public DateTime SentAt { get; set; }
    public List<string> Attachments { get; set; } = new();
}

/// <summary>
/// The program manager's unsent reply; LastEdited (Unix milliseconds) is 0 when there is none.
/// </summary>
public class CommunicationDraft
{
    public string Message { get; set; } = string.Empty;
    public List<string> Attachments { get; set; } = new();
    public long LastEdited { get; set; }
}
