/*
 * Loads one transaction together with its splits and turns it into a TransactionDto, or returns
 * null when no transaction has the given id. After AutoMapper builds the base DTO, up to four
 * lookups add what the mapping does not hold: the transaction's category name and path, each
 * split's category, the AI-suggested category, and the counterpart account name of a transfer.
 * Each step replaces `dto` with a `with` copy, so later steps build on earlier ones. All
 * repository calls run one after another, with no caching between them.
 */
using AutoMapper;
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.GetTransactionById;

/// <summary>
/// Carries the raw Guid; the handler wraps it in a TransactionId before querying.
/// </summary>
public record GetTransactionByIdQuery(Guid Id) : IQuery<TransactionDto>;

/// <summary>
/// The result type is nullable so an unknown id comes back as null rather than as an exception.
/// </summary>
public class GetTransactionByIdQueryHandler : IRequestHandler<GetTransactionByIdQuery, TransactionDto?>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IMapper _mapper;

    public GetTransactionByIdQueryHandler(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        IAccountRepository accountRepository,
        IMapper mapper)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _accountRepository = accountRepository;
        _mapper = mapper;
    }

    public async Task<TransactionDto?> Handle(
        GetTransactionByIdQuery query,
        CancellationToken cancellationToken)
    {
        var transactionId = TransactionId.From(query.Id);
        // The splits are loaded with the transaction because the split step below iterates
        // transaction.Splits.
        var transaction = await _transactionRepository.GetByIdWithSplitsAsync(
            transactionId,
            cancellationToken);

        // A missing transaction ends the handler before any further repository calls.
        if (transaction is null)
            return null;

        var dto = _mapper.Map<TransactionDto>(transaction);

        // Enrich with category name
        if (transaction.CategoryId is not null)
        {
            // If the category no longer exists, the mapped DTO is kept and no error is raised.
            var category = await _categoryRepository.GetByIdAsync(
                transaction.CategoryId,
                cancellationToken);

            if (category is not null)
            {
                // DTOs are records, so `with` makes a modified copy; without reassigning `dto`,
                // the change would be lost.
                dto = dto with
                {
                    CategoryName = category.Name,
                    CategoryFullPath = category.GetFullPath()
                };
            }
        }

        // Enrich splits with category names
        if (transaction.IsSplit && dto.Splits is not null)
        {
            // The split list is rebuilt from the domain splits and replaces whatever the mapper
            // put in dto.Splits; the null check on dto.Splits only decides whether this runs.
            var splitDtos = new List<TransactionSplitDto>();
            foreach (var split in transaction.Splits)
            {
                var splitDto = _mapper.Map<TransactionSplitDto>(split);

                if (split.CategoryId is not null)
                {
                    // Each split looks up its category separately, so a category shared by several
                    // splits is fetched once per split.
                    var splitCategory = await _categoryRepository.GetByIdAsync(
                        split.CategoryId,
                        cancellationToken);

                    if (splitCategory is not null)
                    {
                        splitDto = splitDto with
                        {
                            CategoryName = splitCategory.Name,
                            CategoryFullPath = splitCategory.GetFullPath()
                        };
                    }
                }

                splitDtos.Add(splitDto);
            }

            dto = dto with { Splits = splitDtos };
        }

        // Enrich AI suggestion with category name
        if (transaction.HasAiSuggestion && transaction.AiSuggestedCategoryId is not null)
        {
            var suggestedCategory = await _categoryRepository.GetByIdAsync(
                transaction.AiSuggestedCategoryId,
                cancellationToken);

            // The suggestion is attached even if the category lookup returned null; the name and
            // path are then null, and a missing confidence score becomes 0.
            dto = dto with
            {
                AISuggestion = new AISuggestionDto
                {
                    SuggestedCategoryId = transaction.AiSuggestedCategoryId?.Value,
                    SuggestedCategoryName = suggestedCategory?.Name,
                    SuggestedCategoryFullPath = suggestedCategory?.GetFullPath(),
                    SuggestedBusinessType = "Personal",
                    Confidence = transaction.AiConfidenceScore ?? 0m,
                    ProviderName = "OtterLedger AI"
                }
            };
        }

        // Enrich transfer information
        if (transaction.IsTransfer && transaction.TransferPairId is not null)
        {
            // The paired transaction is fetched only to find which account it belongs to.
            var pairTransaction = await _transactionRepository.GetByIdAsync(
                transaction.TransferPairId,
                cancellationToken);

            // If the pair is missing, the transfer fields keep their mapped values.
            if (pairTransaction is not null)
            {
                var pairAccount = await _accountRepository.GetByIdAsync(
                    pairTransaction.AccountId,
                    cancellationToken);

                // If the pair's account is missing, IsTransfer is still set, but
                // TransferAccountName is null.
                dto = dto with
                {
                    IsTransfer = true,
                    TransferPairId = transaction.TransferPairId?.Value,
                    TransferAccountName = pairAccount?.Name
                };
            }
        }

        return dto;
    }
}
