/*
 * Wraps a file's bytes with a caller-given SHA-256 string, byte count, MIME type and UTC creation
 * time. Instances come only from Create, which checks the inputs and derives the size.
 */
namespace RenlaRa.Domain.Files
{
    public class FileContent
    {
        public string Sha256 { get; private set; } = string.Empty;

        public byte[] Content { get; private set; } = [];

        public long SizeBytes { get; private set; }

        public string MimeType { get; private set; } = "application/octet-stream";

        public DateTime CreatedAt { get; private set; }

        private FileContent() { }

        /// <summary>
        /// A null, empty or whitespace-only sha256 throws; the hash is stored as given, not
        /// computed from content.
        /// </summary>
        public static FileContent Create(string sha256, byte[] content, string mimeType)
        {
            if (string.IsNullOrWhiteSpace(sha256))
                throw new ArgumentException("sha256 is required", nameof(sha256));

            ArgumentNullException.ThrowIfNull(content);

            // SizeBytes is content.Length, e.g. 1024 for a 1,024-byte array; a blank mimeType
            // falls back to application/octet-stream.
            return new FileContent
            {
                Sha256 = sha256,
                Content = content,
                SizeBytes = content.Length,
                MimeType = string.IsNullOrWhiteSpace(mimeType) ? "application/octet-stream" : mimeType,
                CreatedAt = DateTime.UtcNow,
            };
        }
    }
}
