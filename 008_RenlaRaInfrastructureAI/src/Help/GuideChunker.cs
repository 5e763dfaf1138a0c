using System.Security.Cryptography;

namespace RenlaRa.Infrastructure.AI.Help;

/// <summary>
/// Splits Markdown guide documents into chunks suitable for embedding.
/// Targets up to 512 words per chunk (with overlap for context preservation).
/// </summary>
public static class GuideChunker
{
    /// <summary>
    /// Content is trimmed section text; SectionHeader repeats for each piece of a split section.
    /// </summary>
    public record ChunkedSection(
        string GuideId,
        string GuideTitle,
        string SectionHeader,
        string Content);

    /// <summary>
    /// Chunk a guide document into overlapping sections by header.
    /// </summary>
    /// <param name="markdownContent">The Markdown content to chunk.</param>
    /// <param name="guideId">Guide ID (for attribution).</param>
    /// <param name="guideTitle">Guide title (for attribution).</param>
    /// <param name="maxTokens">Max tokens per chunk (default 512).</param>
    /// <param name="overlapTokens">Overlap between chunks (default 128).</param>
    /// <returns>List of chunked sections with metadata.</returns>
    public static IReadOnlyList<ChunkedSection> ChunkGuide(
        string markdownContent,
        string guideId,
        string guideTitle,
        int maxTokens = 512,
        int overlapTokens = 128)
    {
        // Empty or whitespace input gives an empty list, never null.
        if (string.IsNullOrWhiteSpace(markdownContent))
            return Array.Empty<ChunkedSection>();

        var sections = SplitByHeaders(markdownContent);
        var chunked = new List<ChunkedSection>();

        // Header-only sections with no body are dropped, as are those with whitespace-only
        // content.
        foreach (var (header, rawContent) in sections)
        {
            var content = rawContent.Trim();
            if (string.IsNullOrWhiteSpace(content))
                continue;

            // If section is small enough, keep it whole
            if (CountWords(content) <= maxTokens)
            {
                // Limits are in words, not model tokens; maxTokens is compared with CountWords.
                chunked.Add(new ChunkedSection(
                    GuideId: guideId,
                    GuideTitle: guideTitle,
                    SectionHeader: header,
                    Content: content));
            }
            else
            {
                // Split large sections at paragraph boundaries with overlap
                var subsections = SplitByParagraphs(content, maxTokens, overlapTokens);
                foreach (var sub in subsections)
                {
                    chunked.Add(new ChunkedSection(
                        GuideId: guideId,
                        GuideTitle: guideTitle,
                        SectionHeader: header,
                        Content: sub));
                }
            }
        }

        return chunked;
    }

    /// <summary>
    /// Split Markdown by level-2 headers (##) — each header starts a new section.
    /// </summary>
    private static List<(string header, string content)> SplitByHeaders(string markdown)
    {
        var sections = new List<(string, string)>();
        // Splitting on '\n' leaves '\r' at line ends for CRLF input; header text may keep it.
        var lines = markdown.Split('\n');
        // Text before any header is labelled "Introduction" unless a leading "# " title replaces
        // it.
        var currentHeader = "Introduction";
        var currentContent = new List<string>();

        foreach (var rawLine in lines)
        {
            var line = rawLine.TrimStart();

            // Only "## " opens a section; "###" and deeper stay inside the current section's
            // content.
            if (line.StartsWith("## "))
            {
                // End previous section
                if (currentContent.Count > 0)
                {
                    // Consecutive headers with no lines between them produce no section for the
                    // earlier header.
                    sections.Add((currentHeader, string.Join("\n", currentContent)));
                    currentContent.Clear();
                }

                // Start new section
                currentHeader = line.TrimStart('#', ' ');
            }
            else if (line.StartsWith("# ") && sections.Count == 0 && currentContent.Count == 0)
            {
                // Top-level title at the start — use it as the initial header
                currentHeader = line.TrimStart('#', ' ');
            }
            else
            {
                // The untrimmed line is kept so indentation such as code blocks and nested lists
                // survives.
                currentContent.Add(rawLine);
            }
        }

        // Add final section
        if (currentContent.Count > 0)
        {
            sections.Add((currentHeader, string.Join("\n", currentContent)));
        }

        return sections;
    }

    /// <summary>
    /// Split a section by paragraph boundaries, with overlapping chunks for context.
    /// Paragraphs larger than the maximum are split by words with overlapping windows.
    /// </summary>
    private static List<string> SplitByParagraphs(string content, int maxTokens, int overlapTokens)
    {
        // Paragraphs split only on a bare blank line; "\r\n\r\n" separators do not split.
        var paragraphs = content.Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
        var chunks = new List<string>();
        var currentChunk = new List<string>();
        var currentWordCount = 0;

        foreach (var para in paragraphs)
        {
            var paraWordCount = CountWords(para);

            if (paraWordCount > maxTokens)
            {
                // Finalize current chunk before the oversized paragraph
                if (currentChunk.Count > 0)
                {
                    chunks.Add(string.Join("\n\n", currentChunk));
                    currentChunk.Clear();
                    currentWordCount = 0;
                }

                // Split the oversized paragraph into overlapping word windows
                var words = para.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries);
                // Example: 512 max with 128 overlap steps by 384, giving windows 0–511, 384–895,
                // and so on; Max keeps the step positive if overlap is at least max.
                var step = Math.Max(1, maxTokens - overlapTokens);
                // The last window may be short and lies wholly inside the previous one when the
                // remainder is under the overlap.
                for (int start = 0; start < words.Length; start += step)
                {
                    var end = Math.Min(start + maxTokens, words.Length);
                    chunks.Add(string.Join(" ", words[start..end]));
                }

                // Oversized paragraphs never carry overlap into the next paragraph-based chunk.
                continue;
            }

            // If adding this paragraph exceeds max, finalize current chunk
            if (currentWordCount + paraWordCount > maxTokens && currentChunk.Count > 0)
            {
                chunks.Add(string.Join("\n\n", currentChunk));

                // Overlap: keep last paragraph(s) up to overlap size
                var overlapChunk = new List<string>();
                var overlapWords = 0;
                // Whole paragraphs are kept until the overlap reaches overlapTokens, so overlap
                // can exceed it; a paragraph is carried only if the next paragraph still fits.
                for (int i = currentChunk.Count - 1;
                     i >= 0 && overlapWords < overlapTokens
                         && overlapWords + CountWords(currentChunk[i]) + paraWordCount <= maxTokens;
                     i--)
                {
                    overlapChunk.Insert(0, currentChunk[i]);
                    overlapWords += CountWords(currentChunk[i]);
                }

                currentChunk = overlapChunk;
                currentWordCount = overlapWords;
            }

            // The carried overlap leaves room for the added paragraph, so the chunk stays within
            // maxTokens.
            currentChunk.Add(para);
            currentWordCount += paraWordCount;
        }

        // Add final chunk
        if (currentChunk.Count > 0)
        {
            chunks.Add(string.Join("\n\n", currentChunk));
        }

        return chunks;
    }

    /// <summary>
    /// Simple word count estimator. Actual tokens may vary.
    /// </summary>
    private static int CountWords(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return 0;

        return text.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries).Length;
    }
}
