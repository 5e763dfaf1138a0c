/*
 * Runs the balance-verification step of a statement extraction wizard: it sends the loaded PDF to
 * the parser generation service, copies the extracted bank details into the shared wizard state,
 * optionally looks up a stored parser by fingerprint, and builds an ordered list of interview
 * questions. Only one question is activated at first, and each confirm, reject or correction
 * command marks its item answered, activates the next one and recomputes AllQuestionsAnswered,
 * which together with ExtractionComplete drives CanProceed. BuildInterviewResult then reads the
 * answers back by question ID, falls back to the extracted values, and stores the result in the
 * wizard state. It needs ExtractAndBuildQuestionsAsync to have run first; otherwise there are no
 * questions and no extraction to fall back on.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.StatementExtractor.DTOs;
using RenlaRa.Application.StatementExtractor.Queries.GetParserByFingerprint;
using RenlaRa.Application.StatementExtractor.Services;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

/// <summary>
/// ViewModel for Step 3: Verify balances via Claude-powered extraction and interview questions.
///
/// Flow:
/// 1. On step activation, calls ExtractInitialDataAsync to let Claude extract initial data
/// 2. Checks for an existing parser with matching fingerprint
/// 3. Builds interview questions from the extracted results
/// 4. User answers each question â€” confirms balances, corrects sections, etc.
/// 5. Build InterviewResult with verified data
/// </summary>
public partial class VerifyBalancesStepViewModel : ViewModelBase
{
	/// <summary>
	/// Shared wizard state: this class reads PdfBytes and PdfFilename, and writes
	/// InitialExtraction, BankName, AccountType, BankFingerprint and InterviewResult.
	/// </summary>
	private readonly StatementExtractorWizardState _state;
	/// <summary>
	/// Optional; when null, ExtractAndBuildQuestionsAsync logs and returns before touching any
	/// flag, so ExtractionComplete stays false and the step cannot proceed.
	/// </summary>
	private readonly IParserGenerationService? _parserGenerationService;
	/// <summary>
	/// Optional; when null, the existing-parser lookup is skipped and HasExistingParser stays
	/// false.
	/// </summary>
	private readonly IMediator? _mediator;
	/// <summary>
	/// Never null after construction because the constructor falls back to NullLogger.
	/// </summary>
	private readonly ILogger<VerifyBalancesStepViewModel> _logger;

	/// <summary>
	/// True only from the start of extraction until its finally block, including the early-return
	/// failure path.
	/// </summary>
	[ObservableProperty]
	private bool _isExtracting;

	[ObservableProperty]
	private bool _extractionComplete;

	[ObservableProperty]
	private bool _extractionFailed;

	[ObservableProperty]
	private string _extractionError = string.Empty;

	/// <summary>
	/// Recomputed after every answer in AdvanceToNextQuestion and reset to false at the start of
	/// each extraction.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanProceed))]
	private bool _allQuestionsAnswered;

	/// <summary>
	/// Reset at each extraction start and set only when the fingerprint query returns a parser.
	/// </summary>
	[ObservableProperty]
	private bool _hasExistingParser;

	/// <summary>
	/// Formatted as version, status and confidence with the P0 percent format, so version 2 with
	/// confidence 0.9 reads like "v2 (&lt;status&gt;) - Confidence: 90%" (percent spacing depends
	/// on culture).
	/// </summary>
	[ObservableProperty]
	private string _existingParserInfo = string.Empty;

	/// <summary>
	/// Interview questions built from the extraction results.
	/// </summary>
	public ObservableCollection<InterviewQuestionItem> Questions { get; } = [];

	/// <summary>
	/// Whether the user can proceed to the next step.
	/// </summary>
	public bool CanProceed => AllQuestionsAnswered && ExtractionComplete;

	/// <summary>
	/// Only the wizard state is required; the service, mediator and logger default to null.
	/// </summary>
	public VerifyBalancesStepViewModel(
		StatementExtractorWizardState state,
		IParserGenerationService? parserGenerationService = null,
		IMediator? mediator = null,
		ILogger<VerifyBalancesStepViewModel>? logger = null)
	{
		_state = state;
		_parserGenerationService = parserGenerationService;
		_mediator = mediator;
		_logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<VerifyBalancesStepViewModel>.Instance;
	}

	/// <summary>
	/// Called when this step becomes active. Runs extraction, checks for existing parser,
	/// and builds interview questions.
	/// </summary>
	public async Task ExtractAndBuildQuestionsAsync()
	{
		_logger.LogInformation("[Wizard:Verify] === ExtractAndBuildQuestionsAsync START ===");

		// Returns before any flag is reset, so the view keeps whatever it showed before.
		if (_state.PdfBytes == null)
		{
			_logger.LogError("[Wizard:Verify] PdfBytes is NULL â€” no PDF loaded");
			return;
		}

		if (_parserGenerationService == null)
		{
			_logger.LogError("[Wizard:Verify] ParserGenerationService is NULL â€” DI issue?");
			return;
		}

		_logger.LogInformation("[Wizard:Verify] PDF loaded: {Size} bytes, filename={Name}",
			_state.PdfBytes.Length, _state.PdfFilename ?? "(unknown)");

		// Flags and questions are reset before the call so that running the step again does not
		// append duplicate questions or keep an old success or failure.
		IsExtracting = true;
		ExtractionComplete = false;
		ExtractionFailed = false;
		AllQuestionsAnswered = false;
		HasExistingParser = false;
		Questions.Clear();

		try
		{
			// The callback only logs; when the Progress is created on the UI thread, reports are
			// posted back through the captured synchronization context.
			var progress = new Progress<ParserGenerationProgress>(p =>
			{
				_logger.LogInformation("[Wizard:Verify] Progress: [{Phase}] {Desc} ({Pct}%)",
					p.Phase, p.Description, p.PercentComplete);
			});

			var result = await _parserGenerationService.ExtractInitialDataAsync(
				_state.PdfBytes, progress);

			_logger.LogInformation("[Wizard:Verify] ExtractInitialDataAsync returned: Success={Success}, Error={Error}",
				result.Success, result.ErrorMessage ?? "(none)");

			// On failure, InitialExtraction keeps its previous value and the question list stays
			// empty, so CanProceed remains false.
			if (!result.Success)
			{
				_logger.LogError("[Wizard:Verify] Extraction FAILED: {Error}", result.ErrorMessage);
				ExtractionFailed = true;
				ExtractionError = result.ErrorMessage ?? "Failed to extract data from statement.";
				return;
			}

			// Stored first so that BuildInterviewResult can fall back to the extracted balances
			// and dates when a question was confirmed or left uncorrected.
			_state.InitialExtraction = result;

			// Only non-empty values overwrite the state, so a blank extraction keeps any name,
			// type or fingerprint already held there.
			if (!string.IsNullOrEmpty(result.BankName))
			{
				_state.BankName = result.BankName;
			}
			if (!string.IsNullOrEmpty(result.AccountType))
			{
				_state.AccountType = result.AccountType;
			}
			// The fingerprint has to be in state before the lookup below, which reads
			// _state.BankFingerprint and not the result.
			if (!string.IsNullOrEmpty(result.Fingerprint))
			{
				_state.BankFingerprint = result.Fingerprint;
			}

			_logger.LogInformation("[Wizard:Verify] State populated: BankName={Bank}, AccountType={Type}, Fingerprint={FP}",
				_state.BankName, _state.AccountType, _state.BankFingerprint);
			_logger.LogInformation("[Wizard:Verify] Extracted data: OpenBal={Open}, CloseBal={Close}, Start={Start}, End={End}, Format={Fmt}",
				result.OpeningBalance, result.ClosingBalance, result.StartDate, result.EndDate, result.AmountFormat);

			// Check for existing parser by fingerprint
			await CheckForExistingParserAsync();

			// Build interview questions from extraction results
			BuildQuestionsFromExtraction(result);

			_logger.LogInformation("[Wizard:Verify] Built {Count} interview questions", Questions.Count);
			foreach (var q in Questions)
			{
				_logger.LogInformation("[Wizard:Verify]   Q[{Id}] type={Type}: \"{Text}\" detected=\"{Val}\"",
					q.QuestionId, q.QuestionType, q.QuestionText, q.DetectedValue ?? "(null)");
			}

			// Set only after the questions are built; an exception anywhere above leaves it false.
			ExtractionComplete = true;

			// Activate the first question
			if (Questions.Count > 0)
			{
				// BuildQuestionsFromExtraction always adds at least the bank, account type, layout
				// and amount-sign questions, so one exists; the rest are activated one at a time
				// by AdvanceToNextQuestion.
				Questions[0].IsActive = true;
			}
		}
		catch (Exception ex)
		{
			// Catches service and question-building errors; the question list may already hold the
			// questions added before the throw.
			_logger.LogError(ex, "[Wizard:Verify] ExtractAndBuildQuestionsAsync FAILED: {Message}", ex.Message);
			ExtractionFailed = true;
			ExtractionError = "Extraction failed: " + ex.Message;
		}
		finally
		{
			IsExtracting = false;
			_logger.LogInformation("[Wizard:Verify] === ExtractAndBuildQuestionsAsync END === Complete={Complete}, Failed={Failed}",
				ExtractionComplete, ExtractionFailed);
		}
	}

	/// <summary>
	/// Check if an existing parser exists for the detected fingerprint.
	/// </summary>
	private async Task CheckForExistingParserAsync()
	{
		_logger.LogInformation("[Wizard:Verify] CheckForExistingParserAsync: mediator={HasMediator}, fingerprint={FP}",
			_mediator != null, _state.BankFingerprint ?? "(null)");

		// The fingerprint may come from an earlier run, because the state value is only replaced
		// when the new extraction returns a non-empty one.
		if (_mediator == null || string.IsNullOrEmpty(_state.BankFingerprint))
		{
			_logger.LogInformation("[Wizard:Verify] Skipping existing parser check (no mediator or fingerprint)");
			return;
		}

		try
		{
			// A null response means no parser is stored for this fingerprint.
			var existing = await _mediator.Send(new GetParserByFingerprintQuery(_state.BankFingerprint));

			if (existing != null)
			{
				HasExistingParser = true;
				ExistingParserInfo = $"v{existing.ActiveVersionNumber} ({existing.Status}) - " +
					$"Confidence: {existing.Confidence:P0}";
				_logger.LogInformation("[Wizard:Verify] Found existing parser: {Info}", ExistingParserInfo);
			}
			else
			{
				_logger.LogInformation("[Wizard:Verify] No existing parser found for fingerprint {FP}", _state.BankFingerprint);
			}
		}
		catch (Exception ex)
		{
			// Exceptions are logged and swallowed so that a failed lookup never fails the
			// extraction.
			_logger.LogWarning(ex, "[Wizard:Verify] Existing parser check failed (non-critical): {Message}", ex.Message);
			// Non-critical â€” continue without existing parser check
		}
	}

	/// <summary>
	/// Build interview questions from the initial extraction results.
	/// First question is always bank name confirmation.
	/// The fixed questions are followed by those suggested by Claude's dynamic analysis.
	/// </summary>
	private void BuildQuestionsFromExtraction(InitialExtractionResult extraction)
	{
		// Question: Bank name confirmation
		if (!string.IsNullOrEmpty(extraction.BankName))
		{
			// The order of the Add calls below is the order the questions are answered in. When
			// the bank is unknown, the question still uses value_confirm with "(unknown)", so the
			// user rejects it and types the name as a correction.
			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = "bank_name",
				QuestionText = "Is this the correct bank?",
				QuestionType = "value_confirm",
				DetectedValue = extraction.BankName
			});
		}
		else
		{
			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = "bank_name",
				QuestionText = "We couldn't detect the bank name. Please enter it:",
				QuestionType = "value_confirm",
				DetectedValue = "(unknown)"
			});
		}

		// Question: Account type confirmation
		if (!string.IsNullOrEmpty(extraction.AccountType))
		{
			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = "account_type",
				QuestionText = "Is this the correct account type?",
				QuestionType = "value_confirm",
				DetectedValue = extraction.AccountType
			});
		}
		else
		{
			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = "account_type",
				QuestionText = "We couldn't detect the account type. Please enter it (e.g. Checking, Credit Card, Savings):",
				QuestionType = "value_confirm",
				DetectedValue = "(unknown)"
			});
		}

		// Determine account type for sign explanation context
		var accountType = (extraction.AccountType ?? _state.AccountType ?? "account").ToLowerInvariant();
		// The ?? chain only replaces null, so an empty extracted type gives an empty string and
		// counts as a non-credit account. The match is on substrings, so "Credit Card" or "Home
		// Loan" selects the owed-amount wording.
		var isCreditOrLoan = accountType.Contains("credit") || accountType.Contains("loan");

		// Question: Opening balance confirmation + sign
		if (extraction.OpeningBalance.HasValue)
		{
			// Each balance gets two questions: the amount itself, then whether its sign means what
			// the explanation says.
			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = "opening_balance",
				QuestionText = "Is this the correct opening/beginning balance?",
				QuestionType = "value_confirm",
				DetectedValue = extraction.OpeningBalance.Value.ToString("C2")
			});

			// For example, a credit account with an opening balance of 250 reads "positive
			// ($250.00) means you owe this amount" in a US culture; the currency format follows
			// the current culture.
			var openBalSign = isCreditOrLoan
				? $"positive ({extraction.OpeningBalance:C2}) means you owe this amount"
				: $"positive ({extraction.OpeningBalance:C2}) means you have this amount in the account";
			// Zero is not below zero, so a zero balance keeps the positive wording.
			if (extraction.OpeningBalance < 0)
			{
				openBalSign = isCreditOrLoan
					? $"negative ({extraction.OpeningBalance:C2}) means you have a credit on the account"
					: $"negative ({extraction.OpeningBalance:C2}) means the account is overdrawn";
			}

			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = "opening_balance_sign",
				QuestionText = "Is the balance sign correct?",
				QuestionType = "yes_no",
				DetectedValue = extraction.OpeningBalance.Value.ToString("C2"),
				SignExplanation = $"The balance is {openBalSign}. Is that right?"
			});
		}

		// Question: Closing balance confirmation + sign
		if (extraction.ClosingBalance.HasValue)
		{
			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = "closing_balance",
				QuestionText = "Is this the correct closing/ending balance?",
				QuestionType = "value_confirm",
				DetectedValue = extraction.ClosingBalance.Value.ToString("C2")
			});

			var closeBalSign = isCreditOrLoan
				? $"positive ({extraction.ClosingBalance:C2}) means you owe this amount"
				: $"positive ({extraction.ClosingBalance:C2}) means you have this amount in the account";
			if (extraction.ClosingBalance < 0)
			{
				closeBalSign = isCreditOrLoan
					? $"negative ({extraction.ClosingBalance:C2}) means you have a credit on the account"
					: $"negative ({extraction.ClosingBalance:C2}) means the account is overdrawn";
			}

			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = "closing_balance_sign",
				QuestionText = "Is the balance sign correct?",
				QuestionType = "yes_no",
				DetectedValue = extraction.ClosingBalance.Value.ToString("C2"),
				SignExplanation = $"The balance is {closeBalSign}. Is that right?"
			});
		}

		// Question: Date range confirmation
		if (!string.IsNullOrEmpty(extraction.StartDate) || !string.IsNullOrEmpty(extraction.EndDate))
		{
			// ?? only replaces null, so start "A" with no end gives "A to ?"; GetVerifiedString
			// later splits corrections on the same " to " separator.
			var dateRange = $"{extraction.StartDate ?? "?"} to {extraction.EndDate ?? "?"}";
			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = "statement_period",
				QuestionText = "Is this the correct statement period?",
				QuestionType = "value_confirm",
				DetectedValue = dateRange
			});
		}

		// Question: Transaction layout (single section vs separate debit/credit)
		var layoutDetected = extraction.HasSeparateDebitCredit == true ? "Yes"
			: extraction.HasSeparateDebitCredit == false ? "No"
			: null;
		// For sections "Deposits" and "Withdrawals", the question text ends with " (detected
		// sections: Deposits, Withdrawals)".
		var sectionHint = extraction.DetectedSections.Count > 0
			? $" (detected sections: {string.Join(", ", extraction.DetectedSections)})"
			: "";

		// Always added; DetectedValue is null when HasSeparateDebitCredit is null. Confirming
		// means "yes, separate sections", which BuildInterviewResult reads as HasSeparateSections.
		Questions.Add(new InterviewQuestionItem
		{
			QuestionId = "transaction_layout",
			QuestionText = $"Are deposits and withdrawals in separate sections on the statement?{sectionHint}",
			QuestionType = "yes_no",
			DetectedValue = layoutDetected,
			SignExplanation = "If yes, the section a transaction appears in determines whether it's a deposit or withdrawal. If no, all transactions are in a single list with signs or separate columns."
		});

		// Question: Amount format (all positive or signed)
		var signsDetected = extraction.AmountFormat?.ToLowerInvariant() switch
		{
			"positive_only" or "all_positive" => "Yes",
			"signed" or "negative_positive" or "trailing_minus" => "No",
			_ => null
		};

		// The switch above maps unsigned formats to "Yes" because the question asks whether every
		// amount is positive, and signed formats to "No". Matching is case-insensitive, and a null
		// or unknown format gives null.
		Questions.Add(new InterviewQuestionItem
		{
			QuestionId = "amount_signs",
			QuestionText = "Are all transaction amounts shown as positive numbers?",
			QuestionType = "yes_no",
			DetectedValue = signsDetected,
			SignExplanation = "If yes, the section or column determines debit vs credit â€” the amounts themselves are all positive. If no, amounts use +/- signs (or trailing minus) to indicate direction."
		});

		// Add dynamic questions from Claude
		foreach (var suggestion in extraction.SuggestedQuestions)
		{
			// Suggested questions go after the fixed ones. IsQuestionConfirmed takes the first
			// match by ID and IsStaticQuestionId filters dynamic answers, so a suggestion that
			// reuses a fixed ID is never read back.
			Questions.Add(new InterviewQuestionItem
			{
				QuestionId = suggestion.QuestionId,
				QuestionText = suggestion.QuestionText,
				QuestionType = suggestion.QuestionType,
				DetectedValue = suggestion.DetectedValue
			});
		}
	}

	/// <summary>
	/// The RelayCommand attribute generates ConfirmQuestionCommand, which the view invokes with the
	/// question item. Confirming means the detected value or the "yes" answer is accepted.
	/// </summary>
	[RelayCommand]
	private void ConfirmQuestion(InterviewQuestionItem item)
	{
		_logger.LogInformation("[Wizard:Verify] ConfirmQuestion: Q[{Id}] \"{Text}\" â†’ CONFIRMED (detected={Val})",
			item.QuestionId, item.QuestionText, item.DetectedValue ?? "(null)");
		item.Confirmed = true;
		item.IsAnswered = true;
		item.IsActive = false;
		item.ShowCorrectionInput = false;
		item.AnswerSummary = "Confirmed";
		AdvanceToNextQuestion(item);
	}

	/// <summary>
	/// yes_no questions are answered "No" at once; any other type stays active and unanswered,
	/// showing a correction input until SubmitCorrection succeeds.
	/// </summary>
	[RelayCommand]
	private void RejectQuestion(InterviewQuestionItem item)
	{
		_logger.LogInformation("[Wizard:Verify] RejectQuestion: Q[{Id}] \"{Text}\" type={Type}",
			item.QuestionId, item.QuestionText, item.QuestionType);

		// For yes/no questions, clicking "No" records the answer and moves on
		if (item.QuestionType == "yes_no")
		{
			item.Confirmed = false;
			item.IsAnswered = true;
			item.IsActive = false;
			item.AnswerSummary = "No";
			_logger.LogInformation("[Wizard:Verify] RejectQuestion: Q[{Id}] â†’ answered NO", item.QuestionId);
			AdvanceToNextQuestion(item);
		}
		else
		{
			item.ShowCorrectionInput = true;
			_logger.LogInformation("[Wizard:Verify] RejectQuestion: Q[{Id}] â†’ showing correction input", item.QuestionId);
		}
	}

	[RelayCommand]
	private void SubmitCorrection(InterviewQuestionItem item)
	{
		// A blank correction is ignored, leaving the question active with its input open.
		if (string.IsNullOrWhiteSpace(item.UserCorrectedValue))
		{
			_logger.LogWarning("[Wizard:Verify] SubmitCorrection: Q[{Id}] â€” empty value, ignoring", item.QuestionId);
			return;
		}

		_logger.LogInformation("[Wizard:Verify] SubmitCorrection: Q[{Id}] \"{Text}\" â†’ corrected from \"{Old}\" to \"{New}\"",
			item.QuestionId, item.QuestionText, item.DetectedValue ?? "(null)", item.UserCorrectedValue);

		// Confirmed stays false for a correction, which makes GetVerifiedDecimal and
		// GetVerifiedString use UserCorrectedValue instead of the extracted value.
		item.Confirmed = false;
		item.IsAnswered = true;
		item.IsActive = false;
		item.ShowCorrectionInput = false;
		item.AnswerSummary = $"Corrected to: {item.UserCorrectedValue}";

		// Update state for bank name / account type corrections
		if (item.QuestionId == "bank_name")
		{
			// Bank name and account type corrections are written to state immediately; other
			// corrections are only read later by BuildInterviewResult.
			_state.BankName = item.UserCorrectedValue;
			_logger.LogInformation("[Wizard:Verify] Updated state BankName â†’ \"{Name}\"", _state.BankName);
		}
		else if (item.QuestionId == "account_type")
		{
			_state.AccountType = item.UserCorrectedValue;
			_logger.LogInformation("[Wizard:Verify] Updated state AccountType â†’ \"{Type}\"", _state.AccountType);
		}

		AdvanceToNextQuestion(item);
	}

	private void AdvanceToNextQuestion(InterviewQuestionItem answeredItem)
	{
		// IndexOf matches by reference. Answering index 2 of 8 questions activates index 3, and
		// answering the last one activates nothing.
		var idx = Questions.IndexOf(answeredItem);
		if (idx >= 0 && idx < Questions.Count - 1)
		{
			Questions[idx + 1].IsActive = true;
			_logger.LogInformation("[Wizard:Verify] Advanced to next question: Q[{Id}] \"{Text}\" (index {Idx}/{Total})",
				Questions[idx + 1].QuestionId, Questions[idx + 1].QuestionText, idx + 1, Questions.Count - 1);
		}

		// Checks the whole list, so CanProceed becomes true only when every question is answered,
		// whatever the order.
		AllQuestionsAnswered = Questions.All(q => q.IsAnswered);
		_logger.LogInformation("[Wizard:Verify] AllQuestionsAnswered={All} ({Answered}/{Total} answered)",
			AllQuestionsAnswered, Questions.Count(q => q.IsAnswered), Questions.Count);
	}

	/// <summary>
	/// Build the InterviewResult to store in wizard state.
	/// </summary>
	public InterviewResult BuildInterviewResult()
	{
		_logger.LogInformation("[Wizard:Verify] === BuildInterviewResult START === {Count} questions total", Questions.Count);

		// Static fields are looked up by fixed question ID. For yes_no questions, Confirmed means
		// "Yes", so HasSeparateSections and AllAmountsPositive are true only when those questions
		// were confirmed. Dynamic answers skip unanswered questions and use the detected value (or
		// "Yes") when confirmed, and the correction (or "No") otherwise.
		var result = new InterviewResult
		{
			// Static transaction fields
			VerifiedOpeningBalance = GetVerifiedDecimal("opening_balance", _state.InitialExtraction?.OpeningBalance),
			OpeningBalanceConfirmed = IsQuestionConfirmed("opening_balance"),
			OpeningBalanceSignCorrect = IsQuestionConfirmed("opening_balance_sign"),
			VerifiedClosingBalance = GetVerifiedDecimal("closing_balance", _state.InitialExtraction?.ClosingBalance),
			ClosingBalanceConfirmed = IsQuestionConfirmed("closing_balance"),
			ClosingBalanceSignCorrect = IsQuestionConfirmed("closing_balance_sign"),
			VerifiedStartDate = GetVerifiedString("statement_period", _state.InitialExtraction?.StartDate, extractStart: true),
			StartDateConfirmed = IsQuestionConfirmed("statement_period"),
			VerifiedEndDate = GetVerifiedString("statement_period", _state.InitialExtraction?.EndDate, extractStart: false),
			EndDateConfirmed = IsQuestionConfirmed("statement_period"),
			HasSeparateSections = IsQuestionConfirmed("transaction_layout"),
			AllAmountsPositive = IsQuestionConfirmed("amount_signs"),

			// Dynamic answers from all confirmed/answered questions
			DynamicAnswers = Questions
				.Where(q => q.IsAnswered && !IsStaticQuestionId(q.QuestionId))
				.Select(q => new InterviewQuestionAnswer
				{
					QuestionId = q.QuestionId,
					QuestionText = q.QuestionText,
					Answer = q.Confirmed ? (q.DetectedValue ?? "Yes") : (q.UserCorrectedValue ?? "No"),
					Confirmed = q.Confirmed
				})
				.ToList()
		};

		_logger.LogInformation("[Wizard:Verify] InterviewResult built: OpenBal={OpenBal} (confirmed={OC}, signOK={OS}), CloseBal={CloseBal} (confirmed={CC}, signOK={CS}), StartDate={Start} (confirmed={SC}), EndDate={End} (confirmed={EC}), DynamicAnswers={DynCount}",
			result.VerifiedOpeningBalance, result.OpeningBalanceConfirmed, result.OpeningBalanceSignCorrect,
			result.VerifiedClosingBalance, result.ClosingBalanceConfirmed, result.ClosingBalanceSignCorrect,
			result.VerifiedStartDate, result.StartDateConfirmed,
			result.VerifiedEndDate, result.EndDateConfirmed,
			result.DynamicAnswers.Count);

		foreach (var da in result.DynamicAnswers)
		{
			_logger.LogInformation("[Wizard:Verify]   DynamicAnswer: Q[{Id}] \"{Text}\" â†’ \"{Answer}\" (confirmed={Confirmed})",
				da.QuestionId, da.QuestionText, da.Answer, da.Confirmed);
		}

		// Overwrites any earlier result, so calling this again after changing answers stores the
		// latest version.
		_state.InterviewResult = result;
		_logger.LogInformation("[Wizard:Verify] === BuildInterviewResult END ===");
		return result;
	}

	private bool IsQuestionConfirmed(string questionId)
	{
		// A missing or unanswered question counts as not confirmed.
		var q = Questions.FirstOrDefault(q => q.QuestionId == questionId);
		return q?.Confirmed ?? false;
	}

	private decimal? GetVerifiedDecimal(string questionId, decimal? originalValue)
	{
		// A missing or confirmed question keeps the extracted value. An unanswered one has a null
		// correction, which TryParse rejects, so it also falls back to the extracted value.
		var q = Questions.FirstOrDefault(q => q.QuestionId == questionId);
		if (q == null) return originalValue;
		if (q.Confirmed) return originalValue;

		// Try to parse the user's corrected value
		if (decimal.TryParse(q.UserCorrectedValue?.Replace("$", "").Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, ""), out var corrected))
		{
			return corrected;
		}

		return originalValue;
	}

	private string? GetVerifiedString(string questionId, string? originalValue, bool extractStart)
	{
		// The same statement_period question serves both dates, and extractStart picks the side.
		var q = Questions.FirstOrDefault(q => q.QuestionId == questionId);
		if (q == null) return originalValue;
		if (q.Confirmed) return originalValue;

		// Try to parse "start to end" format from user's correction
		if (!string.IsNullOrEmpty(q.UserCorrectedValue) && q.UserCorrectedValue.Contains(" to "))
		{
			// A count of 2 keeps everything after the first " to " as the end, so "A to B to C"
			// gives start "A" and end "B to C".
			var parts = q.UserCorrectedValue.Split(" to ", 2);
			return extractStart ? parts[0].Trim() : parts[1].Trim();
		}

		// A correction without " to " is returned whole for both start and end; an unanswered
		// question has no correction and keeps the extracted value.
		return q.UserCorrectedValue ?? originalValue;
	}

	/// <summary>
	/// Static question IDs that aren't part of dynamic answers.
	/// </summary>
	private static bool IsStaticQuestionId(string id) => id is
		"bank_name" or "account_type" or "amount_signs" or
		"opening_balance" or "closing_balance" or
		"opening_balance_sign" or "closing_balance_sign" or
		"statement_period" or "transaction_layout";
}
