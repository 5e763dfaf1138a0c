// A stand-in for the call result types of the CryptoExchange.Net package, written from their
// callers: RenlaRa's CoinGeckoProvider reads Success, Data and Error?.Message.
namespace CryptoExchange.Net.Objects;

/// <summary>
/// Why a call failed: the transport error, the HTTP status with the server's answer, or an answer
/// that could not be read.
/// </summary>
public class Error
{
    public Error(string message)
    {
        Message = message;
    }

    public string Message { get; }

    public override string ToString() => Message;
}

/// <summary>
/// The outcome of one HTTP call: the data read from the answer, or the error.
/// </summary>
public class WebCallResult<T>
{
    private WebCallResult(T? data, Error? error)
    {
        Data = data;
        Error = error;
    }

    public bool Success => Error == null;

    public T? Data { get; }

    public Error? Error { get; }

    public static WebCallResult<T> Ok(T data) => new(data, null);

    public static WebCallResult<T> Failed(Error error) => new(default, error);
}
