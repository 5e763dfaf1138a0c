/*
 * Request for the list of documents attached to one account, identified by its id.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Loans.DTOs;

namespace RenlaRa.Application.Loans.Queries.GetLoanDocuments;

public record GetLoanDocumentsQuery(Guid AccountId) : IQuery<IReadOnlyList<LoanDocumentDto>>;
