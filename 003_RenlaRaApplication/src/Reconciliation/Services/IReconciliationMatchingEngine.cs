/*
 * Declares one synchronous call that turns a matching request into a matching result.
 */
using RenlaRa.Application.Reconciliation.Models;

namespace RenlaRa.Application.Reconciliation.Services;

public interface IReconciliationMatchingEngine
{
    ReconciliationMatchingResult RunMatching(ReconciliationMatchingRequest request);
}
