namespace BrideNex.Shared.Responses.Base;

/// <summary>
/// What every backend call answers.
/// </summary>
public class ApiResponseDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// What a command sent through MediatR gives back: the backend's answer.
/// </summary>
public class DataCommandClientResponse<T> where T : ApiResponseDto, new()
{
    public T Data { get; set; } = new();
}

public class FileApiResponseDto : ApiResponseDto
{
    public byte[] Content { get; set; } = [];
}
