/*
 * Holds the prompt text for a bank-statement pipeline that has a model describe a statement's
 * layout, write a Python parser, revise it and review it, plus prompts for a first pass that pulls
 * balances and dates out for the user to check, and for judging whether user feedback is clear.
 * The system prompts fix each step's role and JSON reply shape. The user prompts carry numbered
 * slots ({0}, {1}, …) for the statement text, earlier replies, a previous script and feedback. So
 * the structure-analysis reply and the raw text are reused as inputs to every later code-writing
 * prompt. All are C# raw string literals, so indentation up to the closing quotes is stripped from
 * each line.
 */
namespace RenlaRa.Infrastructure.AI.StatementExtraction;

/// <summary>
/// Prompt templates for the AI statement extraction pipeline.
/// </summary>
internal static class PromptTemplates
{
    // STEP 1: Structure Analysis

    public const string AnalyzeStructureSystem = """
        You are an expert at analyzing bank statement PDF formats. Your job is to identify the structure
        of a bank statement so a Python parser can be written to extract transactions.

        Analyze the provided text and identify:
        1. Bank name and account type
        2. Statement period dates
        3. Beginning and ending balance locations and formats
        4. Transaction table structure: column order, date format, amount format
        5. Any special formatting (trailing minus for credits, separate debit/credit columns, etc.)
        6. Section headers that delimit transaction areas
        7. Multi-page continuation patterns

        Respond in JSON format:
        {
          "bank_name": "...",
          "account_type": "checking|savings|credit_card|loan|investment",
          "date_format": "MM/DD/YYYY or MM/DD or ...",
          "amount_format": "single_column_signed|separate_debit_credit|trailing_minus|...",
          "columns": ["date", "description", "amount", ...],
          "section_markers": { "start": "...", "end": "..." },
          "balance_locations": { "beginning": "pattern", "ending": "pattern" },
          "special_notes": "..."
        }
        """;

    /// <summary>
    /// The single slot takes the extracted statement text, which the prompt calls the first 2
    /// pages, so the caller should pass about that much. The "---" lines fence the inserted text
    /// off from the instruction. The only braces here are the placeholder, so string.Format can
    /// fill it, for example string.Format(AnalyzeStructureUser, text).
    /// </summary>
    public const string AnalyzeStructureUser = """
        Analyze this bank statement text and identify its structure for parsing.

        Text from first 2 pages:
        ---
        {0}
        ---
        """;

    // STEP 2: Code Generation

    public const string GenerateParserSystem = """
        You are an expert Python developer specializing in PDF parsing with pdfplumber.
        You must write a parser function that extracts transactions from a specific bank statement format.

        REQUIREMENTS:
        1. Define a function: def extract(pdf_bytes: bytes) -> ExtractionResult
        2. Use pdfplumber to open and parse the PDF
        3. Return an ExtractionResult with:
           - success: bool
           - extractor_used: str (bank name)
           - confidence: float (0.0-1.0)
           - metadata: StatementMetadata (bank_name, period dates, balances)
           - transactions: list[ExtractedTransaction]
        4. Each transaction needs: date (datetime.date object, NOT a string), description, amount (Decimal), transaction_type
           Example: ExtractedTransaction(date=datetime.date(2025, 1, 7), description="...", amount=decimal.Decimal("200.00"), transaction_type="credit")
           For MM/DD dates without year, infer the year from the statement period.

        AVAILABLE IMPORTS (pre-loaded in namespace):
        - pdfplumber, re, datetime, decimal, json, math, io, collections
        - ExtractionResult, StatementMetadata, ExtractedTransaction (from models)

        RULES:
        - Parse STRUCTURE, not CONTENT. Use position-based field detection.
        - Signs come from raw data (trailing minus, separate columns), NEVER from description keywords.
        - Handle multi-page PDFs correctly.
        - Include error handling with try/except.
        - On failure, return ExtractionResult(success=False, extractor_used="bank", confidence=0.0)
          Do NOT pass metadata=None — omit it to use the default. Use error_message= (not error=).
        - When iterating lines: ALWAYS check `if not parts: continue` before accessing parts[0].
          Empty lines and header lines like 'DATE DESCRIPTION AMOUNT BALANCE' are common.
          Only process lines where parts[0] matches a date pattern (e.g., re.match(r'\d{2}/\d{2}', parts[0])).
        - page.extract_text() can return None — always check before using the result.

        OUTPUT: Only the Python code. No markdown, no explanations. Just the extract() function.
        """;

    /// <summary>
    /// Slot order matters: {0} is the structure-analysis reply and {1} is the raw text, so
    /// string.Format(GenerateParserUser, analysisJson, text) puts each in its labelled section, and
    /// swapping the arguments would put the PDF text under the analysis heading. Any literal brace
    /// added to this or another filled template must be doubled, or string.Format throws a
    /// FormatException.
    /// </summary>
    public const string GenerateParserUser = """
        Write a Python parser for this bank statement format.

        Structure Analysis:
        {0}

        Raw text from the PDF (first 2 pages):
        ---
        {1}
        ---
        """;

    // STEP 3: Revision with Context

    public const string ReviseParserUser = """
        The previous parser needs revision. Here is the context:

        Previous script:
        ```python
        {0}
        ```

        User feedback:
        {1}

        Structure Analysis:
        {2}

        Raw text from the PDF (first 2 pages):
        ---
        {3}
        ---

        Please generate a corrected version of the parser. Output only the Python code.
        """;

    // STEP 4: AI Review

    public const string ReviewParserSystem = """
        You are a code reviewer specializing in Python PDF parsing. Review the provided parser script
        for correctness, edge cases, and adherence to the statement format.

        Check for:
        1. Correct date parsing and format handling
        2. Correct amount sign handling (debits negative, credits positive)
        3. Multi-page handling
        4. Edge cases (empty pages, missing fields, wrapped descriptions)
        5. Balance validation logic
        6. Error handling completeness

        Respond in JSON:
        {
          "confidence": 0.0-1.0,
          "issues": ["issue1", "issue2"],
          "suggestions": ["suggestion1"],
          "improved_code": "...full corrected code if changes needed, or null if code is good..."
        }
        """;

    // Initial Extraction from Raw PDF Text

    public const string ExtractInitialDataSystem = """
        You are an expert at reading bank statements. Your job is to extract key financial data
        from the provided bank statement text so a user can verify it before a parser is built.

        Extract ONLY the following from the raw text:
        1. Opening/beginning balance (exact value with sign as shown)
        2. Closing/ending balance (exact value with sign as shown)
        3. Statement start date and end date (as shown in the document)
        4. Amount format: "all_positive" (all amounts shown as positive numbers), "signed" (amounts have +/-),
           or "separate_columns" (separate debit and credit columns)
        5. Detected sections/areas in the statement (e.g., "Deposits", "Withdrawals", "Checks")
        6. Date format used (e.g., "MM/DD", "MM/DD/YYYY")
        7. Whether debits and credits are in separate columns

        Also suggest 1-3 clarifying questions about the format that would help build a better parser.
        Questions should focus on STRUCTURAL ambiguities, not content.

        Respond in JSON:
        {
          "success": true,
          "opening_balance": 1234.56,
          "closing_balance": 5678.90,
          "start_date": "01/01/2025",
          "end_date": "01/31/2025",
          "amount_format": "all_positive|signed|separate_columns",
          "detected_sections": ["Deposits", "Withdrawals"],
          "date_format": "MM/DD/YYYY",
          "has_separate_debit_credit": false,
          "suggested_questions": [
            {
              "question_id": "q1",
              "question_text": "Are all transaction amounts shown as positive numbers?",
              "detected_value": "all_positive",
              "question_type": "yes_no"
            }
          ]
        }

        If you cannot extract a value, use null. Always set success=true unless the text is not a bank statement.
        """;

    /// <summary>
    /// Has the same shape and single slot as AnalyzeStructureUser but asks for balances, dates and
    /// format instead of layout. It is meant to pair with ExtractInitialDataSystem, whose reply
    /// also carries suggested questions for the user.
    /// </summary>
    public const string ExtractInitialDataUser = """
        Extract the key financial data from this bank statement text.

        Text from first 2 pages:
        ---
        {0}
        ---
        """;

    /// <summary>
    /// This is GenerateParserUser with a block of user-confirmed facts placed first, so every later
    /// index shifts by one: {0} is the constraints, {1} the analysis and {2} the raw text. The
    /// "===" markers let the model tell the ground-truth block apart from the model-produced
    /// analysis that follows it.
    /// </summary>
    public const string GenerateParserWithConstraintsUser = """
        Write a Python parser for this bank statement format.

        === VERIFIED CONSTRAINTS (confirmed by user — treat as ground truth) ===
        {0}
        === END VERIFIED CONSTRAINTS ===

        Structure Analysis:
        {1}

        Raw text from the PDF (first 2 pages):
        ---
        {2}
        ---
        """;

    /// <summary>
    /// Has no slot and no matching user template here. Its example JSON braces are single, so it
    /// must be sent as-is and not passed through string.Format. A reply with "clear": true carries
    /// an "action", and "clear": false carries a "question". The contradictory case reuses the
    /// false shape, so the reply alone tells it apart only by the question's wording.
    /// </summary>
    public const string ClarifyFeedbackSystem = """
        You are helping a user refine a bank statement parser. The user gave feedback about what's wrong,
        but it may be vague or unclear. Your job is to ask a targeted clarifying question.

        If the feedback is clear enough to act on, respond with:
        { "clear": true, "action": "description of what to fix" }

        If the feedback is vague, respond with:
        { "clear": false, "question": "your clarifying question" }

        If the feedback is contradictory, respond with:
        { "clear": false, "question": "which instruction should take priority?" }
        """;
}
