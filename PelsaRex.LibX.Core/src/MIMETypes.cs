/*
 * Constant MIME type strings for JSON, binary streams and PDF.
 */
namespace PelsaRex.LibX.Core;

public static class MIMETypes
{
    public const string Json = "application/json";
    public const string Stream = "application/octet-stream";
    public const string Pdf = "application/pdf";
}
