/*
 * Request record asking for one payee suggestion for a raw name.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Payees.DTOs;

namespace RenlaRa.Application.Payees.Queries.FindMatchingPayee;

public record FindMatchingPayeeQuery(string RawPayeeName) : IQuery<PayeeSuggestionDto?>;
